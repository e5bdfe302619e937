/*
 * Builds one XML Order document from a single voucher and writes it, indented and UTF-8 encoded,
 * to the given stream. The configured properties and the voucher fill a Header: the order
 * identity, fixed and extra ReferenceCoded pairs, buyer and ship-to parties and an optional
 * Transport. After the Header come one ItemDetail per non-VAT voucher line and then a Summary with
 * the count of those lines. The tree is assembled in memory as XElements and serialised only at
 * the end through the XmlTextWriter, so no element is written if building fails before the save.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Galsarix.Ics.FileFormats
{
    public class DalnerexsXmlFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Used twice: as the prefix of OrderNumber and as the Identifier of BuyerParty.
        /// </summary>
        public string PartnerNumber { get; set; }
        /// <summary>
        /// OrderType, OrderSource and FormType become the ReferenceNumber of the three fixed
        /// ReferenceCoded entries, whose type codes are the literal property names.
        /// </summary>
        public string OrderType { get; set; }
        public string OrderSource { get; set; }
        public string FormType { get; set; }

        /// <summary>
        /// Parsed again on every Write call, where each line of the form Code;Number adds one
        /// ReferenceCoded entry after the three fixed ones.
        /// </summary>
        [Description("Separate columns with semicolon (;). Line format: [ReferenceTypeCode];[ReferenceNumber]")]
        [TextArea]
        public string ExtraReferenceCodedEntries { get; set; }

        /// <summary>
        /// Always writes a non-test order, so PurposeCode becomes Original.
        /// </summary>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            Write(stream, vouchers, false);
        }

        /// <summary>
        /// sendTest only switches PurposeCode between Test and Original, and every other element is
        /// built the same way.
        /// </summary>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers, bool sendTest)
        {
            var collectionOfVouchers = vouchers.ToCollection();
            // Rejects both an empty sequence and more than one voucher, so Single below always
            // finds exactly one item.
            if (collectionOfVouchers.Count != 1)
            {
                throw new Exception("ForlagsentralensXML only supports one order confirmation per file");
            }
            IVoucher voucher = collectionOfVouchers.Single();

            using (var writer = new XmlTextWriter(stream, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;

                var elementList = new List<XElement>();
                // Maps trimmed type code to trimmed number for the extra ReferenceCoded entries.
                var extraReferenceDictionary = new Dictionary<string, string>();

                if (!ExtraReferenceCodedEntries.IsNullOrWhiteSpace())
                {
                    var lineElements = ExtraReferenceCodedEntries
                        .SplitToLines()
                        .ToArray();

                    if (!lineElements.IsNullOrEmpty())
                    {
                        foreach (string line in lineElements)
                        {
                            // Example: the line "Campaign; X1 " splits into two pieces, which
                            // after trimming give type code "Campaign" and number "X1".
                            string[] linePieces = line.Split(";").ToArray();

                            // Lines without exactly one semicolon, blank lines and lines such as
                            // "a;b;c" included, are skipped without error.
                            if (linePieces.Length == 2)
                            {
                                // Dictionary.Add throws ArgumentException when the same trimmed
                                // type code appears on two lines, and that aborts the whole write.
                                extraReferenceDictionary.Add(linePieces[0].Trim(), linePieces[1].Trim());
                            }

                        }
                    }
                }

                List<XElement> header;
                // OrderNumber joins PartnerNumber and the voucher number with a hyphen, so partner
                // 123 and voucher 4567 give 123-4567. IssueDateTime is the voucher date as
                // fourteen digits, year down to second, in the invariant culture.
                header = new List<XElement>
                    {
                        new XElement("OrderNumber", $"{PartnerNumber}-{voucher.NumberFormatted}"),
                        new XElement("IssueDateTime", voucher.Date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)),
                        new XElement("PurposeCode", sendTest ? "Test" : "Original"),
                        new XElement("CurrencyCode", voucher.Currency),
                        new XElement("ReferenceCoded", new List<XElement>
                        {
                            new XElement("ReferenceTypeCode", "OrderType"),
                            new XElement("ReferenceNumber", OrderType)
                        }),
                        new XElement("ReferenceCoded", new List<XElement>
                        {
                            new XElement("ReferenceTypeCode", "OrderSource"),
                            new XElement("ReferenceNumber", OrderSource)
                        }),
                        new XElement("ReferenceCoded", new List<XElement>
                        {
                            new XElement("ReferenceTypeCode", "FormType"),
                            new XElement("ReferenceNumber", FormType)
                        })
                    };

                // Extra entries are placed after the three fixed ReferenceCoded elements and
                // before the parties.
                foreach (var extraReferenceEntry in extraReferenceDictionary)
                {
                    header.Add(new XElement("ReferenceCoded",
                        new List<XElement>
                        {
                            new XElement("ReferenceTypeCode", extraReferenceEntry.Key),
                            new XElement("ReferenceNumber", extraReferenceEntry.Value)
                        }));
                }

                // ShipToParty takes its name and postal fields from the delivery address, but its
                // phone and email from the debtor, and its second NameLine is always written
                // empty. The phone locator nests GetValueOrDefault calls, with the cell phone
                // outermost, then the ordinary phone, then the private phone.
                header.AddRange(
                    new List<XElement>
                    {
                        new XElement("BuyerParty",
                            new List<XElement>
                            {
                                new XElement("PartyID",
                                    new List<XElement>
                                    {
                                        new XElement("PartyIDType", "Proprietary"),
                                        new XElement("Identifier", PartnerNumber),
                                    }
                                )
                            }
                        ),
                        new XElement("ShipToParty",
                            new List<XElement>
                            {
                                new XElement("PartyID",
                                    new List<XElement>
                                    {
                                        new XElement("PartyIDType", "Proprietary"),
                                        new XElement("Identifier", 1),
                                    }
                                ),
                                new XElement("PartyName",
                                    new List<XElement>
                                    {
                                        new XElement("NameLine", voucher.DeliveryAddress.Name),
                                        new XElement("NameLine")
                                    }
                                ),
                                new XElement("PostalAddress",
                                    new List<XElement>
                                    {
                                        new XElement("AddressLine", voucher.DeliveryAddress.Address1),
                                        new XElement("AddressLine", voucher.DeliveryAddress.Address2),
                                        new XElement("PostalTownCity", voucher.DeliveryAddress.City),
                                        new XElement("PostalCode", voucher.DeliveryAddress.ZipCode),
                                        new XElement("CountryCode", voucher.DeliveryAddress.CountryCode)
                                    }
                                ),
                                new XElement("CommunicationDetails",
                                    new List<XElement>
                                    {
                                        new XElement("CommunicationTypeCode", "Phone"),
                                        new XElement("CommunicationLocator", voucher.Debtor.CellPhone.GetValueOrDefault(voucher.Debtor.Phone.GetValueOrDefault(voucher.Debtor.PrivatePhone)))
                                    }
                                ),
                                new XElement("CommunicationDetails",
                                    new List<XElement>
                                    {
                                        new XElement("CommunicationTypeCode", "Email"),
                                        new XElement("CommunicationLocator", voucher.Debtor.Email)
                                    }
                                )
                            }
                        )
                    }
                );

                // The transport code comes from the voucher's custom properties. When that value
                // is null or empty, the Transport element is left out entirely instead of being
                // written empty.
                string transportCode = voucher.Properties.TryGet("Dalnerex.TransportCode");


                if (!transportCode.IsNullOrEmpty())
                {
                    header.Add(new XElement("Transport",
                        new List<XElement>
                        {
                            new XElement("TransportID",
                                new List<XElement>
                                {
                                    new XElement("TransportIDType", "RouteId"),
                                    new XElement("Identifier", transportCode)
                                }
                            )
                        }
                    ));
                }

                // Header must be added before the ItemDetail elements, because elementList's order
                // becomes the child order of Order.
                elementList.Add(new XElement("Header", header));

                // VAT and VAT-base lines are excluded so that only item lines are sent. The same
                // filtered collection drives both the line numbers and the Summary count.
                var lines = voucher.Lines
                    .Where(l => l.InvoiceLineType != InvoiceLineType.VatBase
                             && l.InvoiceLineType != InvoiceLineType.Vat)
                    .ToCollection();

                // LineNumber is the 1-based position after filtering. For example, voucher lines
                // item, Vat, item give LineNumber 1 and 2 and NumberOfLines 2.
                foreach (var line in lines.Select((l, i) => new { Line = l, LineNumber = i + 1 }))
                    elementList.Add(
                        new XElement("ItemDetail",
                            new List<XElement>
                            {
                                new XElement("LineNumber", line.LineNumber),
                                new XElement("ProductID",
                                    new List<XElement>
                                    {
                                        new XElement("ProductIDType", "EAN13"),
                                        new XElement("Identifier", line.Line.SupplierProductNumber)
                                    }
                                ),
                                new XElement("ItemDescription",
                                    new List<XElement>
                                    {
                                        new XElement("TitleDetail", line.Line.Text)
                                    }
                                ),
                                new XElement("Quantity", line.Line.Quantity)
                            }
                        )
                    );

                // NumberOfLines always equals the number of ItemDetail elements written above.
                elementList.Add(new XElement("Summary",
                    new List<XElement>
                    {
                        new XElement("NumberOfLines", lines.Count)
                    }
                ));

                // Order receives Header, the items and Summary as children in that order, plus a
                // version attribute.
                XElement order = new XElement("Order", elementList, new XAttribute("version", "1.0"));

                // The declaration marks the document as not standalone. Save is the only point
                // where the assembled tree goes through the indented UTF-8 writer into the stream.
                XDocument document = new XDocument(
                    new XDeclaration("1.0", "UTF-8", "no"),
                    order
                );

                document.Save(writer);
            }
        }
    }
}
