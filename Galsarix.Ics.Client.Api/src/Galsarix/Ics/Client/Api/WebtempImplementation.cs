/*
 * Downloads invoices and customers from a remote HTTP service as XML and turns them into voucher
 * objects. FetchInvoiceRanges checks the organisation number, then calls GetInvoices with the
 * settings start date, or one year back when none is set, and keeps only invoices that some
 * requested range accepts. GetInvoices fetches the invoice document first, then the customer
 * document, builds a dictionary keyed by customer number and maps each invoice element to an
 * Invoice with its debtor attached and its line amounts negated. Any failure during the fetch is
 * rethrown with the URL in the message. The class is marked obsolete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

namespace Galsarix.Ics.Client.Api
{
    [Obsolete]
    public class WebtempImplementation : Core.IInvoiceRangeFetcher<WebtempSettings>
    {
        /// <summary>
        /// Used to parse the invoice and due dates.
        /// </summary>
        protected static readonly CultureInfo Norwegian = new CultureInfo("nb-NO");

        protected readonly WebtempSettings Settings;

        public WebtempImplementation(WebtempSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            this.Settings = settings;
        }

        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            if(string.IsNullOrEmpty(this.Settings.OrganisationNumber))
                throw new Exception("OrganisationNumber must be specified");

            // Because Any returns false on an empty list, an empty range list yields no invoices.
            // The filter is lazy, so it runs only when the result is enumerated.
            return GetInvoices(this.Settings.CompanyId, this.Settings.OrganisationNumber, this.Settings.StartDate ?? DateTime.Now.AddYears(-1))
                .Where(p =>
                    ranges.Any(r => r.InRange(p)));
        }

        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only characters for which IsNumber holds are kept, and exactly nine must remain: "123
        /// 456 789" becomes "123456789". The lookback is sent in minutes, so a start one year back
        /// gives roughly 525600.
        /// </summary>
        private static string BuildUrl(int companyId, string organisationNumber, string command, DateTime startDate)
        {
            var number = new string(organisationNumber.Where(o => o.IsNumber()).ToArray());
            if(number.Length != 9)
                throw new Exception("Invalid organisation number " + organisationNumber);

            return $"https://secure.webtemp.no/cgi-win/wtlonnfakturaxml.exe?/k{companyId}&organisasjonsnummer={number}&kommando={command}&minutterbakover={Convert.ToInt32((DateTime.Now - startDate).TotalMinutes)}";
        }

        /// <summary>
        /// A new WebClient is created and disposed for each download.
        /// </summary>
        private static string GetString(string url)
        {
            using (var webClient = new WebClient())
            {
                return webClient.DownloadString(url);
            }
        }
        
        /// <summary>
        /// Customers are requested with a 15-year lookback so that customers of older invoices are
        /// still found.
        /// </summary>
        private static Dictionary<string, Debtor> GetDebtors(int companyId, string organisationNumber)
        {
            var debtors = new Dictionary<string, Debtor>();
            var url = BuildUrl(companyId, organisationNumber, "kunder", DateTime.Now.AddYears(-15));

            var documentString = GetString(url);
            using (var reader = XmlReader.Create(new StringReader(documentString)))
            {
                var document = XElement.Load(reader);
                var allDebtors = document.Descendants("kunder").Descendants("kunde");

                foreach (var debtor in allDebtors)
                {
                    var number = debtor.GetElementValue("kundenummer");

                    // Each pair prefers the first element and falls back to the second when the
                    // first is empty. Name and email are chosen in the same way.
                    var postAddress = debtor.GetElementValue("postadresse").GetValueOrDefault(debtor.GetElementValue("besoksadresse"));
                    var invoicePostAddress = debtor.GetElementValue("faktura_postadresse").GetValueOrDefault(debtor.GetElementValue("faktura_besoksadresse"));

                    // The whole address group switches together, so fields from the invoice
                    // address and the ordinary address are never mixed. For example, an empty
                    // invoice post address with a non-empty invoice visiting address still selects
                    // the invoice zip code, city and country.
                    var invoiceAddressAvailable = !string.IsNullOrEmpty(invoicePostAddress);
                    
                    // Assignment through the indexer means a duplicate customer number replaces
                    // the earlier entry rather than throwing.
                    debtors[number] = new Debtor
                    {
                       Number = number,
                       Name = debtor.GetElementValue("faktura_navn").GetValueOrDefault(debtor.GetElementValue("navn")),
                       Phone = debtor.GetElementValue("telefon"),
                       Email = debtor.GetElementValue("faktura_email").GetValueOrDefault(debtor.GetElementValue("email")),
                       OrganisationNumber = debtor.GetElementValue("organisasjonsnummer"),
                       CellPhone = debtor.GetElementValue("mobil"),
                       Address = new Address
                       {
                            Address1 = invoiceAddressAvailable ? invoicePostAddress : postAddress,
                            ZipCode = invoiceAddressAvailable ? debtor.GetElementValue("faktura_postnummer") : debtor.GetElementValue("postnummer"),
                            City = invoiceAddressAvailable ? debtor.GetElementValue("faktura_poststed") : debtor.GetElementValue("poststed"),
                            Country = invoiceAddressAvailable ? debtor.GetElementValue("faktura_land") : debtor.GetElementValue("land"),
                       }
                    };
                }
            }
            return debtors;
        }

        public static IEnumerable<IVoucher> GetInvoices(int companyId, string organisationNumber, DateTime startDate)
        {
            var url = BuildUrl(companyId, organisationNumber, "synkroniserfaktura", startDate);
            try
            {
                var documentString = GetString(url);
                // The customer list is downloaded again on every call, after the invoice document
                // has been fetched.
                var debtors = GetDebtors(companyId, organisationNumber);
                var invoices = new List<IVoucher>();

                using (var reader = XmlReader.Create(new StringReader(documentString)))
                {
                    var document = XElement.Load(reader);
                    // An error root element is checked only in the invoice document, not in the
                    // customer document.
                    if(document.Name == "feilmelding")
                        throw new Exception("Error message from Webtemp: " + document.Value);

                    var allInvoices = document.Descendants("fakturering").Descendants("fakturakjoring").Descendants("fakturaer").Descendants("faktura");

                    foreach (var invoice in allInvoices)
                    {
                        var debtorNumber = invoice.GetElementValue("kundenummer");

                        // One unknown customer number aborts the whole fetch, and the catch block
                        // below wraps the exception.
                        if (!debtors.TryGetValue(debtorNumber, out var debtor))
                            throw new Exception(string.Format("Customer {0} was not found", debtorNumber));

                        // Amount defaults to 0 when the total is missing, while NetAmount and
                        // VatAmount stay null.
                        invoices.Add(new Invoice
                        {
                            Number = invoice.GetElementValue("fakturanummer").ToInt64(),
                            Debtor = debtor,
                            Kid = invoice.GetElementValue("kidkode"),
                            Date = invoice.GetElementValue("fakturadato").ParseDate(Norwegian),
                            DateDue = invoice.GetElementValue("forfallsdato").ParseDate(Norwegian),
                            Text = invoice.GetElementValue("kommentar"),
                            NetAmount = ParseDecimalNullable(invoice.GetElementValue("exmvabelop")),
                            VatAmount = ParseDecimalNullable(invoice.GetElementValue("mvabelop")),
                            Amount = ParseDecimalNullable(invoice.GetElementValue("totalbelop")) ?? 0m,
                            
                            Lines = invoice.Descendants("bilagslinjer").Descendants("bilagslinje")
                                .Select(line => new InvoiceLine
                                {
                                    SalesAccount = line.GetElementValue("konto"),
                                    Quantity = ParseDecimalNullable(line.GetElementValue("antall")),
                                    UnitCode = line.GetElementValue("enhet"),

                                    NetAmount = -(ParseDecimalNullable(line.GetElementValue("exmvabelop")) ?? 0m),
                                    VatAmount = -(ParseDecimalNullable(line.GetElementValue("mvabelop")) ?? 0m),
                                    Amount = -(ParseDecimalNullable(line.GetElementValue("totalbelop")) ?? 0m),

                                    Text = line.GetElementValue("kundensref"),
                                    DepartmentCode = line.GetElementValue("avdelingsnummer"),
                                    ProjectCode = line.GetElementValue("prosjekt")
                                })
                                .ToArray()
                        });
                    }
                }
                return invoices;
            }
            catch (Exception exception)
            {
                // The URL in the message includes the company id and the organisation number used
                // for the call.
                throw new Exception("Failed to get invoices from " + url, exception);
            }
        }

        /// <summary>
        /// Empty text returns null. With invariant culture "." is the decimal separator, so
        /// "1234.50" parses to 1234.50.
        /// </summary>
        private static decimal? ParseDecimalNullable(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            return value.ToDecimal(CultureInfo.InvariantCulture);
        }
    }
}
