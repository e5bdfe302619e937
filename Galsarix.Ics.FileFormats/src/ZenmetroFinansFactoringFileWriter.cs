/*
 * Serializes invoice vouchers into one factoring XML document. Write checks the client number,
 * keeps only vouchers that are neither cash invoices nor excluded from monitoring, and builds a
 * single Batch element with one Invoice element per voucher. Each invoice is put together from the
 * voucher, its debtor, optional delivery data, a header, one Item per line from
 * GenerateInvoiceLineXml, and totals. Its closing assignment text comes from GetAssignmentClause,
 * which chooses a bank account and localized wording from the debtor country and the currency. The
 * whole tree is built in memory and reaches the stream only when the document is saved.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Settings are read only inside Write, so they must be set before it is called. The same
    /// instance can write several files with different settings.
    /// </summary>
    public class ZenmetroFinansFactoringFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Required: Write throws at once when this is null or empty. Becomes the batch's ClientId.
        /// </summary>
        public string ClientNumber { get; set; }
        public string ClientName { get; set; }
        /// <summary>
        /// Null means the batch is dated with the local date at the time Write runs.
        /// </summary>
        public DateTime? BatchDate { get; set; }
        /// <summary>
        /// Null is written as batch number 1.
        /// </summary>
        public long? BatchNumber { get; set; }
        /// <summary>
        /// Fallback country, used both for DebtorCtryCode and for choosing the assignment clause
        /// when the debtor address has no country code.
        /// </summary>
        public string DefaultCountryCode { get; set; }
        /// <summary>
        /// Fallback currency for InvCcy and the assignment clause. If both this and the voucher
        /// currency are missing, GetAssignmentClause throws.
        /// </summary>
        public string DefaultCurrency { get; set; }
        /// <summary>
        /// When true, a voucher with a PaymentMethodCode is sent as a factor term code instead of a
        /// free-text payment term.
        /// </summary>
        public bool UsePaymentMethodCode { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            if (string.IsNullOrEmpty(ClientNumber))
            {
                throw new Exception("ClientNumber must be specified");
            }

            // Formatting only affects layout. Element content is fixed by the XDocument saved
            // through this writer at the end of the block.
            using (var writer = new XmlTextWriter(stream, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;

                var targetNamespaceUrl = "http://www.dnbnorfinans.no/Factoring/2004";
                var ns = XNamespace.Get(targetNamespaceUrl);

                // batches
                var batches = new List<XElement>();
                // Local time with no offset or zone, to whole seconds. It becomes the first child
                // of the root, ahead of the Batch.
                batches.Add(new XElement(ns + "TransferDateTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)));

                var batch = new XElement(ns + "Batch");
                batch.Add(new XElement(ns + "ClientId", ClientNumber));
                batch.Add(new XElement(ns + "ClientName", ClientName));
                batch.Add(new XElement(ns + "BatchDate", (BatchDate ?? DateTime.Today).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
                batch.Add(new XElement(ns + "BatchNbr", BatchNumber ?? 1));
                batch.Add(new XElement(ns + "InvSys", "invoicesystem.example"));
                batch.Add(new XElement(ns + "InvSysVer", GetType().Assembly.GetName().Version.ToString(3)));

                // A null flag counts as false, so only vouchers explicitly marked cash or
                // no-monitoring (on the voucher or its debtor) are skipped. Skipped vouchers are
                // left out silently. The filter is lazy and runs inside the loop below.
                var validVouchers = vouchers
                    .Where(v => v.CashInvoice != true && v.NoMonitoring != true && v.Debtor.NoMonitoring != true);


                foreach (var voucher in validVouchers)
                {
                    // These checks run per voucher as it is reached. A failure throws before the
                    // document is saved, so earlier invoices are not written either.
                    if (voucher.Lines == null)
                        throw new Exception("Lines were not set on " + voucher);
                    if (voucher.NetAmount == null)
                        throw new Exception("NetAmount was not set on " + voucher);
                    if (voucher.VatAmount == null)
                        throw new Exception("VatAmount was not set on " + voucher);

                    // LINQ to XML drops null children, so DeliveryDetails disappears entirely when
                    // there is neither an address nor a date, and DeliveryDate disappears when
                    // unset. Null element values instead give empty elements. DebtorVATNbr keeps
                    // only letters and number characters, so "12-34 AB" becomes "1234AB"; an empty
                    // value becomes "N/A". DueDate falls back to the invoice date. Amounts use
                    // invariant "0.00", so 1234.567 is written as "1234.57", with no thousands
                    // separator. Only the message half of GetAssignmentClause is used here.
                    batch.Add(new XElement(ns + "Invoice",
                                   new XElement(ns + "InvType", voucher.VoucherType),
                                   new XElement(ns + "InvCcy", voucher.Currency.GetValueOrDefault(DefaultCurrency)),
                                   new XElement(ns + "Debtor",
                                       new XElement(ns + "DebtorName", voucher.Debtor.Name),
                                       new XElement(ns + "ClientDebtorNbr", voucher.Debtor.Number),
                                       new XElement(ns + "DebtorVATNbr", voucher.Debtor.OrganisationNumber.IsNullOrEmpty() ? "N/A" : new String(voucher.Debtor.OrganisationNumber.Where(c => c.IsNumber() || Char.IsLetter(c)).ToArray())),
                                       new XElement(ns + "DebtorPostalAddr", (voucher.Debtor.Address.Address1 + Environment.NewLine + voucher.Debtor.Address.Address2).Trim()),
                                       new XElement(ns + "DebtorPostalCode", voucher.Debtor.Address.ZipCode),
                                       new XElement(ns + "DebtorCity", voucher.Debtor.Address.City),
                                       new XElement(ns + "DebtorCtryCode", voucher.Debtor.Address.CountryCode.GetValueOrDefault(DefaultCountryCode)),
                                       new XElement(ns + "DebtorPhone", voucher.Debtor.Phone.IfNotNullOrWhiteSpace()),
                                       new XElement(ns + "DebtorMobile", voucher.Debtor.CellPhone.IfNotNullOrWhiteSpace()),
                                       new XElement(ns + "DebtorEmail", EmailAddress.TryParse(voucher.Debtor.Email)),
                                       new XElement(ns + "DebtorRef", voucher.DebtorReference.IfNotNullOrWhiteSpace())
                                   ),
                                   voucher.DeliveryAddress.IsNullOrEmpty(false) && voucher.DeliveryDate == null ? null :
                                   new XElement(ns + "DeliveryDetails",
                                       new XElement(ns + "DeliveryName", !voucher.DeliveryAddress.IsNullOrEmpty(false) ? voucher.DeliveryAddress?.Name.GetValueOrDefault(voucher.Debtor.Name) : null),
                                       new XElement(ns + "DeliveryAddr", (voucher.DeliveryAddress?.Address1 + Environment.NewLine + voucher.DeliveryAddress?.Address2).Trim().IfNotNullOrWhiteSpace()),
                                       new XElement(ns + "DeliveryPostalCode", voucher.DeliveryAddress?.ZipCode.IfNotNullOrWhiteSpace()),
                                       new XElement(ns + "DeliveryCity", voucher.DeliveryAddress?.City.IfNotNullOrWhiteSpace()),
                                       new XElement(ns + "DeliveryCtryCode", voucher.DeliveryAddress?.CountryCode.IfNotNullOrWhiteSpace()),
                                       voucher.DeliveryDate == null ? null :
                                       new XElement(ns + "DeliveryDate", voucher.DeliveryDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))),
                                   new XElement(ns + "InvoiceHeader",
                                       new XElement(ns + "InvRef", voucher.CreditInvoiceNumber),
                                       new XElement(ns + "InvNbr", voucher.NumberFormatted),
                                       new XElement(ns + "InvDate", voucher.Date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                                       new XElement(ns + "DueDate", (voucher.DateDue ?? voucher.Date).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                                       new XElement(ns + "PmtTerms", UsePaymentMethodCode && !string.IsNullOrEmpty(voucher.PaymentMethodCode) ? new XElement(ns + "FactorPmtTermCode", voucher.PaymentMethodCode) : new XElement(ns + "PmtTermsText", GetPaymentTermsString(voucher))),
                                       new XElement(ns + "OrderRef", voucher.OrderNumber),
                                       new XElement(ns + "SellerNbr", voucher.SalesPerson),
                                       new XElement(ns + "SellerRef", voucher.Properties.TryGet("SalesPersonName")),
                                       new XElement(ns + "Kid", voucher.Kid.IfNotNullOrWhiteSpace())
                                   ),
                                   new XElement(ns + "Items",
                                       new XElement(ns + "OrderDetails",
                                           from l in voucher.Lines
                                           select
                                           GenerateInvoiceLineXml(l, ns))),
                                   new XElement(ns + "Total",
                                       new XElement(ns + "NetAmt", voucher.NetAmount.Value.ToString("0.00", CultureInfo.InvariantCulture)),
                                       new XElement(ns + "VATAmt", voucher.VatAmount.Value.ToString("0.00", CultureInfo.InvariantCulture)),
                                       new XElement(ns + "TotalAmt", voucher.Amount.ToString("0.00", CultureInfo.InvariantCulture))),
                                   new XElement(ns + "AssignClause", GetAssignmentClause(voucher.Debtor.Address.CountryCode, voucher.Currency, DefaultCountryCode, DefaultCurrency).Item1)));
                }

                // Added after the loop so this single Batch carries every invoice produced above.
                batches.Add(batch);

                var xsi = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");

                // Declares the xsi prefix so schemaLocation below is serialized as
                // xsi:schemaLocation.
                var xmlns = new XAttribute(XNamespace.Xmlns + "xsi", xsi);
                var schemaLocation = new XAttribute(xsi + "schemaLocation", XNamespace.Get("http://www.dnbnorfinans.no/Factoring/2004 FACTINV-3-0.XSD"));
                var definedBy = new XAttribute("DefinedBy", "ZenmeTro NOR Finans");
                var version = new XAttribute("Version", "3.0");
                // An explicit xmlns equal to ns makes it the default namespace, so the root and
                // all ns-qualified children serialize without a prefix.
                var xmlnsString = new XAttribute("xmlns", targetNamespaceUrl);
                var batchCollection = new XElement(ns + "BatchCollection", xmlnsString, xmlns, schemaLocation, version, definedBy, batches);

                // The declaration says UTF-8 to match the writer's encoding. Saving through the
                // writer keeps its indentation.
                var doc = new XDocument(new XDeclaration("1.0", "UTF-8", "no"), batchCollection);
                doc.Save(writer);
            }
        }

        /// <summary>
        /// Returns PaymentMethod when the voucher has one. Otherwise it returns the cash text or
        /// the day-count text built from the whole-day gap between invoice date and due date.
        /// Example: invoiced on day 1 and due on day 15 gives 14. With no due date the gap is 0,
        /// and a due date before the invoice date gives a negative count.
        /// </summary>
        private static string GetPaymentTermsString(IVoucher invoice)
        {
            return invoice.PaymentMethod.GetValueOrDefault(invoice.CashInvoice.GetValueOrDefault()
                ? Library.Translation.Translations.Cash
                : Library.Translation.Translations.XDays.FormatString(Convert.ToInt32((invoice.DateDue.GetValueOrDefault(invoice.Date).Date - invoice.Date.Date).TotalDays)));
        }

        /// <summary>
        /// Text lines may lack a net amount and then count as 0. Every other line must have a net
        /// amount, and also a VAT amount unless its net amount is exactly zero; otherwise it throws
        /// and aborts the whole Write. Quantity defaults to 1. All numbers are written with two
        /// decimals in invariant culture, for example 12.5 as "12.50".
        /// </summary>
        private static XElement GenerateInvoiceLineXml(IInvoiceLine l, XNamespace ns)
        {
            decimal netAmount, quantity;
            if (l.IsTextLine(true))
            {
                netAmount = l.NetAmount ?? 0M;
            }
            else
            {
                if (!l.NetAmount.HasValue) throw new Exception("NetAmount must be specified");
                netAmount = l.NetAmount.Value;
                if (l.VatAmount == null && netAmount != 0M)
                    throw new Exception("VatAmount must be specified");
            }

            quantity = l.Quantity ?? 1M;

            return new XElement(ns + "Item",
                new XElement(ns + "ItemId", l.ProductNumber),
                new XElement(ns + "ItemDescr", l.Text),
                new XElement(ns + "NbrOfUnits", quantity.ToString("0.00", CultureInfo.InvariantCulture)),
                new XElement(ns + "Unit", l.UnitCode),
                new XElement(ns + "UnitPrice", l.GetNetUnitPrice().ToString("0.00", CultureInfo.InvariantCulture)),
                new XElement(ns + "DiscPercent", (l.DiscountPercentage ?? 0M).ToString("0.00", CultureInfo.InvariantCulture)),
                new XElement(ns + "Amt", netAmount.ToString("0.00", CultureInfo.InvariantCulture)),
                new XElement(ns + "VATPct", l.GetVatPercentage().ToString("0.00", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Returns the assignment wording together with the bank account it cites. Currency selects
        /// the IBAN, and the country and currency pair selects local wording and account. Example:
        /// no debtor country with default "NO" and currency "NOK" gives the Norwegian text.
        /// Currency "EUR" with country "NO" matches no pair and gets the generic English text
        /// quoting the EUR IBAN. "CHF" throws.
        /// </summary>
        public static (string assignmentMessage, IBankAccount account) GetAssignmentClause(string debtorCountryCode, string voucherCurrency, string defaultCountryCode, string defaultCurrency)
        {
            // The country falls back only for matching pairs below. An unknown country never
            // throws; it just leads to the English text.
            string countryCode = debtorCountryCode.GetValueOrDefault(defaultCountryCode);

            var bankAccount = new BankAccount
            {
                Owner = "ZENMETRO Bank ASA",
                Bic = "DNBANOKK"
            };

            string currency = voucherCurrency.GetValueOrDefault(defaultCurrency);
            // Checked before the currency table so that a missing currency gets its own message
            // instead of the unsupported-currency one.
            if (string.IsNullOrEmpty(currency))
            {
                throw new Exception("Currency is missing");
            }

            // Every supported currency gets an IBAN here, even when a matching pair below replaces
            // it with a local account number, because the English fallback quotes the IBAN.
            if (currency == "NOK")
            {
                bankAccount.Iban = "NO26 7032 05 16038";
            }
            else if (currency == "SEK")
            {
                bankAccount.Iban = "NO13 7001 04 35305";
            }
            else if (currency == "DKK")
            {
                bankAccount.Iban = "NO05 7001 04 13042";
            }
            else if (currency == "GBP")
            {
                bankAccount.Iban = "NO14 7001 04 31504";
            }
            else if (currency == "USD")
            {
                bankAccount.Iban = "NO39 7002 04 44752";
            }
            else if (currency == "EUR")
            {
                bankAccount.Iban = "NO76 7002 04 47093";
            }
            else
            {
                // Only the six currencies above are supported. Any other code throws, whatever the
                // country.
                throw new Exception("Not enough information to handle currency " + currency);
            }

            // Each matching pair sets AccountNumber and returns straight away, so their order does
            // not matter: no two pairs overlap.
            if (countryCode == "NO" && currency == "NOK")
            {
                bankAccount.AccountNumber = "7032.05.16038";
                return ("Fordringer etter nærværende faktura er overdratt ZENMETRO Bank ASA, Postboks 1600 Sentrum, 0021 Oslo, til eiendom. Befriende betaling kan kun skje til ZENMETRO Bank ASA. Bankkonto " + bankAccount.AccountNumber + ". Ved betaling vennligst oppgi KIDreferanse eller fakturanummer og leverandør.", bankAccount);
            }
            if (countryCode == "SE" && currency == "SEK")
            {
                bankAccount.AccountNumber = "5397 - 0612";
                return ("Vår fordran enligt denne faktura har överlåtits til ZENMETRO Bank ASA, Postboks 1600 Sentrum, N-0021 Oslo. Betalning med befriande verkan kan endast ske direkt til ZENMETRO Bank ASA.\r\n" +
                        "Bankgiro i SEK " + bankAccount.AccountNumber + " i ZENMETRO Bank ASA, SE-105 88 Stockholm med angivande av OCR - nummer eller leverantör och fakturanummer.", bankAccount);
            }
            if (countryCode == "SE" && currency == "EUR")
            {
                bankAccount.AccountNumber = "91980053016";
                return ("Vår fordran enligt denne faktura har överlåtits til ZENMETRO Bank ASA, Postboks 1600 Sentrum, N-0021 Oslo. Betalning med befriande verkan kan endast ske direkt til ZENMETRO Bank ASA.\r\n" +
                        "Bankkonto i EUR " + bankAccount.AccountNumber + " i ZENMETRO Bank ASA, SE-105 88 Stockholm med angivande av OCR - nummer eller leverantör och fakturanummer.", bankAccount);
            }
            if (countryCode == "DK" && currency == "DKK")
            {
                bankAccount.AccountNumber = "5290.90.10018002";
                return ("Fordringer i henhold til nærværende faktura er overdraget ZENMETRO Bank ASA, Postboks 1600 Sentrum, N - 0021 Oslo, til eje. Betaling med frigørende virkning kan kun ske til ZENMETRO Bank ASA.\r\n" +
                    "Bankkonto i DKK " + bankAccount.AccountNumber + " i ZENMETRO filial Danmark, Postboks 879, DK - 2100 København Ø. Ved betaling bedes leverandør-og fakturanummer venligst oplyst.", bankAccount);
            }
            if (countryCode == "DK" && currency == "EUR")
            {
                bankAccount.AccountNumber = "5290.90.10018010";
                return ("Fordringer i henhold til nærværende faktura er overdraget ZENMETRO Bank ASA, Postboks 1600 Sentrum, N - 0021 Oslo, til eje. Betaling med frigørende virkning kan kun ske til ZENMETRO Bank ASA.\r\n" +
                    "Bankkonto i EUR " + bankAccount.AccountNumber + " i ZENMETRO filial Danmark, Postboks 879, DK - 2100 København Ø. Ved betaling bedes leverandør-og fakturanummer venligst oplyst.", bankAccount);
            }
            if (countryCode == "FI" && currency == "EUR")
            {
                bankAccount.AccountNumber = "FI6437370452018009";
                // The only branch that replaces the default BIC. The account returned with this
                // text carries it too.
                bankAccount.Bic = "DNBAFIHXXXX";
                return ("Tämä laskusaatava on sitovasti siirretty ZENMETRO Bank ASA:lle, PL Postboks 1600 Sentrum, N-0021 Oslo, Norja. Vain ZENMETRO Bank ASA:lla on oikeus vastaanottaa tämän laskun suoritus, muuttaa laskun maksuehtoja ja vapauttaa maksuvelvollisuudesta.\r\n" +
                    "Pyydämme suorittamaan maksun ZENMETRO Bank ASA:n ZENMETRO Bank ASA Pankissa olevalle tilille nro " + bankAccount.AccountNumber + " BIC: " + bankAccount.Bic + ".Pyydämme mainitsemaan maksun viitteenä toimittajan nimen ja laskun numeron.", bankAccount);
            }
            // Reached by any supported currency whose country has no local pairing. The account
            // returned has Iban and Bic set but no AccountNumber.
            return ("This invoice is irrevocably assigned to ZENMETRO Bank ASA, P.O. Postboks 1600 Sentrum, N-0021 Oslo, Norway, to whom payment is to be made in the currency of the invoice and who alone is authorized to give valid discharge for payment of the amount due.\r\n" +
                            "                            For invoices in " + currency + ", account " + bankAccount.Iban + "\r\n" +
                            "                            BIC: " + bankAccount.Bic + "\r\n" +
                            "                            When remitting, please quote supplier and invoice number", bankAccount);
        }
    }
}
