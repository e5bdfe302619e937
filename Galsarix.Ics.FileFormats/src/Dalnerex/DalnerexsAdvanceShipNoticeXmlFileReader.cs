/*
 * Reads an XML advance ship notice from a stream and produces at most one invoice voucher. Read
 * loads the XML into an XmlDocument, has Json.NET convert it to JSON, and deserializes that JSON
 * into the classes below, whose JsonProperty names follow the XML element names. It takes the
 * order number from the first item's BuyerOrderLineNumber references. It then builds the ship-to
 * address, the debtor, the invoice lines and the extra properties, and sums the line amounts.
 * PartnerNumber must be set before Read, and SetDebugger supplies the callback that receives
 * errors raised after the header checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Dalnerex
{
    [FileFormatType(FileFormatType.Xml)]
    public class DalnerexsAdvanceShipNoticeXmlFileReader : IInvoiceFileReader
    {
        /// <summary>
        /// Null until SetDebugger is called; while it is null, errors that Read catches are not
        /// reported anywhere.
        /// </summary>
        public Action<string> Debug { get; private set; }
        /// <summary>
        /// Prefix removed from the order reference: with PartnerNumber "123", the raw value
        /// "123-45" becomes 45. Read throws at once when this is null or empty.
        /// </summary>
        public string PartnerNumber { get; set; }

        public void SetDebugger(Action<string> debugger)
        {
            Debug = debugger;
        }


        /// <summary>
        /// A bad stream, a missing AdvanceShipNotice or Header element, or a missing IssueDateTime
        /// throws to the caller. Any later failure is caught, passed to Debug, and leaves the
        /// returned list empty.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var results = new List<IVoucher>();
            if (string.IsNullOrEmpty(PartnerNumber))
                throw new Exception("Partner number isn't set!");
            var doc = new System.Xml.XmlDocument();
            // With no resolver set, Load does not fetch external DTDs or entities that the
            // document refers to.
            doc.XmlResolver = null;
            doc.Load(stream);

            // SerializeXmlNode makes the root element a top-level JSON key, which is why the
            // wrapper type DalnerexsAdvanceShipNotice exists. An element that occurs once becomes
            // an object and a repeated one becomes an array, which is why the list properties
            // below carry JsonSingleOrArrayConverter.
            var parsedXml = JsonConvert.DeserializeObject<DalnerexsAdvanceShipNotice>(
                    JsonConvert.SerializeXmlNode(doc, Formatting.Indented)
                );
            var advanceShipNotice = parsedXml?.AdvanceShipNotice;


            if (advanceShipNotice == null)
                throw new Exception("Failed to find AdvanceShipNotice element, wrong file?");

            var asn = advanceShipNotice;
            var asnHeader = asn.Header;
            if (asnHeader == null)
                throw new Exception("Failed to find payment details");


            // IssueDateTime must be a 14-digit stamp of year, month, day, hour, minute and second
            // with no separators. A missing value throws before ParseDateExact runs, and the
            // parsed date is reused for the voucher and for every line.
            var date =
                (asnHeader.IssueDateTime ?? throw new Exception("Failed to read DateTime in format yyyyMMddHHmmss from " + asnHeader.IssueDateTime))
                .ParseDateExact("yyyyMMddHHmmss");


            // From here on every exception, including the ones thrown on purpose below, ends in
            // the catch at the bottom, so a bad file yields an empty list rather than an error.
            try
            {
                short? orderNumber = null;
                // Declared outside the loop so that the no-value error below can quote the last
                // raw reference seen.
                string orderNumberRaw = null;

                // Each pass either breaks or throws, so only the first item detail decides the
                // order number. With no items the loop is skipped and the HasValue check below
                // throws.
                foreach (var item in asn.ItemDetail)
                {
                    orderNumberRaw = null;
                    try
                    {
                        var refNums = item
                            .ReferenceCoded
                            .Where(l => l.ReferenceTypeCode == "BuyerOrderLineNumber")
                            .Select(l => l.ReferenceNumber)
                            .ToArray();


                        // An item with no BuyerOrderLineNumber reference leaves refNums empty, so
                        // this index throws and the bare catch reports an invalid order number
                        // with a null raw value.
                        orderNumberRaw = refNums[0];

                        // Extra references are accepted only when all of them equal the first,
                        // ignoring case; any different value counts as several orders and throws
                        // NotImplementedException.
                        if (refNums.Length > 1)
                        {
                            if (!refNums
                                .Skip(1)
                                .All(s => string.Equals(orderNumberRaw, s,
                                    StringComparison.InvariantCultureIgnoreCase))
                                )
                                throw new NotImplementedException(
                                    "No support for files that reference more than one order");
                        }

                        if (!orderNumberRaw.Contains("-"))
                            throw new Exception("Invalid order number format, did not find any dash (-)");

                        // The partner prefix and its dash are removed and the rest must parse as a
                        // short. With PartnerNumber "123", "123-45" gives 45, but "999-45" keeps
                        // its text and fails, and any value above 32767 overflows; both failures
                        // reach the bare catch.
                        orderNumber = Convert.ToInt16(orderNumberRaw.Replace(PartnerNumber + "-", ""));
                        break;
                    }
                    catch (NotImplementedException ex)
                    {
                        // Rewrapped so that the outer catch reports the ASN number with the
                        // unsupported case. The bare catch below does not see this exception,
                        // because a catch clause does not catch what a sibling clause throws.
                        throw new Exception("The AdvancedShipNotice with id: " + asnHeader.AsnNumber +
                                            " requires features that are not implemented, error: " + ex.Message);
                    }
                    catch
                    {
                        // Every other failure in the try block, such as a null ReferenceCoded
                        // list, an index error or a failed conversion, is replaced by this message
                        // carrying the raw value reached so far.
                        throw new Exception("Invalid order number in AdvanceShipNotice with id: " +
                                            asnHeader.AsnNumber + "; Order number was: " + orderNumberRaw);
                    }
                }

                if (!orderNumber.HasValue)
                    throw new Exception("Invalid order number > skipping. Id: " + asnHeader.AsnNumber +
                                        ", last raw: " + orderNumberRaw);

                // ShipToParty, its PostalAddress and AddressLine must all be present; a null
                // object or an empty list throws here and ends in the outer catch.
                var multipleAddressLines = asnHeader.ShipToParty.PostalAddress.AddressLine;

                var addr1 = multipleAddressLines.First();
                // The first address line becomes Address1 and the rest are joined with newlines:
                // ["A", "B", "C"] gives "A", then "B" and "C" on separate lines. A single line
                // leaves Address2 null.
                var addr2 = multipleAddressLines.Count > 1 ? string.Join(Environment.NewLine, multipleAddressLines.Skip(1)) : null;
                var countryCode = asnHeader.ShipToParty.PostalAddress.CountryCode;

                // This one Address instance serves as both the debtor address and the delivery
                // address. Its Name joins every NameLine with a comma, whereas the debtor name
                // below takes only the first NameLine.
                var addr = new Address()
                {
                    Name = string.Join(", ", asnHeader.ShipToParty.PartyName.NameLine),
                    Address1 = addr1,
                    Address2 = addr2,
                    City = asnHeader.ShipToParty.PostalAddress.PostalTownCity,
                    ZipCode = asnHeader.ShipToParty.PostalAddress.PostalCode,
                    Country = CountryCodes.GetCountryName(countryCode),
                    CountryCode = countryCode,
                };

                // Number is the last dash-separated part of AsnNumber converted with ToInt64, so
                // "X-17" gives 17, and a value with no dash is converted whole; the full value is
                // kept as Dalnerex.OriginalAdvanceShipNoticeNumber. Kid and the invoice number
                // come from BuyerParty entries whose PartyIdType is KID or InvoiceNumber. Each
                // item detail becomes one goods line dated with the issue date, and its amount
                // falls back to 0 when GetRefCodedDecimal returns null. Transport and package
                // details are stored as JSON text.
                var invoice = new Voucher()
                {
                    Number = (asnHeader.AsnNumber.Split('-').Last() ?? throw new Exception("Invalid invoice number format")).ToInt64(),
                    Date = date,
                    VoucherType = VoucherType.Invoice,
                    Debtor = new Debtor()
                    {
                        Number = asnHeader.AsnNumber + "D", //If you do not have partner nr, add D after partner id
                        Name = asnHeader.ShipToParty.PartyName.NameLine.First(),
                        Address = addr,
                    },
                    DeliveryAddress = addr,
                    Kid = asn
                        .Header
                        .BuyerParty
                        .AdditionalPartyId?
                        .Where(a => a.PartyIdType == "KID")
                        .Select(a => a.Identifier)
                        .FirstOrDefault(),
                    Lines = asn
                        .ItemDetail
                        .Select(i => new InvoiceLine()
                        {
                            Date = date,
                            Quantity = i.Quantity,
                            ProductNumber = i.ProductId.Identifier,
                            Text = i.ItemDescription.TitleDetail,
                            UnitCode = i.GetRefCodedSingle("OrderLineNumber"),
                            DiscountPercentage = i.GetRefCodedDecimal("Rabatt"),
                            Amount = i.GetRefCodedDecimal("Salgspris") ?? 0,
                            SupplierProductNumber = i.GetRefCodedSingle("Bokgruppe"),
                            InvoiceLineType = InvoiceLineType.Goods
                        })
                        .ToArray(),
                    Properties = new Dictionary<string, string>()
                    {
                        { "Dalnerex.TransportInfo", JsonConvert.SerializeObject(asn.Header.Transport) },
                        { "Dalnerex.InvoiceNumber", asn
                            .Header
                            .BuyerParty
                            .AdditionalPartyId?
                            .Where(a => a.PartyIdType == "InvoiceNumber")
                            .Select(a => a.Identifier)
                            .FirstOrDefault()
                        },
                        { "Dalnerex.OriginalAdvanceShipNoticeNumber", asnHeader.AsnNumber },
                        { "Dalnerex.PackageDetails", JsonConvert.SerializeObject(asn.PackageDetail) },
                    }
                };

                // Line amounts are summed with null counted as 0, so lines of 100 and 250.5 give
                // 350.5.
                invoice.Amount = invoice.Lines.Sum(l => l.Amount ?? 0);
                // The short is stored as its decimal text, so 45 becomes "45" with no partner
                // prefix.
                invoice.OrderNumber = orderNumber.ToString();

                results.Add(invoice);
            }
            catch (Exception ex)
            {
                // Only the message reaches the callback; with no callback set, the failure is
                // silent and the list stays empty.
                Debug?.Invoke(ex.Message);
            }

            // Holds one voucher on success and none after a caught failure.
            return results;
        }
    }

    /// <summary>
    /// Matches the top-level JSON object, where the root element AdvanceShipNotice appears as a
    /// key; other top-level keys are ignored when deserializing.
    /// </summary>
    public class DalnerexsAdvanceShipNotice
    {
        [JsonProperty("AdvanceShipNotice")]
        public AdvanceShipNotice AdvanceShipNotice { get; set; }
    }

    /// <summary>
    /// Root element of the notice; Read uses its Header, ItemDetail and PackageDetail.
    /// </summary>
    public class AdvanceShipNotice
    {
        [JsonProperty("Header")]
        public Header Header { get; set; }

        [JsonProperty("ItemDetail")]
        [JsonConverter(typeof(Library.Utilities.Json.JsonSingleOrArrayConverter<ItemDetail>))]
        public List<ItemDetail> ItemDetail { get; set; }

        [JsonProperty("PackageDetail")]
        public PackageDetail PackageDetail { get; set; }

        [JsonProperty("Summary")]
        public Summary Summary { get; set; }
    }

    /// <summary>
    /// IssueDateTime stays a string because Read parses it with an exact format. AsnNumber feeds
    /// the voucher number, the debtor number and the order-number error messages.
    /// </summary>
    public class Header
    {
        [JsonProperty("ASNNumber")]
        public string AsnNumber { get; set; }

        [JsonProperty("IssueDateTime")]
        public string IssueDateTime { get; set; }

        [JsonProperty("PurposeCode")]
        public string PurposeCode { get; set; }

        [JsonProperty("DateCoded")]
        public DateCoded DateCoded { get; set; }

        [JsonProperty("BuyerParty")]
        public Party BuyerParty { get; set; }

        [JsonProperty("SellerParty")]
        public SellerParty SellerParty { get; set; }

        [JsonProperty("ShipToParty")]
        public Party ShipToParty { get; set; }

        [JsonProperty("ShipFromParty")]
        public Party ShipFromParty { get; set; }

        [JsonProperty("Transport")]
        public Transport Transport { get; set; }

        [JsonProperty("DefaultWeightUnit")]
        public string DefaultWeightUnit { get; set; }
    }

    /// <summary>
    /// Shared by the buyer, ship-to and ship-from parties. Read uses PartyName and PostalAddress of
    /// ShipToParty, and AdditionalPartyId of BuyerParty.
    /// </summary>
    public class Party
    {
        [JsonProperty("PartyID")]
        public PartyId PartyId { get; set; }

        /// <summary>
        /// Missing on some parties; when it is missing on BuyerParty the reader leaves the KID and invoice number null.
        /// </summary>
        [JsonProperty("AdditionalPartyID", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(Library.Utilities.Json.JsonSingleOrArrayConverter<PartyId>))]
        public List<PartyId> AdditionalPartyId { get; set; }

        [JsonProperty("PartyName")]
        public PartyName PartyName { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore leaves the property unset when the JSON value is null.
        /// </summary>
        [JsonProperty("PostalAddress", NullValueHandling = NullValueHandling.Ignore)]
        public PostalAddress PostalAddress { get; set; }
    }

    public class PartyId
    {
        [JsonProperty("PartyIDType")]
        public string PartyIdType { get; set; }

        [JsonProperty("Identifier")]
        public string Identifier { get; set; }
    }

    public class PartyName
    {
        [JsonProperty("NameLine")]
        [JsonConverter(typeof(Library.Utilities.Json.JsonSingleOrArrayConverter<string>))]
        public List<string> NameLine { get; set; }
    }

    public class PostalAddress
    {
        [JsonProperty("AddressLine")]
        [JsonConverter(typeof(Library.Utilities.Json.JsonSingleOrArrayConverter<string>))]
        public List<string> AddressLine { get; set; }

        [JsonProperty("PostalTownCity")]
        public string PostalTownCity { get; set; }

        [JsonProperty("PostalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }
    }

    public class DateCoded
    {
        [JsonProperty("Date")]
        public string Date { get; set; }

        [JsonProperty("DateQualifierCode")]
        public string DateQualifierCode { get; set; }
    }

    public class SellerParty
    {
        [JsonProperty("PartyID")]
        public PartyId PartyId { get; set; }
    }

    public class Transport
    {
        [JsonProperty("TransportID")]
        [JsonConverter(typeof(Library.Utilities.Json.JsonSingleOrArrayConverter<TransportId>))]
        public List<TransportId> TransportId { get; set; }
    }

    public class TransportId
    {
        [JsonProperty("TransportIDType")]
        public string TransportIdType { get; set; }

        [JsonProperty("Identifier")]
        public string Identifier { get; set; }
    }

    /// <summary>
    /// One shipped item; its ReferenceCoded list holds the BuyerOrderLineNumber entries that Read
    /// uses for the order number.
    /// </summary>
    public class ItemDetail
    {
        [JsonProperty("LineNumber")]
        public int LineNumber { get; set; }

        [JsonProperty("ProductID")]
        public ProductId ProductId { get; set; }

        [JsonProperty("ItemDescription")]
        public ItemDescription ItemDescription { get; set; }

        [JsonProperty("Quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("ReferenceCoded")]
        [JsonConverter(typeof(Library.Utilities.Json.JsonSingleOrArrayConverter<ReferenceCoded>))]
        public List<ReferenceCoded> ReferenceCoded { get; set; }

        [JsonProperty("PackageReference")]
        [JsonConverter(typeof(Library.Utilities.Json.JsonSingleOrArrayConverter<PackageReference>))]
        public List<PackageReference> PackageReference { get; set; }
    }

    public class ItemDescription
    {
        [JsonProperty("TitleDetail")]
        public string TitleDetail { get; set; }
    }

    public class PackageReference
    {
        [JsonProperty("Quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("PackageNumber")]
        public int PackageNumber { get; set; }
    }

    public class ProductId
    {
        [JsonProperty("ProductIDType")]
        public string ProductIdType { get; set; }

        [JsonProperty("Identifier")]
        public string Identifier { get; set; }
    }

    /// <summary>
    /// A type code paired with a value. ReferenceNumber stays text, so order references such as
    /// "123-45" keep the dash that Read checks for.
    /// </summary>
    public class ReferenceCoded
    {
        [JsonProperty("ReferenceTypeCode")]
        public string ReferenceTypeCode { get; set; }

        [JsonProperty("ReferenceNumber")]
        public string ReferenceNumber { get; set; }
    }

    /// <summary>
    /// Serialized back to JSON as a whole into the voucher properties, so its shape there follows
    /// these JsonProperty names.
    /// </summary>
    public class PackageDetail
    {
        [JsonProperty("PackageTypeCode")]
        public string PackageTypeCode { get; set; }

        [JsonProperty("Quantity")]
        public int Quantity { get; set; }

        [JsonProperty("Package")]
        [JsonConverter(typeof(Library.Utilities.Json.JsonSingleOrArrayConverter<Package>))]
        public List<Package> Package { get; set; }
    }

    public class Package
    {
        [JsonProperty("PackageNumber")]
        public string PackageNumber { get; set; }

        [JsonProperty("PackageMark")]
        [JsonConverter(typeof(Library.Utilities.Json.JsonSingleOrArrayConverter<PackageMark>))]
        public List<PackageMark> PackageMark { get; set; }
    }

    public class PackageMark
    {
        [JsonProperty("PackageMarkQualifierCode")]
        public string PackageMarkQualifierCode { get; set; }

        [JsonProperty("PackageMarkValue")]
        public string PackageMarkValue { get; set; }
    }

    /// <summary>
    /// Both counts are held as text and are not parsed.
    /// </summary>
    public class Summary
    {
        [JsonProperty("NumberOfLines")]
        public string NumberOfLines { get; set; }

        [JsonProperty("UnitsShipped")]
        public string UnitsShipped { get; set; }
    }

}
