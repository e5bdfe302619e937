/*
 * Maps one invoice header line onto typed properties by column position, removing leading zeros
 * from the debtor and invoice numbers and putting defaults in place where a date or amount column
 * gives null.
 */
using System;

namespace Galsarix.Ics.FileFormats.Ixrinix
{
    public class IxrinixInvoiceRecord : IxrinixCsvRecord
    {
        public IxrinixInvoiceRecord(int number, string line) : base(number, line)
        {
        }

        /// <summary>
        /// TrimStart turns "000123" into "123", and a value made only of zeros becomes an empty
        /// string.
        /// </summary>
        public string DebtorNumber => this[2].TrimStart('0');
        public string InvoiceNumber => this[3].TrimStart('0');
        /// <summary>
        /// A missing invoice date falls back to today's local date at read time.
        /// </summary>
        public DateTime Date => GetDateNullable(5) ?? DateTime.Today;
        public DateTime? DateDue => GetDateNullable(6);
        public decimal Amount => GetAmount(7) ?? 0;
        public decimal VatAmount => GetAmount(8) ?? 0;
        public decimal NetAmount => GetAmount(10) ?? 0;
        public string Text => this[14];
        public string DebtorName => this[15];
        public string Address1 => this[16];
        public string Address2 => this[17];
        public string ZipCode => this[18];
        public string City => this[19];
        public string DebtorReference => this[26];
    }
}
