/*
 * Maps one invoice-line row of a UniMicro file onto the IInvoiceLine contract; the row is a record
 * of 23 fields read and written through the base record's indexer. Values kept in the row are
 * customer, product, quantity, price, discount, account, VAT code and text, and their setters
 * format or check them before storing. The net, VAT and total amounts are plain properties held
 * only on the object, and most other interface members return null.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    public class UniMicroInvoiceLineFileRecord : UniMicroFileRecord, IInvoiceLine
    {
        private const int FIELDS = 23;
        /// <summary>
        /// A new line starts with field 2 and field 8 set through their own setters from an empty
        /// string, so both hold whatever those setters write for empty input.
        /// </summary>
        public UniMicroInvoiceLineFileRecord(int lineNumber) : base(lineNumber, FIELDS, UniMicroAccountingFileRecordType.InvoiceLine)
        {
            ProductNumber = "";
            ProductText = "";
        }

        public UniMicroInvoiceLineFileRecord(int lineNumber, string line, char separator) : base(lineNumber, line, separator)
        {
        }

        /// <summary>
        /// After MaxLength the value is left-padded with '0' to ten characters, so "123" is stored
        /// as "0000000123".
        /// </summary>
        public string CustomerNumber { get => this[1]; set => this[1] = value.MaxLength(10, false, "").PadLeft(10, '0'); }
        public string ProductNumber { get => this[2]; set => this[2] = value.GetValueOrDefault("1"); }
        string IInvoiceLine.ProductCategoryNumber => null;
        string IInvoiceLine.ProductCategoryName => null;
        public string SupplierProductNumber => null;
        public decimal? Quantity { get => GetDecimalNullable(3); set => Set(3, value); }
        public decimal? Price { get => GetDecimalNullable(4); set => Set(4, value); }
        public decimal Discount
        {
            get => this[5].ToDecimal();
            set
            {
                // The range check runs on the rounded value: 100.004 rounds to 100.00 and is kept,
                // while 100.005 rounds to 100.01 and throws.
                var limit = Math.Round(value, 2, MidpointRounding.AwayFromZero);
                if (limit > 100m || limit < 0m) throw new ArgumentOutOfRangeException(nameof(value));

                Set(5, limit);
            }
        }
        /// <summary>
        /// Reading strips the zero padding only when the field passes IsNumber, so a stored
        /// "0000003000" reads as "3000". Writing pads back to ten characters, and a null from
        /// MaxLength stays null.
        /// </summary>
        public string AccountNumber { get => this[6].IsNumber() ? this[6].TrimStart('0') : this[6]; set => this[6] = value.MaxLength(10, false, "")?.PadLeft(10, '0'); }
        /// <summary>
        /// Stored as the file's code, which from MidVatExcluded on differs from the enum value; a
        /// code the format does not have throws on read.
        /// </summary>
        public UniMicroInvoiceLineVatCode VatCode { get => this[7].ToUniMicroInvoiceLineVatCode(); set => this[7] = value.ToFileCode(); }
        public string ProductText
        {
            get => this[8];
            set
            {
                var text = value.MaxLength(40, false, "");
                this[8] = text.GetValueOrDefault("-");
            }
        }
        public decimal? DefaultUnitPrice => null;
        /// <summary>
        /// These amounts are auto-properties, not fields of the row, so they are neither parsed
        /// from nor written to the file line.
        /// </summary>
        public decimal? NetUnitPrice { get; set; }
        decimal? IInvoiceLine.DiscountPercentage => null;
        decimal? IInvoiceLine.TotalCostPrice => null;
        string IInvoiceLine.SourceEntryId => null;
        public decimal? NetAmount { get; set; }
        public decimal? VatAmount { get; set; }
        public decimal? VatPercentage { get; set; }
        public decimal? Amount { get; set; }

        string IInvoiceLine.Text => ProductText;

        string IInvoiceLine.ProductNumber => ProductNumber;

        string IInvoiceLine.UnitCode => null;
        DateTime? IInvoiceLine.Date => null;
        DateTime? IInvoiceLine.EndDate => null;
        string IInvoiceLine.SalesAccount => AccountNumber;
        string IInvoiceLine.SalesAccountName => null;
        public InvoiceLineType InvoiceLineType => InvoiceLineType.Default;
        string IInvoiceLine.ProjectCode => null;
        string IInvoiceLine.Project => null;

        public string DepartmentCode => null;
        public string Department => null;
        public IReadOnlyDictionary<string, string> Properties => null;

        string IInvoiceLine.TaxCode => null;
    }
}
