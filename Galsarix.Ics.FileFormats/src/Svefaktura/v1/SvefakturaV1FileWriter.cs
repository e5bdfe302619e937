/*
 * Builds a Svefaktura BasicInvoice XML document from one voucher and the creditor's details, and
 * saves it to a stream. The instance Write accepts exactly one voucher and forwards it, with the
 * Creditor and Debug properties, to the static WriteInvoice. When BreakOnErrors is false, Write
 * reports failures through Debug instead of throwing. The static WriteInvoice validates creditor,
 * debtor and voucher fields, then collects header, party, payment, tax and total elements in a
 * list in document order. It totals lines grouped by rounded VAT rate through CalculateTotals and
 * appends the invoice lines through GenerateInvoiceLines before wrapping everything in the Invoice
 * root. For credit notes, monetary amounts are multiplied by amountFactor, which is -1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [DisplayName("SveFaktura v1.0")]
    [FileFormatType(FileFormatType.Xml)]
    public class SvefakturaV1FileWriter : IVoucherFileWriter, ISingleInvoiceFileWriter
    {
        /// <summary>
        /// Creditor company details
        /// </summary>
        public ICreditor Creditor { get; set; }

        /// <summary>
        /// Set to true in order to throw exceptions when errors occur, otherwise errors are logged and ignored
        /// </summary>
        public bool BreakOnErrors { get; set; }

        /// <summary>
        /// Log function
        /// </summary>
        public Action<string> Debug { get; set; }

        /// <summary>
        /// The count check sits outside the try block, so zero or several vouchers always throw,
        /// even when BreakOnErrors is false. Errors raised while building the invoice are rethrown
        /// only when BreakOnErrors is set. Otherwise their message goes to Debug, if it is set, and
        /// the method returns normally.
        /// </summary>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var voucherList = vouchers.ToCollection();

            if (voucherList.Count != 1)
                throw new Exception("Only one voucher at a time is supported");

            try
            {
                WriteInvoice(stream, voucherList.Single(), Creditor, Debug);
            }
            catch (Exception ex)
            {
                if (BreakOnErrors)
                    throw;
                Debug?.Invoke(ex.Message);
            }
        }

        public void WriteInvoice(Stream stream, IVoucher v)
        {
            WriteInvoice(stream, v, Creditor, Debug);
        }

        /// <summary>
        /// Every check in this method throws a plain Exception, and each one runs before xml.Save
        /// at the end. That includes the rounding check and the per-line checks in
        /// GenerateInvoiceLines. A failed call therefore writes nothing to the stream.
        /// </summary>
        public static void WriteInvoice(Stream stream, IVoucher v, ICreditor c, Action<string> debug)
        {
            if (c == null)
                throw new Exception("Creditor must be set before writing invoices");

            if (c.Address == null)
                throw new Exception("Creditor's Address must be specified");

            if (string.IsNullOrEmpty(c.OrganisationNumber))
                throw new Exception("Creditor's Organization Number must be specified");

            // The code is upper-cased before the empty check, so "se" becomes "SE".
            var creditorCountryCode = (c.Address.CountryCode ?? "").ToUpper();

            if (string.IsNullOrEmpty(creditorCountryCode))
                creditorCountryCode = "SE"; // default to Swedish

            var d = v.Debtor;

            if (d == null)
                throw new Exception("Debtor is not specified");

            if (d.Address == null)
                throw new Exception("Debtor's Address is not specified");

            if (string.IsNullOrEmpty(d.OrganisationNumber))
                throw new Exception("Debtor's Organization Number must be specified");

            // Dashes are stripped, so "123456-7890" becomes "1234567890". This form is used for
            // both debtor tax scheme IDs.
            var debtorOrgNr = d.OrganisationNumber.Replace("-", "");

            var debtorCountryCode = (d.Address.CountryCode ?? "").ToUpper();

            // When the address has no code, it is looked up from the country name, with "NO" as
            // the default passed to GetValueOrDefault.
            if (string.IsNullOrEmpty(debtorCountryCode))
                debtorCountryCode = CountryCodes.GetCountryCode(d.Address.Country).GetValueOrDefault("NO");

            if (string.IsNullOrEmpty(d.Number))
                throw new Exception("Debtor number is not specified");

            // Only credit notes may omit DateDue. Later steps then use v.Date as DuePaymentDate
            // and choose the CreditNote payment term.
            if (!v.DateDue.HasValue && v.VoucherType != VoucherType.CreditNote)
                throw new Exception("DateDue was not specified");

            if (v.Lines == null)
                throw new Exception("Lines must be specified");

            var lines = v.Lines.ToReadOnlyCollection();

            var isCreditNote = v.VoucherType == VoucherType.CreditNote;
            // The sign factor applies to written amounts only. The rounding check below compares
            // unsigned values.
            var amountFactor = isCreditNote ? -1 : 1;

            string creditorAccount;
            string creditorIban;

            // A non-empty AccountNumber takes precedence over Iban. In that case the institution
            // ID is the fixed string instead of the creditor's Bic. With neither value set, the
            // write fails.
            if (!string.IsNullOrEmpty(c.BankAccount?.AccountNumber))
            {
                creditorAccount = c.BankAccount?.AccountNumber;
                creditorIban = "BGABSESS";
            }
            else if (!string.IsNullOrEmpty(c.BankAccount?.Iban))
            {
                creditorAccount = c.BankAccount?.Iban;
                creditorIban = c.BankAccount?.Bic;
            }
            else
            {
                throw new Exception("Bank account IBAN or (Bankgiro) number must be specified");
            }

            var creditorAddress = c.Address.Address1.Append(c.Address.Address2);

            if (c.Address.ZipCode.IsNullOrEmpty())
                throw new Exception("Creditor address zip code must be specified");

            // The zip code is checked first because Replace would fail on null. Spaces are
            // removed, so "123 45" becomes "12345".
            var creditorZipCode = c.Address.ZipCode.Replace(" ", "");

            var debtorAddress = d.Address.Address1.Append(d.Address.Address2);

            if (d.Address.ZipCode.IsNullOrEmpty())
                throw new Exception("Debtor address zip code must be specified");

            var debtorZipCode = d.Address.ZipCode.Replace(" ", "");

            // When the debtor has a GLN property, it replaces the debtor number as the buyer party
            // ID and carries an agency attribute.
            var debtorGln = d.Properties.TryGet("Debtor.GLN");

            var elements = new List<XElement>();

            // The order of additions to this list is the element order in the output.
            elements.Add(ns + "ID", v.NumberFormatted);
            elements.Add(cbc + "IssueDate", DateString(v.Date));
            elements.Add(ns + "InvoiceTypeCode", isCreditNote ? 381 : 380);

            elements.Add(ns + "InvoiceCurrencyCode", v.Currency.GetValueOrDefault("SEK"));
            // This counts every voucher line, including any that GenerateInvoiceLines later skips,
            // so it can exceed the number of InvoiceLine elements.
            elements.Add(ns + "LineItemCountNumeric", lines.Count);

            // LINQ to XML ignores null content, so the StreetName element and the second
            // PartyTaxScheme element are omitted when their conditions fail. The VAT scheme entry
            // is written only for a positive VatAmount. Its ID is d.Address.CountryCode, as given,
            // followed by the dash-free organisation number.
            elements.Add(
                cac + "BuyerParty",
                new object[]
                {
                    new XElement(
                        cac + "Party",
                        new XElement(
                            cac + "PartyIdentification",
                            debtorGln != null
                                ? new XElement(
                                    cac + "ID",
                                    debtorGln,
                                    new XAttribute("identificationSchemeagencyId", "9"))
                                : new XElement(cac + "ID", d.Number)),
                        new XElement(cac + "PartyName", new XElement(cbc + "Name", d.Name)),
                        new XElement(
                            cac + "Address",
                            debtorAddress.IsNullOrEmpty() ? null : new XElement(cbc + "StreetName", debtorAddress),
                            new XElement(cbc + "CityName", d.Address.City),
                            new XElement(cbc + "PostalZone", debtorZipCode),
                            new XElement(cac + "Country", new XElement(cac + "IdentificationCode", debtorCountryCode))),
                        new XElement(
                            cac + "PartyTaxScheme",
                            new[]
                            {
                                new XElement(cac + "CompanyID", debtorOrgNr),
                                new XElement(cac + "TaxScheme", new XElement(cac + "ID", "SWT"))
                            }),
                        v.VatAmount > decimal.Zero ? new XElement(
                            cac + "PartyTaxScheme",
                            new[]
                            {
                                new XElement(cac + "CompanyID", d.Address.CountryCode + debtorOrgNr),
                                new XElement(cac + "TaxScheme", new XElement(cac + "ID", "VAT"))
                            }) : null)
                });

            // The seller's VAT entry is written whenever VatAmount is nonzero, negative included,
            // and takes its ID from GetVatRegistrationNumber. Contact is written only when a phone
            // number exists.
            elements.Add(
                cac + "SellerParty",
                new object[]
                {
                    new XElement(
                        cac + "Party",
                        new XElement(cac + "PartyName", new XElement(cbc + "Name", c.Name)),
                        new XElement(
                            cac + "Address",
                            creditorAddress.IsNullOrEmpty() ? null : new XElement(cbc + "StreetName", creditorAddress),
                            new XElement(cbc + "CityName", c.Address.City),
                            new XElement(cbc + "PostalZone", creditorZipCode),
                            new XElement(
                                cac + "Country",
                                new XElement(cac + "IdentificationCode", creditorCountryCode))),
                        new XElement(
                            cac + "PartyTaxScheme",
                            new[]
                            {
                                new XElement(cac + "CompanyID", c.OrganisationNumber.Replace("-", "")),
                                new XElement(cac + "TaxScheme", new XElement(cac + "ID", "SWT"))
                            }),
                        v.VatAmount != decimal.Zero ? new XElement(
                            cac + "PartyTaxScheme",
                            new[]
                            {
                                new XElement(
                                    cac + "CompanyID",
                                    GetVatRegistrationNumber(c).Replace("-", "")),
                                new XElement(cac + "TaxScheme", new XElement(cac + "ID", "VAT"))
                            }) : null,
                        c.Phone.IsNullOrEmpty()
                            ? null
                            : new XElement(
                                cac + "Contact",
                                new XElement(cbc + "Telephone", c.Phone)))
                });

            // The DateTime value is serialized by LINQ to XML in its own xs:dateTime form, not
            // through DateString.
            if (v.DeliveryDate.HasValue)
            {
                elements.Add(
                    cac + "Delivery",
                    new object[]
                    {
                        new XElement(cbc + "ActualDeliveryDateTime", v.DeliveryDate.Value)
                    });
            }

            // The account ID has spaces and dashes removed. PaymentInstructionID takes Kid, or
            // else the value from v.ToString through GetValueOrDefault.
            elements.Add(
                cac + "PaymentMeans",
                new XElement(cac + "PaymentMeansTypeCode", v.PaymentMethodCode.GetValueOrDefault("1")),
                new XElement(
                    cbc + "DuePaymentDate",
                    DateString(v.DateDue ?? v.Date)),
                new XElement(
                    cac + "PayeeFinancialAccount",
                    new XElement(cac + "ID", creditorAccount.Replace(" ", "").Replace("-", "")),
                    new XElement(
                        cac + "FinancialInstitutionBranch",
                        new XElement(cac + "FinancialInstitution", new XElement(cac + "ID", creditorIban))),
                    new XElement(cac + "PaymentInstructionID", v.Kid.GetValueOrDefault(v.ToString))));

            // Cash wins whenever CashInvoice is true or DateDue equals the voucher date at
            // midnight, even for credit notes. Otherwise, a credit note without DateDue gets the
            // CreditNote text. Any other voucher gets XDays with the whole-day gap, so a due date
            // 30 days after the date gives 30.
            var paymentTerms =
                v.CashInvoice == true ||
                v.DateDue == v.Date.Date
                    ? Translations.Cash
                    : v.DateDue == null &&
                      v.VoucherType == VoucherType.CreditNote
                        ? Translations.CreditNote
                        : Translations.XDays.FormatString(
                            Convert.ToInt32(((v.DateDue ?? v.Date).Date - v.Date.Date).TotalDays));

            elements.Add(cac + "PaymentTerms", new XElement(cbc + "Note", paymentTerms));

            var currency = v.Currency.GetValueOrDefault("SEK");

            // VAT totals come from each group's rate times its rounded net amount, not from the
            // VatAmount values on the lines.
            var (totals, totalNetAmount, totalVatAmount) = CalculateTotals(v.Date, creditorCountryCode, lines);

            // Each subtotal's Percent is the rounded rate times 100, or 0 when the net amount is
            // zero. TaxCode chooses between the E and S category IDs.
            elements.Add(
                new XElement(
                    cac + "TaxTotal",
                    new XElement(
                        cbc + "TotalTaxAmount",
                        new XAttribute("amountCurrencyID", currency),
                        XD(amountFactor * totalVatAmount)),
                    totals.Where(t => t.NetAmount.HasValue || t.VatAmount.HasValue).Select(t => new XElement(
                        cac + "TaxSubTotal",
                        new XElement(
                            cbc + "TaxableAmount",
                            new XAttribute("amountCurrencyID", currency),
                            XD(amountFactor * (t.NetAmount ?? 0))),
                        new XElement(
                            cbc + "TaxAmount",
                            new XAttribute("amountCurrencyID", currency),
                            XD(amountFactor * (t.VatAmount ?? 0))),
                        new XElement(
                            cac + "TaxCategory",
                            new XElement(cac + "ID", TaxCode(t, v.Date, creditorCountryCode)),
                            new XElement(
                                cbc + "Percent",
                                XD((t.NetAmount ?? 0) != 0 ? VatRateMapping.GetRoundedRate(t.NetAmount, t.VatAmount, v.Date, creditorCountryCode)*100 : 0)),
                            new XElement(cac + "TaxScheme", new XElement(cac + "ID", "VAT")))))));

            // The round-off absorbs the gap between the voucher total and the recomputed totals.
            // For example, Amount 125.00 with net 100.00 and VAT 24.99 gives 0.01. A gap larger
            // than 1 in either direction throws.
            var roundOffAmount = v.Amount - totalNetAmount - totalVatAmount;

            if (Math.Abs(roundOffAmount) > 1)
                throw new Exception($"Rounding failed ({totalVatAmount} + {totalNetAmount} + {roundOffAmount}) != {v.Amount} --> {totalVatAmount+totalNetAmount+roundOffAmount} != {v.Amount}");

            // LineExtension and TaxExclusive both carry the net total, while TaxInclusive carries
            // v.Amount. Together with RoundOffAmount, these reconcile net plus VAT to the voucher
            // amount.
            elements.Add(
                cac + "LegalTotal",
                new XElement(
                    cbc + "LineExtensionTotalAmount",
                    new XAttribute("amountCurrencyID", currency),
                    XD(amountFactor * totalNetAmount)),
                new XElement(
                    cbc + "TaxExclusiveTotalAmount",
                    new XAttribute("amountCurrencyID", currency),
                    XD(amountFactor * totalNetAmount)),
                new XElement(
                    cbc + "TaxInclusiveTotalAmount",
                    new XAttribute("amountCurrencyID", currency),
                    XD(amountFactor * v.Amount)),
                new XElement(
                    cac + "RoundOffAmount",
                    new XAttribute("amountCurrencyID", currency),
                    XD(amountFactor * roundOffAmount)));

            // These declarations bind the cac and cbc prefixes on the root. Elements in ns use the
            // default namespace.
            var cbcNs = new XAttribute(XNamespace.Xmlns.GetName("cbc"), cbc);
            var cacNs = new XAttribute(XNamespace.Xmlns.GetName("cac"), cac);

            // Invoice lines are appended after LegalTotal, so they follow all totals in the
            // output.
            GenerateInvoiceLines(elements, lines, v.Date, currency, amountFactor, creditorCountryCode);

            var invoice = new XElement(
                ns + "Invoice",
                new[] { cacNs, cbcNs },
                elements);

            // Both references are added to the root after the list contents, so they appear after
            // the last InvoiceLine.
            if (!v.DebtorReference.IsNullOrEmpty())
            {
                var requisitionistDocumentReferenceElements = new List<XElement>
                {
                    new XElement(cac + "ID", v.DebtorReference)
                };

                invoice.Add(new XElement(ns + "RequisitionistDocumentReference", requisitionistDocumentReferenceElements));
            }

            if (isCreditNote)
            {
                invoice.Add(
                    new XElement(
                        ns + "InitialInvoiceDocumentReference",
                        new XElement(cac + "ID", v.InvoiceNumber)));
            }

            // Nothing reaches the stream until this save, so a failure at any earlier step leaves
            // the stream untouched.
            var xml = new XDocument(
                new XDeclaration("1.0", "UTF-8", "no"),
                invoice);

            xml.Save(stream);
        }

        /// <summary>
        /// For an empty country code or "SE", the number is "SE" plus the organisation number plus
        /// "01". For example, "123456-7890" gives "SE123456-789001", and the caller strips the
        /// dash. Any other country code is simply prefixed.
        /// </summary>
        private static string GetVatRegistrationNumber(ICreditor c)
        {
            if (c == null)
                throw new ArgumentNullException(nameof(c));

            if (c.Address == null)
                throw new ArgumentNullException(nameof(c.Address));

            if (string.IsNullOrEmpty(c.OrganisationNumber))
                throw new Exception("OrganisationNumber was not set on creditor");

            if (c.Address.CountryCode.IsNullOrEmpty() || c.Address.CountryCode.EqualText("SE"))
            {
                return "SE" + c.OrganisationNumber + "01";
            }

            return c.Address.CountryCode + c.OrganisationNumber;
        }

        /// <summary>
        /// The root and its header elements use ns, leaf values use cbc, and nested aggregates use
        /// cac.
        /// </summary>
        private static readonly XNamespace ns = "urn:sfti:documents:BasicInvoice:1:0";
        private static readonly XNamespace cbc = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0";
        private static readonly XNamespace cac = "urn:sfti:CommonAggregateComponents:1:0";

        /// <summary>
        /// Null becomes zero. Output always has two decimals, a dot separator and no grouping, so
        /// 25m gives "25.00".
        /// </summary>
        private static string XD(decimal? val)
        {
            return (val ?? 0).ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A line is kept when its text, unit code and product number (with leading zeros trimmed)
        /// are not all blank, or when its Amount is nonzero. For example, a line with only product
        /// number "000" and zero amount is skipped. Indexes are assigned after filtering, so line
        /// IDs stay consecutive. Kept lines must have NetAmount, VatAmount and Amount, or the write
        /// fails.
        /// </summary>
        private static void GenerateInvoiceLines(
            List<XElement> elements,
            [NotNull] IReadOnlyCollection<IInvoiceLine> lines,
            DateTime date,
            string currency,
            int amountFactor,
            string creditorCountryCode)
        {
            if (elements == null)
                throw new ArgumentNullException(nameof(elements));

            if (lines == null)
                throw new ArgumentNullException(nameof(lines));

            foreach (var linei in lines
                .Where(
                    l =>
                        !l.Text.Append(l.UnitCode)
                                .Append((l.ProductNumber ?? "").TrimStart('0'))
                                .IsNullOrWhiteSpace() ||
                        (l.Amount ?? 0) != 0)
                .Select((l, i) => new { Line = l, Index = i })
            )
            {
                var l = linei.Line;
                if (!l.NetAmount.HasValue)
                    throw new Exception("NetAmount must be specified on all lines");

                if (!l.VatAmount.HasValue)
                    throw new Exception("VatAmount must be specified on all lines");

                if (!l.Amount.HasValue)
                    throw new Exception("Amount must be specified on all lines");

                // The rate here uses the voucher date for every line, while CalculateTotals uses
                // each line's own Date when it has one.
                var vatRate = l.NetAmount.Value == 0 ? 0 : VatRateMapping.GetRoundedRate(l.NetAmount, l.VatAmount, date, creditorCountryCode) * 100;

                elements.Add(
                    cac + "InvoiceLine",
                    new XElement(cac + "ID", linei.Index + 1), // 1-based line numbers
                    new XElement(
                        cbc + "InvoicedQuantity",
                        XD(l.Quantity ?? 1),
                        l.UnitCode != null
                            ? new[] { new XAttribute("quantityUnitCode", l.UnitCode) }
                            : null),
                    new XElement(
                        cbc + "LineExtensionAmount",
                        XD(amountFactor * (l.NetAmount ?? 0)),
                        new XAttribute("amountCurrencyID", currency)),
                    new XElement(
                        cac + "Item",
                        new XElement(cbc + "Description", l.Text),
                        new XElement(
                            cac + "SellersItemIdentification",
                            new XElement(
                                cac + "ID",
                                l.ProductNumber)),
                        new XElement(
                            cac + "TaxCategory",
                            new XElement(cac + "ID", vatRate <= 0 ? "E" : "S"),
                            new XElement(cbc + "Percent", XD(vatRate)),
                            new XElement(cac + "TaxScheme", new XElement(cac + "ID", "VAT"))),
                        new XElement(
                            cac + "BasePrice",
                            new XElement(
                                cbc + "PriceAmount",
                                new XAttribute("amountCurrencyID", currency),
                                XD(amountFactor * l.GetNetUnitPrice())))));
            }
        }

        /// <summary>
        /// Lines are grouped by their rounded VAT rate, using each line's Date or else the voucher
        /// date. The net for a group is the sum of the lines' nets, each rounded to two decimals,
        /// and then rounded again. VAT is the rate times that net, rounded. For example, at rate
        /// 0.25, nets 10.004 and 20.006 become 10.00 + 20.01 = 30.01, which gives VAT 7.5025,
        /// rounded to 7.50. Missing nets count as zero here, and every line is included without
        /// filtering.
        /// </summary>
        private static (IReadOnlyCollection<ITotalLine>, decimal, decimal) CalculateTotals(
            DateTime voucherDate,
            string creditorCountryCode,
            IReadOnlyCollection<IInvoiceLine> lines)
        {
            decimal totalNetAmount = 0;
            decimal totalTaxAmount = 0;

            var totals = new Collection<ITotalLine>();

            var groups = lines.GroupBy(
                l => VatRateMapping.GetRoundedRate(l.NetAmount, l.VatAmount, l.Date ?? voucherDate, creditorCountryCode));

            foreach (var grp in groups)
            {
                var vatRate = grp.Key;
                var netAmount = RoundTwo(grp.Sum(l => RoundTwo(l.NetAmount ?? 0)));
                var taxAmount = RoundTwo(vatRate * netAmount);

                totalTaxAmount += taxAmount;
                totalNetAmount += netAmount;

                totals.Add(
                    new TotalLine
                    {
                        NetAmount = netAmount,
                        VatAmount = taxAmount
                    });
            }

            return (totals, totalNetAmount, totalTaxAmount);
        }

        /// <summary>
        /// Midpoints round away from zero, so 2.345 becomes 2.35 rather than the banker's 2.34.
        /// </summary>
        private static decimal RoundTwo(decimal amount)
        {
            return Math.Round(amount, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Null throws. Other values keep only the date part, as year-month-day.
        /// </summary>
        public static string DateString(DateTime? value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            return $"{value:yyyy-MM-dd}";
        }

        /// <summary>
        /// The category comes from GetVatRate on the group totals: E only for VatRate.Free and S
        /// otherwise. Invoice lines use a rate of zero or below instead.
        /// </summary>
        private static string TaxCode(ITotalLine total, DateTime voucherDate, string countryCode)
        {
            var vatRate = VatRateMapping.GetVatRate(total.NetAmount ?? 0, total.VatAmount ?? 0, voucherDate, countryCode);
            return vatRate == VatRate.Free ? "E" : "S";
        }
    }
}
