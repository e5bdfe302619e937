/*
 * Exports vouchers as two SG Finans fixed-field files. FAKTURA.SGF gets one invoice or credit note
 * record per voucher, and KUNDE.SGK gets one customer record per debtor group. WriteInvoices drops
 * cash invoices and vouchers flagged by GetNoMonitoring, writes all voucher records first, then
 * groups the same vouchers by debtor and writes the customer records. ClientNumber must be set
 * beforehand. DefaultCurrencyCode fills in missing voucher currencies and is the currency that
 * amounts are converted into through the rate provider. The single-stream Write is not supported.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.SgFinans;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Unity;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Writes invoice export files.
    /// </summary>
    public class SgFinansFileWriter : IVoucherFileWriter, IMultipleInvoiceFilesWriter
    {
        /// <summary>
        /// Used only by SetVoucherFields to convert voucher amounts into DefaultCurrencyCode on
        /// each voucher's date.
        /// </summary>
        private readonly ICurrencyRateProvider? _currencyRates;

        /// <summary>
        /// Initializes a new instance of the SgFinansFileWriter class.
        /// </summary>
        /// <param name="currencyRates">The currency rates.</param>
        public SgFinansFileWriter(ICurrencyRateProvider currencyRates)
        {
            _currencyRates = currencyRates;
        }

        /// <summary>
        /// Gets or sets the client number used when writing records.
        /// </summary>
        public string? ClientNumber
        {
            get; 
            set;
        }

        /// <summary>
        /// Gets or sets the default currency. This is used when a voucher has no currency specified.
        /// </summary>
        public string? DefaultCurrencyCode
        {
            get; 
            set; 
        }

        /// <summary>
        /// Not supported by this writer. This is only supported through IMultipleInvoiceFilesWriter.
        /// </summary>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            throw new NotSupportedException("This writer must be used as IMultipleInvoiceFilesWriter");
        }

        /// <summary>Writes the invoices.</summary>
        /// <param name="invoices">The invoices to write.</param>
        /// <param name="getFileStream">Returns the file stream into which the specified file should be written.</param>
        public void WriteInvoices(IEnumerable<IVoucher> invoices, Func<string, Stream> getFileStream)
        {
            // Checked before any stream is requested, so a missing client number opens no files.
            if (string.IsNullOrEmpty(ClientNumber))
            {
                throw new Exception("Client Number must be specified before writing invoices");
            }

            // Materialised because it is enumerated twice, once for each file.
            IReadOnlyCollection<IVoucher> vouchers = invoices.Where(i => i.CashInvoice != true && !VoucherExtensions.GetNoMonitoring(i)).ToReadOnlyCollection();
            // getFileStream is called with a fixed file name, and the stream is disposed after
            // writing. StreamWriter(stream) writes UTF-8 without a byte order mark.
            using (var stream = getFileStream("FAKTURA.SGF"))
            {
                using (var writer = new StreamWriter(stream))
                {
                    foreach (IVoucher voucher in vouchers)
                    {
                        try
                        {
                            // A voucher type that is not an invoice aborts the whole export, and
                            // the catch below wraps the error with the voucher.
                            if (!voucher.VoucherType.IsInvoice())
                            {
                                throw new Exception("VoucherType " + voucher.VoucherType + " is not supported");
                            }

                            if (voucher.VoucherType == Library.VoucherType.Credit)
                            {
                                // A credit note's due date is set to the voucher date itself.
                                var record = new SgFinansCreditNoteRecord
                                {
                                    DateDue = voucher.Date
                                };
                                SetVoucherFields(record, voucher);
                                writer.WriteLine(record);
                            }
                            else
                            {
                                // An invoice with no DateDue falls back to the voucher date. The
                                // type-specific fields are set before SetVoucherFields fills the
                                // shared ones, and WriteLine writes the record's ToString output
                                // as one line.
                                var record = new SgFinansInvoiceRecord
                                {
                                    DateDue = voucher.DateDue ?? voucher.Date,
                                    DiscountTerms = null
                                };
                                SetVoucherFields(record, voucher);
                                writer.WriteLine(record);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The first failing voucher stops the export. FAKTURA.SGF is then left
                            // partly written, and KUNDE.SGK is never requested.
                            throw new Exception("Failed to write " + voucher, ex);
                        }
                    }
                }
            }

            using (var stream= getFileStream("KUNDE.SGK"))
            {
                using (var writer = new StreamWriter(stream))
                {
                    // Groups use NumberComparer, so debtors it treats as equal share one customer
                    // record. The group key is the debtor of the first voucher in that group.
                    foreach (IGrouping<IDebtor?, IVoucher> voucherGroup in vouchers.GroupBy(g => g.Debtor, new NumberComparer<IDebtor>()))
                    {
                        IDebtor? debtor = voucherGroup.Key;
                        if (debtor == null)
                        {
                            throw new Exception("Debtor must be set on all invoices");
                        }

                        try
                        {
                            if (debtor.Address is null)
                            {
                                throw new Exception("Address must be specified on all debtors");
                            }

                            // Norway is the default. A country code other than NO replaces the
                            // code and its number, and takes the name from Address.Country or,
                            // when that is empty, looks it up. A code of NO keeps all the defaults
                            // even if Country says otherwise. With no code, a country name other
                            // than NORGE or NORWAY is used to look up the code and number.
                            string? countryCode = "NO";
                            string? country = "Norway";
                            string? countryCodeNumber = "578";
                            if (!string.IsNullOrEmpty(debtor.Address.CountryCode))
                            {
                                if (!debtor.Address.CountryCode!.EqualText("NO"))
                                {
                                    countryCode = debtor.Address.CountryCode;
                                    countryCodeNumber = CountryCodes.GetCountryNumber(countryCode);

                                    if (string.IsNullOrEmpty(debtor.Address.Country))
                                    {
                                        country = CountryCodes.GetCountryName(countryCode);
                                    }
                                    else
                                    {
                                        country = debtor.Address.Country;
                                    }
                                }
                            }
                            else if (!string.IsNullOrEmpty(debtor.Address.Country) && !debtor.Address.Country!.EqualText("NORGE") && !debtor.Address.Country.EqualText("NORWAY"))
                            {
                                country = debtor.Address.Country;
                                countryCode = CountryCodes.GetCountryCode(country);
                                countryCodeNumber = CountryCodes.GetCountryNumber(countryCode);
                            }

                            string? zipCode = debtor.Address.ZipCode;
                            string? city = debtor.Address.City;
                            // Norwegian postcodes have four digits. A zip "12345" with city "X"
                            // becomes city "12345 X" with no zip.
                            if (zipCode != null && zipCode.Length > 4)
                            {
                                // In case the post office number is invalid, we move it to the city instead
                                city = zipCode + " " + city;
                                zipCode = null;
                            }

                            // Phone falls back from Phone to CellPhone to PrivatePhone. Currency
                            // is the most frequent raw currency among the group's vouchers,
                            // without the DefaultCurrencyCode fallback used for voucher records.
                            var record = new SgFinansCustomerRecord
                            {
                                ClientNumber = ClientNumber,
                                DebtorNumber = debtor.Number,
                                OrganisationNumberOrBirthDate = debtor.OrganisationNumber,
                                Name = debtor.Name,
                                Address = debtor.Address.Address1,
                                ZipCode = zipCode,
                                City = city,
                                ContactPerson = null,
                                Phone = debtor.Phone.GetValueOrDefault(debtor.CellPhone.GetValueOrDefault(debtor.PrivatePhone)),
                                Country = country,
                                CountryCode = countryCode,
                                CountryCodeNumber = countryCodeNumber,
                                BankgiroNumber = null,
                                DistrictOrSalesPersonNumber = null,
                                Name2 = debtor.Address.Address2,
                                Currency = voucherGroup.MostFrequent(i => i.Currency)
                            };
                            writer.WriteLine(record);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Failed to write debtor " + debtor.Number, ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throws if the voucher has no debtor. Amount holds the value converted from the voucher's
        /// currency into DefaultCurrencyCode on the voucher date, while CurrencyAmount keeps the
        /// original amount. SgFinansFileReader prefers CurrencyAmount when it has a value.
        /// </summary>
        private void SetVoucherFields(SgFinansVoucherRecord record, IVoucher voucher)
        {
            if (voucher.Debtor == null)
            {
                throw new Exception("Debtor must be specified on voucher");
            }

            // A voucher without a currency takes DefaultCurrencyCode, and that code is also what
            // gets written into the record's Currency field.
            string voucherCurrency = voucher.Currency.GetValueOrDefault(DefaultCurrencyCode);
            record.ClientNumber = ClientNumber;
            record.DebtorNumber = voucher.Debtor.Number;
            record.VoucherNumber = voucher.Number;
            record.Date = voucher.Date;
            record.Amount = _currencyRates.Convert(voucher.Amount, voucherCurrency, DefaultCurrencyCode, voucher.Date);
            record.Currency = voucherCurrency;
            record.CurrencyAmount = voucher.Amount;
            record.Text = voucher.Text;
            record.SalesPersonNumber = voucher.SalesPerson;
            record.ProjectCode = voucher.ProjectCode;
        }
    }
}
