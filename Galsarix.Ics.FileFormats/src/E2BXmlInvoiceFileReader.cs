/*
 * Reads one E2B-style XML invoice document from a stream into a single Voucher, walking the loaded
 * element tree with LINQ to XML. Header, buyer, payment and summary elements are located first and
 * then mapped field by field. The invoice type code picks the voucher type and also sets the sign
 * that GetDecimal and GetDecimalNullable apply to every amount. When GetPrintedInvoices is set and
 * the stream is a FileStream, a named attachment file in the XML file's directory is read into
 * PrintedInvoice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.FileFormats.Xml;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Xml)]
    public class E2BXmlInvoiceFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Every element lookup is qualified with this namespace, so elements written without it
        /// are not found.
        /// </summary>
        private static readonly XNamespace Ns = "http://www.e2b.no/XMLSchema";

        /// <summary>
        /// When true, Read also tries to load the printed invoice attachment, which only has an
        /// effect for FileStream input.
        /// </summary>
        public bool GetPrintedInvoices { get; set; }

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            using (var xmlReader = XmlReader.Create(stream))
            {
                var document = XElement.Load(xmlReader);
                // The null-conditional chain yields null instead of throwing when any of these
                // header elements is absent.
                var processInstruction = document.Element(Ns + "InterchangeHeader")?.Element(Ns + "ProcessInstructions")?.Element(Ns + "Instruction");

                // Descendants searches the whole subtree, and Single throws unless exactly one
                // match exists, so a document with zero or two Invoice elements fails here.
                var invoice = document.Descendants(Ns + "Invoice").Single();
                var invoiceHeader = invoice.Descendants(Ns + "InvoiceHeader").Single();
                var invoiceSummary = invoice.Descendants(Ns + "InvoiceSummary").Single().Descendants(Ns + "InvoiceTotals").Single();

                var buyer = invoiceHeader.Descendants(Ns + "Buyer").Single();
                var buyerAddress = buyer.Descendants(Ns + "PostalAddress").Single();

                var payment = invoiceHeader.Descendants(Ns + "Payment").Single();
                var type = invoiceHeader.GetElementValue("InvoiceType", Ns);
                bool isCreditNote;
                VoucherType voucherType;

                // Only codes 380 and 381 are accepted, and 381 gives a credit voucher and makes
                // every amount below negative.
                switch (type)
                {
                    case "380":
                        voucherType = VoucherType.Voucher;
                        isCreditNote = false;
                        break;
                    case "381":
                        voucherType = VoucherType.CreditVoucher;
                        isCreditNote = true;
                        break;
                    default:
                        throw new Exception($"Unexpected invoice type {type}");
                }

                var item = new Voucher
                {
                    VoucherType = voucherType,
                    NumberFormatted = invoiceHeader.GetElementValue("InvoiceNumber", Ns),
                    Date = GetDate(invoiceHeader, "InvoiceDate"),
                    Debtor = new Debtor
                    {
                        Number = buyer.GetElementValue("PartyId", Ns),
                        Name = buyer.GetElementValue("Name", Ns),
                        Address = new Address
                        {
                            Address1 = buyerAddress.GetElementValue("Address1", Ns),
                            Address2 = buyerAddress.GetElementValue("Address2", Ns),
                            ZipCode = buyerAddress.GetElementValue("PostalCode", Ns),
                            City = buyerAddress.GetElementValue("PostalDistrict", Ns),
                            CountryCode = buyerAddress.GetElementValue("CountryCode", Ns)
                        },
                        OrganisationNumber = buyer.GetElementValue("OrgNumber", Ns),
                        Phone = buyer.Element(Ns + "ContactInformation").GetElementValue("PhoneNumber", Ns).IfNotNullOrDefault("NA"),
                        Email = processInstruction.GetElementValue("ReceiverEmailAddress", Ns)
                    },

                    // Terms
                    DateDue = GetDate(payment, "DueDate"),
                    Currency = payment.GetElementValue("Currency", Ns),
                    Kid = payment.GetElementValue("KidNumber", Ns),
                    PaymentMethodCode = payment.GetElementValue("PaymentTerms", Ns),

                    // Amounts
                    Amount = GetDecimal(invoiceSummary, "GrossAmount", isCreditNote),
                    Rounding = GetDecimalNullable(invoiceSummary, "RoundingAmount", isCreditNote),
                    NetAmount = GetDecimalNullable(invoiceSummary, "NetAmount", isCreditNote),
                    VatAmount = GetDecimalNullable(invoiceSummary, "VatTotalsAmount", isCreditNote)
                };

                if (GetPrintedInvoices)
                {
                    // A file path is needed to resolve the attachment relative to the XML file, so
                    // other stream types never get a PrintedInvoice.
                    if (stream is FileStream fileStream)
                    {
                        var attachment = document.Element(Ns + "MessageHeader")?.Element(Ns + "Attachment");
                        var attachmentName = attachment?.GetElementValue("AttachmentName", Ns);
                        if (attachmentName != null && attachmentName.IsNotNullOrEmpty())
                        {
                            // The attachment is looked up in the same directory as the XML file.
                            var directory = Path.GetDirectoryName(fileStream.Name) ?? throw new Exception($"Failed to get directory name from path {fileStream.Name}");
                            var attachmentPath = Path.Combine(directory, attachmentName);
                            // Names that resolve outside that directory, such as one starting with
                            // ..\, are skipped, as is a file that does not exist, and in both
                            // cases no error is raised.
                            if (IsInsideDirectory(directory, attachmentPath) && File.Exists(attachmentPath))
                            {
                                item.PrintedInvoice =
                                    new Attachment
                                    {
                                        File = File.ReadAllBytes(attachmentPath),
                                        ContentType = attachment.GetElementValue("AttachmentType", Ns),
                                        Name = attachmentName
                                    };
                            }
                        }
                    }
                }

                return new[] { item };
            }
        }

        /// <summary>
        /// Compares full paths ordinally after forcing a trailing separator onto the base, so base
        /// a\b accepts a\b\x.pdf but rejects a\bc\x.pdf. An empty directory means the current
        /// directory.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        private static DateTime GetDate(XContainer element, string name)
        {
            // Parses with the fixed pattern yyyy-MM-dd rather than the current culture's date
            // format.
            return element.GetElementValue(name, Ns).ParseDateExact("yyyy-MM-dd");
        }

        private static decimal GetDecimal(XContainer element, string name, bool isCreditNote)
        {
            // Parses with the invariant culture, so the decimal separator is a dot, and negates
            // for credit notes: 125.50 on a 381 invoice becomes -125.50.
            return element.GetElementValue(name, Ns).ToDecimal(CultureInfo.InvariantCulture) * (isCreditNote ? -1 : 1);
        }

        private static decimal? GetDecimalNullable(XContainer element, string name, bool isCreditNote)
        {
            // A missing or empty element gives null instead of zero; otherwise the element is read
            // a second time and parsed and signed as in GetDecimal.
            return string.IsNullOrEmpty(element.GetElementValue(name, Ns)) ? (decimal?) null : GetDecimal(element, name, isCreditNote);
        }
    }
}
