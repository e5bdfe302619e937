/*
 * Converts an order response XML document into one sales-order voucher. Read requires
 * PartnerNumber, deserializes the stream into the OrderResponse graph declared below and passes it
 * to ToVoucher. ToVoucher parses the issue date and derives an integer order number from the
 * header's BuyersOrderNumber references by removing the partner prefix. It then builds one address
 * for both debtor and delivery, maps each item detail to a goods line, and keeps transport and
 * item data as JSON properties. Conversion failures go to the Debug callback and are then either
 * rethrown or turned into an empty result, as BreakOnErrors decides.
 */
namespace Galsarix.Ics.FileFormats.Dalnerex
{
    using Galsarix.Ics.Library;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using Newtonsoft.Json;

    [FileFormatType(FileFormatType.Xml)]
    public class DalnerexsOrderResponseXmlFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Receives conversion error messages; it is null until SetDebugger is called, and
        /// ToVoucher only invokes it when set.
        /// </summary>
        public Action<string> Debug { get; private set; }

        /// <summary>
        /// Must be non-empty before Read; this value plus a dash is stripped from the buyer's order
        /// number so the remainder can be parsed as an integer.
        /// </summary>
        public string PartnerNumber { get; set; }

        /// <summary>
        /// When true, ToVoucher rethrows after logging; when false, a failed conversion yields null
        /// and Read returns an empty array.
        /// </summary>
        public bool BreakOnErrors { get; set; }

        public void SetDebugger(Action<string> debugger)
        {
            this.Debug = debugger;
        }

        /// <summary>
        /// Returns at most one voucher, since the document holds a single order response.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Checked before the stream is read, because ToVoucher cannot derive order numbers
            // without it.
            if (string.IsNullOrEmpty(this.PartnerNumber))
            {
                throw new Exception("Partner number isn't set!");
            }

            // The serializer expects the root element named by OrderResponse's XmlRoot attribute.
            // Deserialize throws InvalidOperationException on malformed XML or a different root,
            // outside ToVoucher's error handling, so BreakOnErrors does not apply to it.
            var serializer = new XmlSerializer(typeof(OrderResponse));

            var order = serializer.Deserialize(stream) as OrderResponse;
            if (order == null)
            {
                throw new Exception("Could not read file.");
            }

            // A null result means ToVoucher already logged the failure and BreakOnErrors is off.
            var v = this.ToVoucher(order);
            if (v != null)
            {
                return new[] { v };
            }

            return Array.Empty<IVoucher>();
        }

        /// <summary>
        /// Every exception in the body, including null dereferences on missing XML elements,
        /// reaches the final catch, which logs it and then either rethrows or returns null.
        /// </summary>
        public IVoucher ToVoucher(OrderResponse or)
        {
            try
            {
                var header = or.Header;
                if (header == null)
                {
                    throw new Exception("Failed to find order response details in header");
                }

                // A missing IssueDateTime throws before parsing; the text must match
                // yyyyMMddHHmmss, 14 digits down to the second, and the parsed value becomes both
                // the voucher date and each line's date.
                var invoiceDate =
                    (header.IssueDateTime ?? throw new Exception(
                        "Failed to read DateTime in format yyyyMMddHHmmss from " + header.IssueDateTime))
                    .ParseDateExact("yyyyMMddHHmmss", null, DateTimeStyles.None);

                // Declared outside the try so the catch can include the raw value in its message;
                // orderNumberRaw stays null if the lookup fails before assignment.
                int? orderNumber = null;
                string orderNumberRaw = null;

                // throws exception on invalid order number
                try
                {
                    // A missing ReferenceCoded list makes Where throw, and the general catch below
                    // reports that as an invalid order number.
                    var references = or.Header.ReferenceCoded
                        .Where(l => l.ReferenceTypeCode == "BuyersOrderNumber")
                        .Select(l => l.ReferenceNumber).ToArray();

                    // Indexing throws when no BuyersOrderNumber reference exists, which is also
                    // caught below as an invalid order number.
                    orderNumberRaw = references[0];
                    // Duplicate references are accepted only when all of them equal the first,
                    // ignoring case: P1-42 with p1-42 passes, while P1-42 with P1-43 is rejected.
                    if (references.Length > 1 && !references.Skip(1).All(s =>
                            string.Equals(orderNumberRaw, s, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        throw new NotImplementedException("No support for files that reference more than one order");
                    }

                    // The dash check comes before stripping, so a number without any dash fails
                    // with a clear message instead of a conversion error.
                    if (!orderNumberRaw.Contains("-"))
                    {
                        throw new Exception("Invalid order number format, did not find any dash (-)");
                    }

                    // Replace removes every occurrence of the partner prefix: with PartnerNumber
                    // P1, P1-42 gives 42, while X-42 stays unchanged and Convert.ToInt32 throws
                    // FormatException.
                    orderNumber = Convert.ToInt32(orderNumberRaw.Replace(this.PartnerNumber + "-", ""));
                }
                catch (NotImplementedException ne)
                {
                    // Placed before the general catch so the multiple-order case keeps its own
                    // message; both wrapped exceptions then reach the outer catch.
                    throw new Exception("The OrderResponse with this id requires features that are not implemented, error: " + ne.Message);
                }
                catch (Exception ex)
                {
                    // Covers the empty lookup, the dash check and conversion failures, such as a
                    // value beyond the int range, which makes Convert.ToInt32 throw
                    // OverflowException.
                    throw new Exception("Invalid order number in OrderResponse. Order number was: " + orderNumberRaw + ". Exception: " + ex.Message);
                }

                // ShipToParty and its PostalAddress must exist, and First throws when the address
                // line list is empty or absent.
                List<string> lines = header.ShipToParty.PostalAddress.AddressLine;
                string line1 = lines.First();
                // Lines after the first are joined with the platform newline: lines A, B and C
                // give Address1 A and Address2 B, newline, C, while a single line leaves Address2
                // null.
                string line2 = lines.Count > 1 ? string.Join(Environment.NewLine, lines.Skip(1)) : null;

                var country = header.ShipToParty.PostalAddress.CountryCode;
                // This one instance serves as both the debtor address and the delivery address.
                // Name joins a one-element array, so it equals NameLine, and a null NameLine
                // becomes an empty string.
                Address debtorAddress = new()
                {
                    Name = string.Join(", ",
                        new[]
                        {
                            header.ShipToParty.PartyName.NameLine
                        }),
                    Address1 = line1,
                    Address2 = line2,
                    City = header.ShipToParty.PostalAddress.PostalTownCity,
                    ZipCode = header.ShipToParty.PostalAddress.PostalCode,
                    Country = CountryCodes.GetCountryName(country),
                    CountryCode = country
                };

                // A missing OrderResponseNumber throws before ToInt64 runs. The debtor number
                // appends D to the GetValueOrDefault result on the buyer's additional party
                // identifier, and BuyerParty itself must exist or the access throws. Kid is set
                // only when the additional party ID type equals KID exactly, matching case. Each
                // item detail becomes a goods line, and a null ItemDetail list, ProductId or
                // ItemDescription throws. OrderNumber always has a value here, because every order
                // number failure throws above.
                var voucher = new Voucher
                {
                    Number = (header.OrderResponseNumber ?? throw new Exception("Invalid invoice number format")).ToInt64(),
                    Date = invoiceDate,
                    VoucherType = VoucherType.SalesOrder,
                    Debtor = new Debtor()
                    {
                        Number = (header.BuyerParty.AdditionalPartyId?.Identifier).GetValueOrDefault(header.OrderResponseNumber, Array.Empty<string>()) + "D",
                        Name = header.ShipToParty.PartyName.NameLine,
                        Address = debtorAddress
                    },
                    DeliveryAddress = debtorAddress,
                    Kid = or.Header.BuyerParty.AdditionalPartyId?.PartyIdType == "KID" ? or.Header.BuyerParty.AdditionalPartyId.Identifier : null,
                    Lines = or.ItemDetail.Select(i => new InvoiceLine
                    {
                        Date = invoiceDate,
                        Quantity = i.Quantity.ToDecimalNullable(),
                        ProductNumber = i.ProductId.Identifier,
                        Text = i.ItemDescription.TitleDetail,
                        InvoiceLineType = InvoiceLineType.Goods
                    }).ToArray(),
                    Properties = new Dictionary<string, string>
                    {
                        { "Dalnerex.TransportInfo", JsonConvert.SerializeObject(or.Header.Transport) },
                        { "Dalnerex.OriginalOrderResponseNumber", header.OrderResponseNumber },
                        { "Dalnerex.PackageDetails", JsonConvert.SerializeObject(or.ItemDetail) }
                    },
                    OrderNumber = orderNumber.ToString()
                };

                return voucher;

            }
            catch (Exception exc)
            {
                // Null-conditional access keeps logging working even when the header itself was
                // missing; with Debug unset, nothing is logged.
                this.Debug?.Invoke($"OR #{or?.Header?.OrderResponseNumber}: " + exc.Message);
                if (this.BreakOnErrors)
                {
                    // A bare throw keeps the original exception and its stack trace.
                    throw;
                }

                // Read turns this null into an empty array.
                return null;
            }
        }
    }

    /// <summary>
    /// The Or classes mirror the order response XML element by element for XmlSerializer. Element
    /// names are matched case-sensitively, and absent elements leave string and object properties
    /// null. XmlRoot only matters for OrderResponse, the document root; nested element names come
    /// from the XmlElement on the referring property.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ReferenceCoded")]
    public class ReferenceCodedOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ReferenceTypeCode")]
        public string ReferenceTypeCode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ReferenceNumber")]
        public string ReferenceNumber { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ReferenceDate")]
        public string ReferenceDate { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "PartyID")]
    public class PartyIdOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyIDType")]
        public string PartyIdType { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Identifier")]
        public string Identifier { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "AdditionalPartyID")]
    public class AdditionalPartyIdOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyIDType")]
        public string PartyIdType { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Identifier")]
        public string Identifier { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "PartyName")]
    public class PartyNameOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "NameLine")]
        public string NameLine { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "PostalAddress")]
    public class PostalAddressOr
    {

        /// <summary>
        /// Each repeated AddressLine element adds one entry in document order; ToVoucher uses the
        /// first as Address1 and joins the rest.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "AddressLine")]
        public List<string> AddressLine { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PostalTownCity")]
        public string PostalTownCity { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PostalCode")]
        public string PostalCode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "CountryCode")]
        public string CountryCode { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "BuyerParty")]
    public class BuyerPartyOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyID")]
        public PartyIdOr PartyId { get; set; }

        /// <summary>
        /// Supplies the identifier for the debtor number and, when its type is KID, the voucher's
        /// Kid.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "AdditionalPartyID")]
        public AdditionalPartyIdOr AdditionalPartyId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyName")]
        public PartyNameOr PartyName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PostalAddress")]
        public PostalAddressOr PostalAddressOr { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "SellerParty")]
    public class SellerPartyOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyID")]
        public PartyIdOr PartyId { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ShipToParty")]
    public class ShipToPartyOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyID")]
        public PartyIdOr PartyId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyName")]
        public PartyNameOr PartyName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PostalAddress")]
        public PostalAddressOr PostalAddress { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "BillToParty")]
    public class BillToPartyOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyID")]
        public PartyIdOr PartyId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyName")]
        public PartyNameOr PartyName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PostalAddress")]
        public PostalAddressOr PostalAddress { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ShipFromParty")]
    public class ShipFromPartyOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PartyID")]
        public PartyIdOr PartyId { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "TransportID")]
    public class TransportIdOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "TransportIDType")]
        public string TransportIdType { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Identifier")]
        public string Identifier { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Transport")]
    public class TransportOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "TransportID")]
        public TransportIdOr TransportId { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Header")]
    public class HeaderOr
    {

        /// <summary>
        /// Kept as text: ToVoucher converts it to the voucher number, passes it into debtor-number
        /// building and copies it unchanged into properties.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "OrderResponseNumber")]
        public string OrderResponseNumber { get; set; }

        /// <summary>
        /// Parsed with the exact format yyyyMMddHHmmss.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "IssueDateTime")]
        public string IssueDateTime { get; set; }

        /// <summary>
        /// Repeated ReferenceCoded elements become list entries; only those with type
        /// BuyersOrderNumber are read for the order number.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ReferenceCoded")]
        public List<ReferenceCodedOr> ReferenceCoded { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PurposeCode")]
        public string PurposeCode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "CurrencyCode")]
        public string CurrencyCode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "BuyerParty")]
        public BuyerPartyOr BuyerParty { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SellerParty")]
        public SellerPartyOr SellerParty { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ShipToParty")]
        public ShipToPartyOr ShipToParty { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "BillToParty")]
        public BillToPartyOr BillToParty { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ShipFromParty")]
        public ShipFromPartyOr ShipFromParty { get; set; }

        /// <summary>
        /// Serialized to JSON with Newtonsoft as the Dalnerex.TransportInfo property.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Transport")]
        public TransportOr Transport { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "OrderResponseType")]
        public string OrderResponseType { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "OrderStatus")]
        public string OrderStatus { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ProductID")]
    public class ProductIdOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProductIDType")]
        public string ProductIdType { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Identifier")]
        public string Identifier { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ItemDescription")]
    public class ItemDescriptionOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "TitleDetail")]
        public string TitleDetail { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Price")]
    public class PriceOr
    {

        /// <summary>
        /// Prices stay as text and reach the voucher only inside the serialized item details JSON.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "MonetaryAmount")]
        public string MonetaryAmount { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "CurrencyCode")]
        public string CurrencyCode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PriceQualifierCode")]
        public string PriceQualifierCode { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "PricingDetail")]
    public class PricingDetailOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Price")]
        public List<PriceOr> Price { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "ItemDetail")]
    public class ItemDetailOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "LineNumber")]
        public string LineNumber { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProductID")]
        public ProductIdOr ProductId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ItemDescription")]
        public ItemDescriptionOr ItemDescription { get; set; }

        /// <summary>
        /// Converted from text to a nullable decimal for the line quantity.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Quantity")]
        public string Quantity { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ReferenceCoded")]
        public ReferenceCodedOr ReferenceCoded { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "PricingDetail")]
        public PricingDetailOr PricingDetail { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "OrderLineStatus")]
        public string OrderLineStatus { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Shipping")]
        public string Shipping { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Shipped")]
        public string Shipped { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Backordered")]
        public string Backordered { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Canceled")]
        public string Canceled { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ProductAvailabilityStatus")]
        public string ProductAvailabilityStatus { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "SupplierStockAvailability")]
        public string SupplierStockAvailability { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Summary")]
    public class SummaryOr
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "NumberOfLines")]
        public string NumberOfLines { get; set; }
    }

    [System.Xml.Serialization.XmlRootAttribute(ElementName = "OrderResponse")]
    public class OrderResponse
    {

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Header")]
        public HeaderOr Header { get; set; }

        /// <summary>
        /// Each entry becomes one goods line, and the whole list is also serialized into the
        /// Dalnerex.PackageDetails property.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName = "ItemDetail")]
        public List<ItemDetailOr> ItemDetail { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(ElementName = "Summary")]
        public SummaryOr Summary { get; set; }

        /// <summary>
        /// Read from the version attribute on the root element, not from a child element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName = "version")]
        public string Version { get; set; }
    }

}
