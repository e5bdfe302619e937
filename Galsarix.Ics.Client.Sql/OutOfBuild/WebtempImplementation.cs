/*
 * Fetches invoices over HTTPS from Webtemp's XML service rather than from a database.
 * FetchInvoiceRanges validates the organisation number and calls GetInvoices, which makes two
 * requests: one for invoices since the start date and one for all customers. Customers are put
 * into a dictionary keyed by customer number, and each invoice element is mapped to an Invoice
 * with its matching Debtor. The ranges are applied only afterwards, in memory, to the complete
 * downloaded set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class WebtempImplementation : IInvoiceRangeFetcher<WebtempSettings>
    {
        /// <summary>
        /// Used only to parse the invoice and due dates, while amounts are parsed with the
        /// invariant culture.
        /// </summary>
        protected static readonly CultureInfo Norwegian = new CultureInfo("nb-NO");

        protected readonly WebtempSettings Settings;

        public WebtempImplementation(WebtempSettings settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            Settings = settings;
        }

        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            // Checked here so that a missing number fails before any request is made; a null
            // StartDate defaults to one year before now.
            if (string.IsNullOrEmpty(Settings.OrganisationNumber)) throw new Exception("OrganisationNumber must be specified");
            // GetInvoices downloads eagerly, but the Where is lazy. An invoice is kept if any
            // range contains it, so an empty list yields nothing.
            return GetInvoices(Settings.CompanyId, Settings.OrganisationNumber, Settings.StartDate ?? DateTime.Now.AddYears(-1))
                .Where(i => ranges.Any(r => r.InRange(i)));
        }

        private static string BuildUrl(int companyId, string organisationNumber, string command, DateTime startDate)
        {
            // Only characters that pass IsNumber are kept, and the result must be exactly nine
            // characters long or the call throws.
            var orgNo = new string(organisationNumber.Where(o => o.IsNumber()).ToArray());
            if (orgNo.Length != 9) throw new Exception("Invalid organisation number " + organisationNumber);
            // minutterbakover is the span from startDate to the moment the URL is built, in
            // minutes, rounded by Convert.ToInt32. For example, a startDate exactly one day back
            // gives 1440, and a future startDate gives a negative number.
            return string.Format("https://secure.webtemp.no/cgi-win/wtlonnfakturaxml.exe?/k{0}&organisasjonsnummer={1}&kommando={2}&minutterbakover={3}", companyId, orgNo, command, Convert.ToInt32((DateTime.Now - startDate).TotalMinutes));
        }

        private static string GetString(string url)
        {
            // A new WebClient is created for each request and disposed afterwards; download
            // failures propagate to the caller as exceptions.
            using (var client = new WebClient())
            {
                return client.DownloadString(url);
            }
        }

        private static Dictionary<string, Debtor> GetDebtors(int companyId, string organisationNumber)
        {
            var debtors = new Dictionary<string, Debtor>();
            // Customers are requested with a fixed fifteen-year lookback that does not depend on
            // the invoice start date.
            using (var reader = XmlReader.Create(new StringReader(GetString(BuildUrl(companyId, organisationNumber, "kunder", DateTime.Now.AddYears(-15))))))
            {
                foreach (var e in XElement.Load(reader).Descendants("kunder").Descendants("kunde"))
                {
                    var kundenummer = e.GetElementValue("kundenummer");
                    // Going by the elements read, faktura_postadresse holds the ordinary address
                    // (postadresse, else besoksadresse), and faktura_besoksadresse holds the
                    // invoice address (faktura_postadresse, else faktura_besoksadresse).
                    var faktura_postadresse = e.GetElementValue("postadresse").GetValueOrDefault(e.GetElementValue("besoksadresse"));
                    var faktura_besoksadresse = e.GetElementValue("faktura_postadresse").GetValueOrDefault(e.GetElementValue("faktura_besoksadresse"));
                    // A non-empty invoice address switches all four address fields, including zip,
                    // city and country, to the faktura_ elements; otherwise all four come from the
                    // ordinary elements.
                    var hasInvoiceAddress = !string.IsNullOrEmpty(faktura_besoksadresse);
                    // Indexer assignment means a repeated customer number overwrites the earlier
                    // entry, so the last one wins.
                    debtors[kundenummer] = new Debtor
                    {
                        Number = kundenummer,
                        Name = e.GetElementValue("faktura_navn").GetValueOrDefault(e.GetElementValue("navn")),
                        Phone = e.GetElementValue("telefon"),
                        Email = e.GetElementValue("faktura_email").GetValueOrDefault(e.GetElementValue("email")),
                        OrganisationNumber = e.GetElementValue("organisasjonsnummer"),
                        CellPhone = e.GetElementValue("mobil"),
                        Address = new Address
                        {
                            Address1 = hasInvoiceAddress ? faktura_besoksadresse : faktura_postadresse,
                            ZipCode = hasInvoiceAddress ? e.GetElementValue("faktura_postnummer") : e.GetElementValue("postnummer"),
                            City = hasInvoiceAddress ? e.GetElementValue("faktura_poststed") : e.GetElementValue("poststed"),
                            Country = hasInvoiceAddress ? e.GetElementValue("faktura_land") : e.GetElementValue("land")
                        }
                    };
                }
            }
            return debtors;
        }

        public static IEnumerable<IVoucher> GetInvoices(int companyId, string organisationNumber, DateTime startDate)
        {
            // The invoice response is fetched before the customer list, but it is only parsed
            // after both downloads have finished.
            var response = GetString(BuildUrl(companyId, organisationNumber, "synkroniserfaktura", startDate));
            var debtors = GetDebtors(companyId, organisationNumber);
            var invoices = new List<IVoucher>();
            using (var reader = XmlReader.Create(new StringReader(response)))
            {
                var data = XElement.Load(reader);
                // Webtemp reports errors as a root element named feilmelding; its text is put into
                // the exception message.
                if (data.Name == "feilmelding")
                {
                    throw new Exception("Error message from Webtemp: " + data.Value);
                }
                // Only faktura elements nested under fakturering/fakturakjoring/fakturaer are
                // read, so a differently shaped response yields an empty list rather than an
                // error.
                foreach (var e in data.Descendants("fakturering").Descendants("fakturakjoring").Descendants("fakturaer").Descendants("faktura"))
                {
                    var kundenummer = e.GetElementValue("kundenummer");
                    Debtor debtor;
                    // A single invoice whose customer is missing from the customer list aborts the
                    // whole fetch.
                    if (!debtors.TryGetValue(kundenummer, out debtor)) throw new Exception("Customer " + kundenummer + " was not found");
                    // A missing totalbelop gives Amount 0, while a missing net or VAT amount stays
                    // null. The lines are materialised with ToArray, so all parsing happens here.
                    invoices.Add(new Invoice
                    {
                        Number = e.GetElementValue("fakturanummer").ToInt64(),
                        Debtor = debtor,
                        Kid = e.GetElementValue("kidkode"),
                        Date = e.GetElementValue("fakturadato").ParseDate(Norwegian),
                        DateDue = e.GetElementValue("forfallsdato").ParseDate(Norwegian),
                        Text = e.GetElementValue("kommentar"),
                        NetAmount = ParseDecimalNullable(e.GetElementValue("exmvabelop")),
                        VatAmount = ParseDecimalNullable(e.GetElementValue("mvabelop")),
                        Amount = ParseDecimalNullable(e.GetElementValue("totalbelop")).GetValueOrDefault(),
                        Lines = (from line in e.Descendants("bilagslinjer").Descendants("bilagslinje")
                                 select new InvoiceLine
                                 {
                                     // Line amounts are sign-flipped relative to the XML:
                                     // exmvabelop "100.50" becomes NetAmount -100.50, and an empty
                                     // element stays null. Each value is parsed twice, once for
                                     // the type test and once for negation.
                                     SalesAccount = line.GetElementValue("konto"),
                                     Quantity = ParseDecimalNullable(line.GetElementValue("antall")),
                                     UnitCode = line.GetElementValue("enhet"),
                                     NetAmount = ParseDecimalNullable(line.GetElementValue("exmvabelop")) is decimal ? -ParseDecimalNullable(line.GetElementValue("exmvabelop")) : null,
                                     VatAmount = ParseDecimalNullable(line.GetElementValue("mvabelop")) is decimal ? -ParseDecimalNullable(line.GetElementValue("mvabelop")) : null,
                                     Amount = ParseDecimalNullable(line.GetElementValue("totalbelop")) is decimal ? -ParseDecimalNullable(line.GetElementValue("totalbelop")) : null,
                                     Text = line.GetElementValue("kundensref")
                                 }).ToArray()
                    });
                }
            }
            return invoices;
        }

        private static decimal? ParseDecimalNullable(string value)
        {
            // An empty or missing element maps to null rather than zero. Other text is parsed with
            // the invariant culture, so "1234.50" is read with a period as the decimal separator.
            if (string.IsNullOrEmpty(value)) return null;
            return value.ToDecimal(CultureInfo.InvariantCulture);
        }
    }
}
