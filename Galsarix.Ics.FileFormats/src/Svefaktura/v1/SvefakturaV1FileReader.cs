/*
 * Turns one Svefaktura v1 XML invoice from a stream into at most one voucher, yielded lazily. The
 * invoice type code picks the voucher type and a sign factor, and that factor makes every credit
 * memo total, line amount and quantity negative. The due date comes from the first payment means
 * that has one, or else from a day count in the payment terms note. Buyer party data fills the
 * debtor, and each line's VAT is computed from its net amount and percent.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1;

[FileFormatType(FileFormatType.Xml)]
public class SvefakturaV1FileReader : IInvoiceFileReader
{
    /// <summary>
    /// As an iterator, this method does not touch the stream until the caller enumerates the
    /// result, so the stream must stay open until then.
    /// </summary>
    public IEnumerable<IVoucher> Read(Stream stream)
    {
        var xmlReaderSettings = new XmlReaderSettings();

        // No schema validation is done, so missing elements show up later as nulls in the mapping
        // below.
        xmlReaderSettings.ValidationType = ValidationType.None;
        using var xmlReader = XmlReader.Create(stream, xmlReaderSettings);

        if (new XmlSerializer(typeof(SvefakturaV1Invoice)).Deserialize(xmlReader) is not SvefakturaV1Invoice invoice)
        {
            throw new Exception($"Could not read file with contents: {xmlReader}");
        }

        VoucherType type;
        int amountFactor; // Factor to apply to amounts, so as to get negative amounts for credit invoices

        if (invoice.InvoiceTypeCode == "380")
        {
            type = VoucherType.DebtPayment;
            amountFactor = 1;
        }
        else if (invoice.InvoiceTypeCode == "381")
        {
            type = VoucherType.IncomingCreditMemo;
            amountFactor = -1;
        }
        else if (invoice.InvoiceTypeCode == "71")
        {
            // Code "71" ends the enumeration empty instead of throwing, so the caller gets no
            // voucher for it.
            yield break;
        }
        else
        {
            throw new NotSupportedException("Unsupported invoice type code: " + invoice.InvoiceTypeCode);
        }

        var invoiceDate = invoice.IssueDate.ParseDateExact("yyyy-MM-dd");
        // If no payment means has a due date, pm is null and invoiceDateDue stays null, which lets
        // the payment terms fallback below run.
        var pm = invoice.PaymentMeans.FirstOrDefault(m => m.DuePaymentDate.IsNotNullOrEmpty());
        DateTime? invoiceDateDue = pm?.DuePaymentDate.ParseDate(CultureInfo.InvariantCulture);

        if (invoiceDateDue == null && invoice.PaymentTerms?.Note != null)
        {
            // A note such as "30 days" gives the issue date plus 30 days; if the first word is not
            // a whole number, the due date stays null.
            if (invoice.PaymentTerms.Note.EndsWith("dage") ||
                invoice.PaymentTerms.Note.EndsWith("dager") ||
                invoice.PaymentTerms.Note.EndsWith("days"))
            {
                var dayCountText = invoice.PaymentTerms.Note.Split(" ").First().IfNumber();
                var dayCount = dayCountText.ToInt32Nullable();

                if (dayCount.HasValue)
                {
                    invoiceDateDue = invoiceDate.AddDays(dayCount.Value);
                }
            }
        }

        var d = new Voucher
        {
            NumberFormatted = invoice.ID,
            VoucherType = type,
            Date = invoiceDate,
            DateDue = invoiceDateDue,
            Currency = invoice.InvoiceCurrencyCode,
            PaymentMethod = invoice.PaymentTerms?.Note,
            Kid = invoice.PaymentMeans.Select(pm => pm.PayeeFinancialAccount?.PaymentInstructionID).WhereNotNullOrWhiteSpace().FirstOrDefault()
        };

        // The customer number prefers the identification with scheme "CustNo" and falls back to
        // the endpoint ID. OrderByDescending on the boolean puts a VAT tax scheme first, and
        // otherwise takes the first entry.
        d.Debtor = new Debtor
        {
            Number = invoice.BuyerParty?.Party?.PartyIdentification.FirstOrDefault(i => i.ID.IdentificationSchemeID == "CustNo")?.ID.Text ?? invoice.BuyerParty?.Party?.EndpointID?.Text,
            Name = invoice.BuyerParty?.Party?.PartyName?.Name,
            Address = new Address
            {
                Address1 = invoice.BuyerParty?.Party?.Address?.StreetName,
                ZipCode = invoice.BuyerParty?.Party?.Address?.PostalZone,
                City = invoice.BuyerParty?.Party?.Address?.CityName,
                CountryCode = invoice.BuyerParty?.Party?.Address?.Country?.IdentificationCode
            },
            OrganisationNumber = invoice.BuyerParty?.Party?.PartyTaxScheme?.OrderByDescending(t => t.TaxScheme?.ID == "VAT").FirstOrDefault()?.CompanyID?.Text,
            Email = invoice.BuyerParty?.Party?.Contact?.ElectronicMail,
            Phone = invoice.BuyerParty?.Party?.Contact?.Telephone
        };

        // Restore negative sign if neccessary
        d.Amount = invoice.LegalTotal.TaxInclusiveTotalAmount.Text.ToDecimal(CultureInfo.InvariantCulture) * amountFactor;
        // Optional totals that are absent stay null rather than becoming zero, because the
        // null-conditional makes the product nullable.
        d.NetAmount = invoice.LegalTotal.TaxExclusiveTotalAmount?.Text.ToDecimal(CultureInfo.InvariantCulture) * amountFactor;
        d.VatAmount = invoice.TaxTotal.TotalTaxAmount?.Text.ToDecimal(CultureInfo.InvariantCulture) * amountFactor;
        d.Rounding = invoice.LegalTotal.RoundOffAmount?.Text.ToDecimal(CultureInfo.InvariantCulture) * amountFactor;

        d.DebtorReference = invoice.RequisitionistDocumentReference?.ID?.Text;

        // With no invoice lines in the file, Lines stays null instead of holding an empty array.
        d.Lines = invoice.InvoiceLines?.Select(l =>
        {
            const int numberOfDecimals = 2;

            var netAmount = l.LineExtensionAmount?.Text.ToDecimal(CultureInfo.InvariantCulture) * amountFactor;
            var vatRate = l.Item?.TaxCategory?.Percent.ToDecimalNullable(CultureInfo.InvariantCulture) ?? 0;
            // Dividing by 100 turns the percent into a fraction: a net of 200 at 25 gives VAT 200
            // * 25 / 100 = 50 and an amount of 250. No rounding takes place, a missing percent
            // counts as 0, and a null net makes both VAT and amount null.
            var vatAmountFactor = (decimal)Math.Pow(10, numberOfDecimals);
            var vatAmount = (netAmount * vatRate) / vatAmountFactor;

            var il = new InvoiceLine
            {
                Quantity = l.InvoicedQuantity?.Text?.ToDecimal(CultureInfo.InvariantCulture) * amountFactor,
                UnitCode = l.InvoicedQuantity?.QuantityUnitCode,

                Text = l.Item?.Name?.Text.Append(l.Item?.Description),
                NetAmount = netAmount,
                VatAmount = vatAmount,
                Amount = netAmount + vatAmount,

                NetUnitPrice = l.Item?.BasePrice?.PriceAmount?.Text.ToDecimalNullable(CultureInfo.InvariantCulture)
            };

            return il;
        }).ToArray();

        d.AddToPropertiesIfNotNullOrEmpty("OurReference", invoice.SellerParty?.Party?.Contact?.Name);

        // A stream with a supported type code always produces exactly one voucher.
        yield return d;
    }
}
