/*
 * Reads an M-nett invoice CSV export into vouchers. It configures GenericCsvFileReader with this
 * layout's column positions, a dd.MM.yyyy date format and a comma-decimal number format, then
 * post-processes each parsed voucher in a callback. The callback drops zero-amount vouchers,
 * strips leading zeros from numeric customer and voucher numbers, repairs the debtor address from
 * the billing columns, and negates amounts unless the ledger type column holds "S". The encoding
 * given to the constructor is passed straight to the generic reader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Welvaren
{
    [DisplayName("Welvaren M-nett Invoices")]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class WelvarenMnettInvoiceCsvFileReader : IInvoiceFileReader
    {
        private readonly System.Text.Encoding _encoding;

        /// <summary>
        /// Comma is the decimal separator and dot the group separator, so "1.234,50" parses as
        /// 1234.50.
        /// </summary>
        protected NumberFormatInfo NumberFormatInfo { get; } = new NumberFormatInfo
                                                               {
                                                                   CurrencyDecimalDigits = 2,
                                                                   CurrencyDecimalSeparator = ",",
                                                                   CurrencyGroupSeparator = ".",
                                                                   NumberDecimalDigits = 2,
                                                                   NumberDecimalSeparator = ",",
                                                                   NumberGroupSeparator = "."
                                                               };

        public WelvarenMnettInvoiceCsvFileReader(System.Text.Encoding encoding)
        {
            _encoding = encoding;
        }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Columns 10, 25 and 26 are not mapped here. The callback reads them from the raw line
            // instead.
            var reader = new GenericCsvFileReader(new AddressExtractor(), _encoding, NumberFormatInfo)
                         {
                             VoucherNumberColumn = 1,
                             VoucherTypeCodeColumn = 3,
                             InvoiceDateColumn = 4,
                             ReferenceNumberColumn = 8,
                             CurrencyColumn = 9,
                             AmountColumn = 11,
                             KidColumn = 12,
                             DateFormat = "dd.MM.yyyy",
                             DueDateColumn = 15,
                             CustomerNumberColumn = 18,
                             CustomerNameColumn = 19,
                             OrganisationNumberColumn = 20,
                             AddressColumn = 21,
                             ZipCodeColumn = 22,
                             CityColumn = 23,
                             Address2Column = 24,
                             CountryColumn = 27,
                             EmailColumn = 28,
                             PhoneColumn = 29,
                             CustomerGroupColumn = 30
                         };


            reader.SetOnVoucheReadFunc((voucher, line) =>
                {
                    // A zero-amount line returns null instead of a voucher.
                    if (voucher.Amount == 0m)
                    {
                        return null;
                    }
                    var vch = voucher.AsVoucher(true, true, true, true, true);

                    // Only purely numeric values are trimmed, so "000123" becomes "123" while
                    // "A0012" is left as it is.
                    if (vch.Debtor.Number.IsNumber())
                        vch.Debtor.Number = vch.Debtor.Number.TrimStart('0');
                    if (vch.NumberFormatted.IsNumber())
                        vch.NumberFormatted = vch.NumberFormatted.TrimStart('0');

                    // These raw columns hold the ledger type code and the billing zip code and
                    // city, which the generic reader does not map.
                    var ledgerType = line.TryGet(10);
                    var billingCityZipCode = line.TryGet(25);
                    var billingCityName = line.TryGet(26);

                    var address = vch.Debtor.Address;
                    // Example for the else branch: Address1 is empty, Address2 is "Storgata 1",
                    // ZipCode is "0150" and column 25 holds "5003". ZipCode then becomes "5003"
                    // and City takes column 26.
                    if (address.Address2.IsNotNullOrEmpty() && !billingCityZipCode.EqualText(address.ZipCode))
                    {
                        // it can happen that the Address2 field is populated if both the first and second address
                        // fields are populated in the company registration. In that case, assume Address2 is NOT a
                        // billing city, as that would not make any sense.
                        if (address.Address1.IsNotNullOrEmpty())
                        {
                            address.Address2 = null;
                        }
                        else
                        {
                            address.ZipCode = billingCityZipCode;
                            address.City = billingCityName;
                        }
                    }

                    // Any other code, including an empty one, flips the sign, so 500 becomes -500.
                    if (!ledgerType.EqualText("S"))
                    {
                        vch.Amount *= -1;
                    }

                    return voucher;
                });

            // The callback runs for each voucher as the generic reader parses the stream.
            return reader.Read(stream);
        }
    }
}
