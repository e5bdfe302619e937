/*
 * Turns an XML invoice export into vouchers: the root is either one invoice itself (it has a Huvud
 * child) or a list of Faktura children, and each is mapped by ToVoucher. ToVoucher reads the
 * header info, the buyer and the footer totals, then picks invoice or credit from FakturaTyp. It
 * derives one sign factor and passes it to ToInvoiceLines, so head totals and line amounts carry
 * the same sign. The delivery address and the embedded PDF are built only when their elements
 * exist. A missing Huvud, FakturaFot or Kopare, an unknown invoice type or a failing line raises
 * an exception whose message names the cause.
 */
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Marked with the XML file format type; the class holds no instance state, so one instance can
    /// read any number of streams.
    /// </summary>
    [FileFormatType(FileFormatType.Xml)]
    public class HandverksdataXmlFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Fakturadatum and Forfallodatum are both parsed exactly against this pattern: a two-digit
        /// day, a two-digit month and a four-digit year, separated by dots.
        /// </summary>
        private const string DateFormat = "dd.MM.yyyy";

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // XmlReader.Create with default settings leaves the caller's stream open when the
            // reader is disposed, so the caller keeps ownership of it.
            using var reader = XmlReader.Create(stream);

            // The whole tree is loaded into memory here, which lets the lazy Select below keep
            // working after the reader is disposed.
            var document = XElement.Load(reader);

            // A Huvud child on the root means the root itself is a single invoice; otherwise each
            // Faktura child is read as its own invoice.
            if (document.Element("Huvud") != null)
            {
                return new[] { ToVoucher(document) };
            }

            // The sequence is lazy: ToVoucher runs, and its exceptions surface, only when the
            // caller enumerates the result, and again on each enumeration. A root with neither
            // Huvud nor Faktura children yields an empty sequence.
            return document.Elements("Faktura").Select(ToVoucher);
        }

        private static IVoucher ToVoucher(XContainer invoiceXml)
        {
            var header = invoiceXml.Element("Huvud");

            if (header == null)
            {
                throw new Exception("Failed to find 'Huvud' element");
            }

            var voucherInfoElement = header.Element("Fakturainfo");
            var totalsElement = invoiceXml.Element("FakturaFot") ?? throw new Exception("Failed to find 'FakturaFot' element");

            var invoiceDate = voucherInfoElement.GetElementValue("Fakturadatum").ParseDateExact(DateFormat);
            // Series and number are joined, and then spaces and hyphens are removed, so series "A"
            // with number "12-34" gives "A1234".
            string invoiceNumber = (voucherInfoElement.GetElementValue("Fakturaserie") + voucherInfoElement.GetElementValue("Fakturanummer"))
                .Replace(" ", "").Replace("-", "");

            var kidStyle = voucherInfoElement.GetElementValue("BrukarKID");
            var reference = voucherInfoElement.GetElementValue("Kidrefnummer");
            var voucherTypeName = voucherInfoElement.GetElementValue("FakturaTyp");

            var amount = totalsElement.GetElementValue("Fakturasumma").ToDecimal(CultureInfo.InvariantCulture, "Reading amount from Fakturasumma field");

            // Only "0" and "1" are accepted; any other FakturaTyp value falls to the default case
            // and throws.
            var voucherType = voucherTypeName switch
            {
                "0" => VoucherType.Invoice,
                "1" => VoucherType.CreditInvoice,
                _ => throw new Exception("Unknown invoice type (fakturatyp) " + voucherTypeName)
            };

            // A credit stored with a positive total is flipped to negative. A credit that is
            // already negative keeps factor 1, so it is not flipped back. The factor depends only
            // on the sign of Fakturasumma and is applied to VAT, rounding and every line as well.
            int amountFactor = voucherType == VoucherType.CreditInvoice && amount > 0 ? -1 : 1;

            var currency = voucherInfoElement.GetElementValue("Valuta");

            var paymentDueDate = voucherInfoElement.GetElementValue("Forfallodatum").ParseDateExact(DateFormat);

            var vat = decimal.Parse(totalsElement.GetElementValue("Moms"), CultureInfo.InvariantCulture);

            var rounding = decimal.Parse(totalsElement.GetElementValue("Oren"), CultureInfo.InvariantCulture);

            // Net is derived from the footer values: Fakturasumma 125, Moms 24.90 and Oren 0.10
            // give 100.00. For a positive credit all four values then get the factor -1.
            var netAmount = amount - vat - rounding;

            var comment = voucherInfoElement.GetElementValue("Marke");

            if (voucherInfoElement == null)
            {
                throw new Exception("Failed to find 'Fakturainfo' element");
            }

            var debtorInfo = header.Element("Kopare");
            if (debtorInfo == null)
            {
                throw new Exception("Failed to find 'Kopare' element");
            }

            var customerNumber = debtorInfo.GetElementValue("Kundnummer");

            var name = debtorInfo.GetElementValue("Kundnamn").RemoveControlCharacters();
            string zipCode = debtorInfo.GetElementValue("Postnr").RemoveControlCharacters();
            string city = debtorInfo.GetElementValue("Postadr").RemoveControlCharacters();
            string cellPhone = debtorInfo.GetElementValue("Kundmobil").RemoveControlCharacters();

            var debtor = new Debtor
            {
                Number = customerNumber,
                Name = name,
                Address = new Address
                {
                    Address1 = debtorInfo.GetElementValue("Adress").RemoveControlCharacters(),
                    Address2 = debtorInfo.GetElementValue("Adress2").RemoveControlCharacters(),
                    ZipCode = zipCode,
                    City = city
                },
                Email = debtorInfo.GetElementValue("Kundmail").RemoveControlCharacters(),
                OrganisationNumber = debtorInfo.GetElementValue("Kundorgnr").RemoveControlCharacters().GetValueOrDefault(debtorInfo.GetElementValue("Organisationsnummer")),
                CellPhone = cellPhone,
                Phone = debtorInfo.GetElementValue("Kundtelefon").RemoveControlCharacters().IfNotNullOrDefault(cellPhone)
            };

            // When the first address line is empty, the second is copied into it, so Address1 is
            // filled whenever either line is.
            if (string.IsNullOrEmpty(debtor.Address.Address1))
            {
                debtor.Address.Address1 = debtor.Address.Address2;
            }

            var deliveryAddelement = debtorInfo.Element("LeveransAdress");
            // Lines get the same sign factor as the head, so line amounts carry the same sign as
            // the voucher totals.
            var voucherLines = ToInvoiceLines(invoiceXml, amountFactor);

            Address deliveryAddress = null;

            // The delivery address stays null unless the buyer has a LeveransAdress element. Its
            // fields are taken as they are, without removing control characters.
            if (deliveryAddelement != null)
            {
                var devCompany = deliveryAddelement.GetElementValue("LevForetag");
                var devAddress = deliveryAddelement.GetElementValue("LevAdress");
                var devCity = deliveryAddelement.GetElementValue("LevPostadress");
                var devZipCode = deliveryAddelement.GetElementValue("LevPostnr");

                deliveryAddress = new Address
                {
                    Name = devCompany,
                    Address1 = devAddress,
                    ZipCode = devZipCode,
                    City = devCity
                };
            }

            var invoicePdf = invoiceXml.Element("Dokument")?.Element("FakturaPDF");

            var voucher = new Voucher
            {
                NumberFormatted = invoiceNumber,
                Date = invoiceDate,
                DateDue = paymentDueDate,
                VoucherType = voucherType,
                Text = comment,
                Debtor = debtor,
                DeliveryAddress = deliveryAddress,
                Amount = amountFactor * amount,
                NetAmount = amountFactor * netAmount,
                VatAmount = amountFactor * vat,
                Rounding = amountFactor * rounding,
                Lines = voucherLines.ToArray()
            };

            // KID is set only when BrukarKID is exactly "KIDNR" or "KID"; otherwise the
            // Kidrefnummer value is dropped.
            voucher.Kid = kidStyle == "KIDNR" || kidStyle == "KID" ? reference : null;
            voucher.Currency = currency;
            voucher.DebtorReference = debtorInfo.GetElementValue("ErReferens").RemoveControlCharacters();
            voucher.ProjectCode = voucherInfoElement.GetElementValue("Projekt");
            voucher.ProjectName = voucherInfoElement.GetElementValue("Projectnamn");

            // The attachment is built only when Dokument/FakturaPDF exists.
            // Convert.FromBase64String throws on malformed Base64, which aborts the whole voucher.
            // The content type is picked from the file name in Namn.
            voucher.PrintedInvoice = invoicePdf == null ? null : new Attachment
            {
                File = Convert.FromBase64String(invoicePdf.GetElementValue("Base64")),
                Name = invoicePdf.GetElementValue("Namn"),
                ContentType = MimeContentType.GetContentType(invoicePdf.GetElementValue("Namn"))
            };

            return voucher;
        }

        /// <summary>
        /// Reads every FakturaRader element at any depth below the invoice, numbered from 1 in
        /// document order. It applies the voucher's sign factor to quantity and amounts, but not to
        /// unit price or discount.
        /// </summary>
        private static List<InvoiceLine> ToInvoiceLines(XContainer invoiceXml, int amountFactor)
        {
            var invoiceLines = new List<InvoiceLine>();

            foreach (var field in invoiceXml.Descendants("FakturaRader").Select((l, i) => new { Number = i + 1, Line = l }))
            {
                try
                {
                    var invoiceLine = field.Line;
                    var productId = invoiceLine.GetElementValue("SaljareArtikelnr");
                    var description = invoiceLine.GetElementValue("SaljareArtikelText");

                    // When ToDecimalNullable yields no value, quantity and price fall back to 0
                    // instead of failing; the remaining numeric fields go through ToDecimal.
                    var quantity = invoiceLine.GetElementValue("Antal").ToDecimalNullable(CultureInfo.InvariantCulture) ?? 0;
                    var unitPrice = invoiceLine.GetElementValue("Pris").ToDecimalNullable(CultureInfo.InvariantCulture) ?? 0;
                    var discountPercent = invoiceLine.GetElementValue("Rabatt").ToDecimal(CultureInfo.InvariantCulture);
                    var accountNumber = invoiceLine.GetElementValue("Konto");
                    var netAmount = invoiceLine.GetElementValue("Radsumma").ToDecimal(CultureInfo.InvariantCulture, "Radsumma");
                    var vatAmount = invoiceLine.GetElementValue("Momsbelopp").ToDecimal(CultureInfo.InvariantCulture, "Momsbelopp");

                    var resultField = new InvoiceLine()
                    {
                        Amount = amountFactor * (netAmount + vatAmount),
                        Text = description,
                        Quantity = amountFactor * quantity,
                        NetUnitPrice = unitPrice,
                        ProductNumber = productId,
                        SalesAccount = accountNumber,
                        DiscountPercentage = discountPercent,

                        NetAmount = amountFactor * netAmount,
                        VatAmount = amountFactor * vatAmount
                    };

                    //Handverksdata sometimes set DiscountPercentage even if it missing.
                    if (resultField.NetAmount - resultField.GetNetDiscountAmount(round: true) != resultField.Quantity * resultField.NetUnitPrice)
                    {
                        // The stated percentage is discarded when the net amount minus the
                        // discount does not equal quantity times unit price. It is cleared first
                        // and then replaced by the value GetDiscountPercentage derives from the
                        // line.
                        resultField.DiscountPercentage = null;
                        resultField.DiscountPercentage = resultField.GetDiscountPercentage();
                    }

                    invoiceLines.Add(resultField);
                }
                catch (Exception e)
                {
                    // A failure anywhere in a line is rewrapped with that line's 1-based position,
                    // and the original exception is kept as the inner exception.
                    throw new Exception("Failed to read invoice line number " + field.Number, e);
                }
            }
            return invoiceLines;
        }
    }
}
