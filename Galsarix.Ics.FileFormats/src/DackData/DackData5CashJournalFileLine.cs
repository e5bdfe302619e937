using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.DackData
{
    /// <summary>
    /// Represents a line in the Cash file of the DackData 5 file format: journal number, invoice
    /// number, date, account, cost center and amount, with the same field rules as the invoice
    /// journal line.
    /// </summary>
    /// <seealso cref="CsvLine" />
    public class DackData5CashJournalFileLine : CsvLine
    {
        private const int ColumnCount = 6;

        private static NumberFormatInfo NumberFormat => new NumberFormatInfo() { NumberGroupSeparator = "", NumberDecimalDigits = 2, NegativeSign = "-", NumberDecimalSeparator = "," };

        public DackData5CashJournalFileLine(int number, string voucherNumber, string invoiceNumber, DateTime date, string accountNumber, string costCenter, decimal amount)
            : base(number, ColumnCount, ';')
        {
            this[0] = voucherNumber.MaxLength(13);
            this[1] = invoiceNumber.MaxLength(13);
            this[2] = date.ToInvariantCultureString("yyyy-MM-dd");
            this[3] = accountNumber;
            this[4] = costCenter.MaxLength(13);
            this[5] = amount.ToString("0.00", NumberFormat).MaxLength(15);
        }
    }
}
