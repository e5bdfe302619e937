/*
 * Adapts the generic Excel invoice reader to one open-entries layout. It assigns column positions
 * and then adjusts each voucher after the base reads it. SetDebtor lets an alternative name and
 * address in columns 34 to 41 replace the base values, and swaps the street for a post-box line
 * when a post office and postal code are present. OnInvoiceRead works out the due date, flips
 * signs for type H and turns entries without a number into payments.
 */
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats
{
    public class QuarotoExcelOpenEntriesFileReader : GenericExcelInvoiceFileReader
    {
        public QuarotoExcelOpenEntriesFileReader(AddressExtractor addressExtractor)
            : base(addressExtractor)
        {
            CustomerNumberColumn = 0;
            CustomerNameColumn = 1;
            CustomerNameColumn2 = 2;
            CityColumn = 3;
            ZipCodeColumn = 4;
            AddressColumn = 5;
            InvoiceDateColumn = 12;
            CurrencyColumn = 13;
            VoucherTypeCodeColumn = 15;
            AmountColumn = 21;
            InvoiceNumberColumn = 28;
            TextColumn = 14;
            // Entries without a number are the case that OnInvoiceRead turns into payments.
            IncludeEmptyInvoiceNumbers = true;
        }
        protected override void SetDebtor(Voucher voucher, WorksheetCellCollection cells)
        {
            base.SetDebtor(voucher, cells);

            var postOffice = cells.GetValue(7);
            var postZipCode = cells.GetValue(8);

            // Columns 34 and 35 together form the alternative name. When it has text, columns 36
            // to 39 and the post pair in columns 40 and 41 replace the base data.
            var newName = cells.GetValue(34).Append(cells.GetValue(35));
            if (!string.IsNullOrEmpty(newName))
            {
                voucher.Debtor.Name = newName;
                voucher.Debtor.Address.ZipCode = cells.GetValue(36);
                voucher.Debtor.Address.City = cells.GetValue(37);
                voucher.Debtor.Address.CountryCode = cells.GetValue(38);
                voucher.Debtor.Address.Address1 = cells.GetValue(39);

                postOffice = cells.GetValue(40);
                postZipCode = cells.GetValue(41);
            }
            // Write postal
            if (!string.IsNullOrEmpty(postOffice)
                && !string.IsNullOrEmpty(postZipCode)
                && voucher.Debtor.Address.CountryCode.IsNullOrDefault("NO"))
            {
                // With post office 123 the street becomes "Postboks 123". Address2 and City are
                // cleared, and the post-box postal code is used.
                voucher.Debtor.Address.Address1 = "Postboks " + postOffice;
                voucher.Debtor.Address.Address2 = null;
                voucher.Debtor.Address.ZipCode = postZipCode;
                voucher.Debtor.Address.City = null;
            }
        }
        protected override void OnInvoiceRead(Voucher voucher, WorksheetCellCollection cells)
        {
            // The due date is the column 22 date plus the day count in column 24, so 30 gives
            // thirty days later. It stays null without a column 22 date.
            voucher.DateDue = cells.GetDateNullable(22)?.AddDays(cells.GetValue(24).ToInt32Nullable() ?? 0);

            // Make negative for VoucherType=H (Hefting)
            if (cells.GetValue(16) == "H")
            {
                voucher.Amount = -voucher.Amount;
                if (voucher.Remainder != null)
                    voucher.Remainder = -voucher.Remainder.Value;
            }

            // If no invoice, that is a forskudd, payment in advance Payment should link it later
            if (string.IsNullOrEmpty(voucher.InvoiceNumber) && string.IsNullOrEmpty(voucher.NumberFormatted))
            {
                // The built number is the voucher date as yyyyMMdd followed by the debtor number,
                // so debtor 1001 gives eight date digits and then 1001.
                voucher.VoucherType = VoucherType.Payment;
                voucher.NumberFormatted = voucher.Date.ToString("yyyyMMdd") + voucher.Debtor.Number;
            }
        }
    }
}
