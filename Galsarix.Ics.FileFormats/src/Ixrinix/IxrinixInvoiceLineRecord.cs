/*
 * Exposes one numbered invoice line as typed properties, returning text fields by column position
 * and the quantity, unit price and net amount columns as nullable decimals through GetAmount.
 */
namespace Galsarix.Ics.FileFormats.Ixrinix
{
    public class IxrinixInvoiceLineRecord : IxrinixCsvRecord
    {
        public IxrinixInvoiceLineRecord(int number, string line) : base(number, line)
        {
        }

        public string ProductNumber => this[1];
        public string Text => this[2];
        public string UnitCode => this[3];
        public decimal? Quantity => GetAmount(4);
        public decimal? NetUnitPrice => GetAmount(5);
        public decimal? NetAmount => GetAmount(6);
        public string TaxCode => this[8];
        public string SalesAccount => this[9];
    }
}
