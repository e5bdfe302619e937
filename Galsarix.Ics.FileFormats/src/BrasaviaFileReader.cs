/*
 * Parses an XML invoice list into vouchers, one for each Invoice element under InvoiceList. Each
 * voucher gets the header totals, the buyer as its debtor with a postal address, and any line
 * items. A CreditNote flag drives a sign that is applied to every amount, so credit notes come out
 * negative. Vouchers are yielded lazily, so nothing is read until enumeration starts. The
 * XmlReader stays open until enumeration ends or is abandoned, and the caller must keep the stream
 * usable until then.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.Xml)]
    public class BrasaviaFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            using (var reader = XmlReader.Create(stream))
            {
                var xPathDocument = new XPathDocument(reader);
                // The path matches Invoice elements that are direct children of an InvoiceList
                // element found anywhere in the document.
                foreach (XPathNavigator item in xPathDocument.CreateNavigator().Select("//InvoiceList/Invoice"))
                {
                    var creditNote = item.SelectSingleNode("CreditNote");
                    // A missing CreditNote element counts as a normal invoice. When the element is
                    // present and true, sign is -1, so a TotalAmount of 250 becomes an Amount of
                    // -250.
                    var sign = creditNote != null && creditNote.ValueAsBoolean ? -1 : 1;
                    // SelectSingleNode returns null for an absent element, so every field read
                    // here except Currency's value is required, and a missing one throws. Amounts
                    // are read as double and then cast to decimal.
                    var v = new Voucher
                    {
                        NumberFormatted = item.SelectSingleNode("InvoiceNo").Value,
                        Kid = item.SelectSingleNode("KidNummer").Value,
                        Date = item.SelectSingleNode("InvoiceDate").ValueAsDateTime,
                        DateDue = item.SelectSingleNode("DueDate").ValueAsDateTime,
                        DeliveryDate = item.SelectSingleNode("DeliveryDate").ValueAsDateTime,

                        Currency = item.SelectSingleNode("Currency").Value.GetValueOrDefault("NOK"),
                        Amount = (decimal)item.SelectSingleNode("TotalAmount").ValueAsDouble * sign,
                        VatAmount = (decimal)item.SelectSingleNode("TotalVATAmount").ValueAsDouble * sign,
                        NetAmount = (decimal)item.SelectSingleNode("TotalAmountExclVAT").ValueAsDouble * sign,

                    };

                    var buyerNode = item.SelectSingleNode("Buyer");

                    // Buyer, CustomerNo and Address are likewise required, as are all four address
                    // fields below.
                    var d = new Debtor { Number = buyerNode.SelectSingleNode("CustomerNo").Value };

                    var addressNode = buyerNode.SelectSingleNode("Address");

                    d.Name = addressNode.SelectSingleNode("Name1").Value;

                    var address = new Address
                    {
                        Address1 = addressNode.SelectSingleNode("Address1").Value,
                        Address2 = addressNode.SelectSingleNode("Address2").Value,
                        ZipCode = addressNode.SelectSingleNode("ZipCode").Value,
                        City = addressNode.SelectSingleNode("City").Value
                    };

                    d.Address = address;

                    v.Debtor = d;

                    // Lines is optional; without it, v.Lines is left unset.
                    var linesNode = item.SelectSingleNode("Lines");
                    if (linesNode != null)
                    {
                        var lines = new List<InvoiceLine>();

                        foreach (XPathNavigator l in linesNode.Select("Line"))
                        {
                            // Quantity is not multiplied by sign, so a credit-note line keeps a
                            // positive quantity alongside negative amounts.
                            lines.Add(new InvoiceLine
                            {
                                Amount = (decimal)l.SelectSingleNode("LineAmountInclVAT").ValueAsDouble * sign,
                                NetAmount = (decimal)l.SelectSingleNode("LineAmountExclVAT").ValueAsDouble * sign,
                                ProductNumber = l.SelectSingleNode("ArticleNo").Value,
                                Quantity = (decimal)l.SelectSingleNode("Quantity").ValueAsDouble,
                                Text = l.SelectSingleNode("Description").Value,
                                UnitCode = l.SelectSingleNode("UnitMeasure").Value,
                                VatAmount = (decimal)l.SelectSingleNode("VATAmount").ValueAsDouble * sign,
                            });
                        }

                        v.Lines = lines.ToArray();
                    }
                    yield return v;
                }
            }
        }
    }
}
