/*
 * Builds an invoice file in which each qualifying voucher yields a debtor record followed by an
 * invoice record, so a debtor with several vouchers is written several times. Cash invoices, and
 * vouchers excluded from monitoring on the voucher or on its debtor, are skipped. Records are
 * collected in memory and written one per line only after every voucher has been processed.
 * CreditorNumber must be set before Write is called.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Predator
{
    public class PredatorFileWriter : IVoucherFileWriter
    {
        private readonly IComparer<string> _comparer = new NumberSortComparer();
        public string CreditorNumber { get; set; }
        public string DefaultCurrency { get; set; }
        public string DefaultCountryCode { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            if (string.IsNullOrEmpty(CreditorNumber))
            {
                throw new System.Exception("CreditorNumber must be specified");
            }

            // The collection is materialised once because it is scanned again for every voucher to
            // pick the debtor's currency.
            var allVouchers = vouchers.ToReadOnlyCollection();

            var records = new List<PredatorFileRecord>();

            // OrderBy on a bool puts false before true, so credit vouchers come after all others,
            // then ties are ordered by formatted number using the comparer.
            foreach (var voucher in allVouchers
                .Where(i => !i.CashInvoice.GetValueOrDefault() && !i.NoMonitoring.GetValueOrDefault() && !(i.Debtor.NoMonitoring.GetValueOrDefault()))
                .OrderBy(v => v.VoucherType == VoucherType.Credit)
                .ThenBy(v => v.NumberFormatted, _comparer))
            {
                var debtor = voucher.Debtor;
                var debtorAddress = debtor.Address;
                if (debtorAddress == null) throw new System.Exception("Address must be specified on debtor");

                var zipCode = debtorAddress.ZipCode;
                var city = debtorAddress.City;
                // The zip field holds seven characters. For example, an eight-character zip is
                // prefixed to the city, separated by a space, and the zip field is left empty.
                if (zipCode?.Length > 7)
                {
                    // Temp fix for overlong zip codes
                    city = zipCode + " " + city;
                    zipCode = null;
                }
                

                // Currency is the most frequent currency across all of this debtor's vouchers,
                // including the ones skipped above. Category is 'P' when there is no organisation
                // number, otherwise 'N'.
                records.Add(new PredatorDebtorRecord
                {
                    // Don't place
                    Name1 = null,

                    // Place
                    Name2 = debtor.Name,
                    CustomerNumber = debtor.Number,
                    Address1 = debtor.Address.Address1,
                    Address2 = debtor.Address.Address2,
                    Address3 = null,
                    Address4 = null,
                    StreetNumberFrom = null,
                    StreetNumberTo = null,
                    ZipCode = zipCode,
                    City = city,
                    Identity = debtor.OrganisationNumber,
                    Phone1 = debtor.Phone,
                    Phone2 = debtor.CellPhone,
                    Phone3 = debtor.PrivatePhone,
                    CountryCode = debtorAddress.CountryCode.GetValueOrDefault(DefaultCountryCode),
                    EmailAddress = debtor.Email,
                    ContactPerson = null,
                    Conditions =null,
                    Currency = allVouchers.Where(v=>v.Debtor.Number == debtor.Number).Select(d => d.Currency).MostFrequent(),
                    DiscountProfile = null,
                    CreditLimit = null,
                    CreditLimitDate = null,
                    DebtorGroup = debtor.CustomerGroup,
                    InvoiceType = null,
                    BankAgreementNumber = null,
                    EanNumber = null,
                    ClientNumber = null,
                    Category = debtor.OrganisationNumber.IsNullOrWhiteSpace() ? 'P' : 'N'
                });

                // This check runs after the debtor record is added, but throwing here still aborts
                // the whole file, because nothing is written until the loop ends.
                if (!voucher.VoucherType.IsInvoiceOrUnspecified()) throw new System.Exception("Only invoices and credit notes are supported");
                records.Add(new PredatorInvoiceRecord
                {
                    InvoiceNumber   = voucher.NumberFormatted,
                    Date            = voucher.Date,
                    DateDue         = voucher.DateDue,
                    InterestRate    = null,
                    Amount          = voucher.Amount,
                    Text            = voucher.Text,
                    ContraEntry     = voucher.CreditInvoiceNumber,
                    SalesPerson     = voucher.SalesPerson,
                    PaymentId       = voucher.Kid,
                    CreditorNumber  = CreditorNumber,
                    CurrencyCode    = voucher.Currency.GetValueOrDefault(DefaultCurrency),
                    CurrencyRate    = null,
                    Workflow        = null,
                    DiscountProfile = null
                });
            }

            // Disposing the StreamWriter also closes the caller's stream. Each record is written
            // using WriteLine(object), which calls the record's ToString.
            using (var writer = new StreamWriter(stream, Predator.Encoding))
            {
                foreach (var record in records)
                {
                    writer.WriteLine(record);
                }
            }
        }
    }
}
