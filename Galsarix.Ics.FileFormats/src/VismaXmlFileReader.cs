/*
 * Turns one XML invoice stream into one voucher. It deserializes the stream into the Invoice
 * object graph, then maps the invoice, its invoicee, its attachments and its detail lines onto a
 * Voucher with Debtor, Attachment and InvoiceLine objects. Deserialization, base64 decoding and
 * every line check all run inside Read, so any failure surfaces from Read itself and no partial
 * voucher is returned. Values that have no Voucher field go into the Properties dictionary under
 * "VismaXml." keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Xml)]
    public class VismaXmlFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // The serializer is built per call; the root element must be "Invoice" in the
            // Invoice60 namespace.
            var xmlSerializer = new XmlSerializer(typeof(VismaXmlDocument.Invoice));

            // Malformed XML makes Deserialize throw. The "as" cast plus the throw covers a null
            // result, such as a root element marked nil.
            var xmlInvoice = xmlSerializer.Deserialize(stream) as VismaXmlDocument.Invoice ?? throw new Exception("Xml deserialization failed");

            // Invoicee is required because the debtor is built from it. A missing Invoicee element
            // aborts the read here, before any attachment is decoded.
            var invoicee = xmlInvoice.Invoicee ?? throw new Exception("Invoicee was null");

            // FirstOrDefault() gives null when no attachment has Type "Invoice"; when
            // InvoiceDocuments is absent the result is null and PrintedInvoice stays null.
            var printedInvoice = xmlInvoice.InvoiceDocuments?.Attachments
                .Where(at => at.Attachment.Type == "Invoice")
                .Select(at => new Attachment(System.Convert.FromBase64String(at.Attachment.Data), at.Attachment.FileName, at.Attachment.MimeCode))
                .FirstOrDefault();

            // Takes every attachment whose Type is not "Invoice", so the printed invoice is not
            // duplicated in this list. ToArray decodes all of them now, and invalid base64 in any
            // Data element throws FormatException from Read.
            var attachments = xmlInvoice.InvoiceDocuments?.Attachments
                .Where(at => at.Attachment.Type != "Invoice")
                .Select(at => new Attachment(System.Convert.FromBase64String(at.Attachment.Data), at.Attachment.FileName, at.Attachment.MimeCode))
                .ToArray();

            // The list only ever receives the one voucher added below, so callers get a
            // single-element sequence for each stream.
            var vouchers = new List<IVoucher>();

            vouchers.Add(
                new Voucher
                {
                    Number = xmlInvoice.InvoiceNumber,
                    SourceEntryId = xmlInvoice.UniqueID,
                    CreditInvoiceNumber = xmlInvoice.ContraEntryNo,
                    Date = xmlInvoice.InvoiceDate,
                    DateDue = xmlInvoice.PaymentDate,
                    Debtor = new Debtor
                    {
                        Number = invoicee.ID,
                        Name = invoicee.Name,
                        Address = new Address
                        {
                            Name = invoicee.Name,
                            Address1 = invoicee.Address1,
                            ZipCode = invoicee.PostCode,
                            City = invoicee.PostOffice,
                            CountryCode = invoicee.CountryCode,
                            Country = invoicee.Country
                        },
                        OrganisationNumber = invoicee.CompanyNo,
                        Email = invoicee.EmailAddress,
                        Phone = invoicee.Phone
                    },
                    Department = xmlInvoice.Department?.Text,
                    DepartmentCode = xmlInvoice.Department?.Id,
                    Kid = xmlInvoice.CID,
                    PrintedInvoice = printedInvoice,
                    Lines = xmlInvoice.OrderInfo.DetailLines.DetailLine.Select(dl =>
                    {
                        // Both sides are lifted decimal? values. When Item is null they are both
                        // null and compare equal, so no exception is thrown. Ordered 5 with
                        // delivered 4 throws and aborts the whole invoice, because ToArray runs
                        // the selector during Read.
                        if (dl.Item?.UnitQtyDelivered != dl.Item?.UnitQtyOrdered)
                        {
                            throw new Exception("Quantity delivered is different from quantity ordered. Needs to be checked!");
                        }
                        // Every line takes the order date, not a per-line date. Quantity comes
                        // from UnitQtyOrdered, which the check above has just made equal to the
                        // delivered quantity.
                        return new InvoiceLine
                        {
                            Date = xmlInvoice.OrderInfo.OrderDate,
                            ProductNumber = dl.Item?.SuppliersArticleNo,
                            Text = (dl.Item?.SuppliersDescription).GetValueOrDefault(dl.Text),
                            DepartmentCode = dl.Item?.Department?.Id,
                            Department = dl.Item?.Department?.Text,
                            NetUnitPrice = dl.Item?.UnitNetPrice ?? 0,
                            NetAmount = dl.Item?.NetAmount ?? 0,
                            VatAmount = dl.Item?.VAT?.VATAmount ?? 0,
                            Quantity = dl.Item?.UnitQtyOrdered ?? 0,
                            InvoiceLineType = InvoiceLineType.Line,
                            Project = dl.Item?.Employee
                        };
                    }).ToArray(),
                    Amount = xmlInvoice.TotalAmountInclVAT,
                    VatAmount = xmlInvoice.VAT?.VATAmount ?? 0,
                    NetAmount = xmlInvoice.TotalAmountExclVAT,
                    Currency = xmlInvoice.Currency.CurrencyCode,
                    VoucherType = xmlInvoice.CreditNote ? VoucherType.CreditInvoice : VoucherType.Invoice,
                    Rounding = xmlInvoice.RoundingAmount,
                    InvoiceNumber = xmlInvoice.InvoiceNumber.ToString(),
                    Attachments = attachments,
                    OrderNumber = xmlInvoice.OrderInfo.SuppliersOrderNo.ToString(),
                    PaymentMethodCode = xmlInvoice.PaymentTerms,
                    Properties =
                        new Dictionary<string, string>
                        {
                            {"VismaXml.VAT.Percentage", xmlInvoice.VAT?.VATPercentage.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                            {"VismaXml.VAT.Code", xmlInvoice.VAT?.Code},
                            {"VismaXml.CustomerNoFactor", invoicee.CustomerNoFactor}
                        }
                }
            );

            // The VAT percentage property uses the invariant culture, so 25 is written as "25"
            // with a "." decimal separator regardless of machine culture. When VAT is absent, both
            // VAT entries hold null values.
            return vouchers;
        }
    }
}
