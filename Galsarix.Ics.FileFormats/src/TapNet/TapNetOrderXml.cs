/*
 * Defines the object model that XmlSerializer maps onto an invoice export. Every element lives in
 * one XML namespace, and the ID-style values are unqualified attributes. The tree runs from
 * InvoiceGroups to InvoiceGroup, then Invoices, Invoice, Fillings and Filling, and each filling
 * holds location, product, transaction, card and meter-reading detail. TapNetOrderXmlFileReader
 * deserializes the whole tree with TapNetInvoiceGroups as the root and then turns each invoice
 * into a voucher. Most leaf values are kept as strings, and the reader parses the dates with the
 * invariant culture. Amount fields are typed decimal, so the serializer converts them while it
 * reads.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.TapNet
{
	/// <summary>
	/// The customer block of one invoice; the reader copies it field by field into a Debtor.
	/// </summary>
	[XmlRoot(ElementName = "Customer", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetCustomer
	{
		[XmlElement(ElementName = "Name", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Name { get; set; }

		[XmlElement(ElementName = "Number", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Number { get; set; }

		[XmlElement(ElementName = "GroupName", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string GroupName { get; set; }

		[XmlElement(ElementName = "Address", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Address { get; set; }

		[XmlElement(ElementName = "CoAddress", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string CoAddress { get; set; }

		[XmlElement(ElementName = "PostalCode", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string PostalCode { get; set; }

		[XmlElement(ElementName = "City", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string City { get; set; }

		[XmlElement(ElementName = "Email", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Email { get; set; }

		/// <summary>
		/// ID is an attribute, not an element; the reader stores it in the debtor properties as
		/// Debtor.SourceEntryId.
		/// </summary>
		[XmlAttribute(AttributeName = "ID")]
		public string ID { get; set; }
	}

	/// <summary>
	/// One filling event; the reader turns each one into one invoice line.
	/// </summary>
	[XmlRoot(ElementName = "Filling", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetFilling
	{
		/// <summary>
		/// StartTime and FillTime stay raw strings here; the reader parses them with the invariant
		/// culture into the line's Date and EndDate.
		/// </summary>
		[XmlElement(ElementName = "StartTime", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string StartTime { get; set; }

		[XmlElement(ElementName = "FillTime", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string FillTime { get; set; }

		[XmlElement(ElementName = "PayType", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string PayType { get; set; }

		[XmlElement(ElementName = "LegalID", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string LegalID { get; set; }

		[XmlElement(ElementName = "SequenceNumber", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string SequenceNumber { get; set; }

		[XmlElement(ElementName = "ControlNumber", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string ControlNumber { get; set; }

		/// <summary>
		/// The reader follows Location.Terminal.Name, Location.Station.ID and Location.Station.Name
		/// with no null checks, so a filling missing these elements fails during conversion, not
		/// during deserialization.
		/// </summary>
		[XmlElement(ElementName = "Location", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetLocation Location { get; set; }

		[XmlElement(ElementName = "Product", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetProduct Product { get; set; }

		[XmlElement(ElementName = "Transaction", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetTransaction Transaction { get; set; }

		/// <summary>
		/// The reader groups fillings by this card's DisplayText and Description; a filling with no
		/// Card element falls into the group whose key parts are both null.
		/// </summary>
		[XmlElement(ElementName = "Card", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetCard Card { get; set; }

		/// <summary>
		/// MeterReading carries only the xsi:nil marker, so no reading value is captured.
		/// </summary>
		[XmlElement(ElementName = "MeterReading", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetMeterReading MeterReading { get; set; }

		[XmlElement(ElementName = "AuxValue", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string AuxValue { get; set; }

		[XmlAttribute(AttributeName = "ID")]
		public string ID { get; set; }
	}

	[XmlRoot(ElementName = "Fillings", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetFillings
	{
		/// <summary>
		/// XmlElement on a list maps repeated Filling elements that sit directly under Fillings,
		/// with no extra wrapper element.
		/// </summary>
		[XmlElement(ElementName = "Filling", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public List<TapNetFilling> Filling { get; set; }
	}

	[XmlRoot(ElementName = "Invoice", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetInvoice
	{
		[XmlElement(ElementName = "Customer", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetCustomer Customer { get; set; }

		/// <summary>
		/// Transactions and Volume are numeric at invoice level but kept as strings at group level.
		/// </summary>
		[XmlElement(ElementName = "Transactions", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public long Transactions { get; set; }

		[XmlElement(ElementName = "Volume", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal Volume { get; set; }

		/// <summary>
		/// AmountInclVat minus AmountExclVat gives the voucher's VAT amount; the inclusive amount
		/// is also rounded to form the voucher total.
		/// </summary>
		[XmlElement(ElementName = "AmountInclVat", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal AmountInclVat { get; set; }

		[XmlElement(ElementName = "AmountExclVat", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal AmountExclVat { get; set; }

		[XmlElement(ElementName = "Fillings", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetFillings Fillings { get; set; }

		[XmlAttribute(AttributeName = "InvoiceID")]
		public string InvoiceID { get; set; }
	}

	/// <summary>
	/// One invoice batch; the reader uses CreatedDate as the date of every voucher in the group and
	/// adds ToDate to the voucher text.
	/// </summary>
	[XmlRoot(ElementName = "InvoiceGroup", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetInvoiceGroup
	{
		[XmlElement(ElementName = "ToDate", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string ToDate { get; set; }

		[XmlElement(ElementName = "CreatedDate", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string CreatedDate { get; set; }

		[XmlElement(ElementName = "Transactions", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Transactions { get; set; }

		[XmlElement(ElementName = "Volume", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Volume { get; set; }

		[XmlElement(ElementName = "Invoices", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetInvoices Invoices { get; set; }

		/// <summary>
		/// InvoiceGroupID is prefixed with "InvoiceGroupID=" to form the SourceEntryId shared by
		/// all vouchers in the group.
		/// </summary>
		[XmlAttribute(AttributeName = "InvoiceGroupID")]
		public string InvoiceGroupID { get; set; }
	}

	/// <summary>
	/// The document root and the type the reader passes to XmlSerializer; the XmlRoot attributes on
	/// the other classes only matter when that class is the root itself.
	/// </summary>
	[XmlRoot(ElementName = "InvoiceGroups", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetInvoiceGroups
	{
		[XmlElement(ElementName = "InvoiceGroup", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public List<TapNetInvoiceGroup> InvoiceGroup { get; set; }

		/// <summary>
		/// Attributes in the xmlns namespace capture the xmlns:xsi and xmlns:xsd declarations on
		/// the root element.
		/// </summary>
		[XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
		public string Xsi { get; set; }

		[XmlAttribute(AttributeName = "xsd", Namespace = "http://www.w3.org/2000/xmlns/")]
		public string Xsd { get; set; }

		/// <summary>
		/// The unprefixed xmlns attribute is bound as a plain attribute.
		/// </summary>
		[XmlAttribute(AttributeName = "xmlns")]
		public string Xmlns { get; set; }
	}

	[XmlRoot(ElementName = "Invoices", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetInvoices
	{
		/// <summary>
		/// Repeated Invoice elements under Invoices; the reader yields one voucher for each, in
		/// document order.
		/// </summary>
		[XmlElement(ElementName = "Invoice", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public List<TapNetInvoice> Invoice { get; set; }
	}

	[XmlRoot(ElementName = "Location", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetLocation
	{
		[XmlElement(ElementName = "System", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetSystem System { get; set; }

		[XmlElement(ElementName = "Station", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetStation Station { get; set; }

		[XmlElement(ElementName = "Terminal", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetTerminal Terminal { get; set; }

		[XmlElement(ElementName = "PumpID", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string PumpID { get; set; }

		[XmlElement(ElementName = "NozzleID", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string NozzleID { get; set; }

		[XmlElement(ElementName = "Cistern", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public TapNetCistern Cistern { get; set; }
	}

	[XmlRoot(ElementName = "MeterReading", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetMeterReading
	{
		/// <summary>
		/// Bound to xsi:nil in the XML Schema instance namespace, which marks the element as
		/// explicitly empty.
		/// </summary>
		[XmlAttribute(AttributeName = "nil", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
		public string Nil { get; set; }
	}

	[XmlRoot(ElementName = "Product", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetProduct
	{
		[XmlElement(ElementName = "Name", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Name { get; set; }

		[XmlElement(ElementName = "Number", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Number { get; set; }

		/// <summary>
		/// The product ID attribute becomes the line's ProductNumber, and Name goes into the line
		/// properties.
		/// </summary>
		[XmlAttribute(AttributeName = "ID")]
		public string ID { get; set; }
	}

	[XmlRoot(ElementName = "Station", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetStation
	{
		[XmlElement(ElementName = "Name", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Name { get; set; }

		[XmlElement(ElementName = "Number", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Number { get; set; }

		/// <summary>
		/// The station ID and Name become the invoice line's department code and department name.
		/// </summary>
		[XmlAttribute(AttributeName = "ID")]
		public string ID { get; set; }
	}

	[XmlRoot(ElementName = "System", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetSystem
	{
		[XmlElement(ElementName = "Name", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Name { get; set; }

		[XmlAttribute(AttributeName = "ID")]
		public string ID { get; set; }
	}

	[XmlRoot(ElementName = "Terminal", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetTerminal
	{
		[XmlElement(ElementName = "Name", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Name { get; set; }

		[XmlElement(ElementName = "Number", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public string Number { get; set; }

		[XmlAttribute(AttributeName = "ID")]
		public string ID { get; set; }
	}

	/// <summary>
	/// Per-filling money values; all are decimal, and an element that is absent keeps its default
	/// of zero.
	/// </summary>
	[XmlRoot(ElementName = "Transaction", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
	public class TapNetTransaction
	{
		[XmlElement(ElementName = "Volume", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal Volume { get; set; }

		/// <summary>
		/// The reader adds DiscountExclVat to PriceExclVat to rebuild the price before discount,
		/// for example 10.00 + 0.50 = 10.50.
		/// </summary>
		[XmlElement(ElementName = "PriceInclVat", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal PriceInclVat { get; set; }

		[XmlElement(ElementName = "PriceExclVat", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal PriceExclVat { get; set; }

		/// <summary>
		/// The XML element is VatRate, but the property is named VatPercentage to match the invoice
		/// line field it fills.
		/// </summary>
		[XmlElement(ElementName = "VatRate", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal VatPercentage { get; set; }

		[XmlElement(ElementName = "AmountInclVat", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal AmountInclVat { get; set; }

		[XmlElement(ElementName = "AmountExclVat", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal AmountExclVat { get; set; }

		/// <summary>
		/// PumpPrice becomes the line's DefaultUnitPrice.
		/// </summary>
		[XmlElement(ElementName = "PumpPrice", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal PumpPrice { get; set; }

		/// <summary>
		/// DiscountInclVat is printed in the line text, and DiscountExclVat goes into the net unit
		/// price.
		/// </summary>
		[XmlElement(ElementName = "DiscountInclVat", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal DiscountInclVat { get; set; }

		[XmlElement(ElementName = "DiscountExclVat", Namespace = "http://www.codab.se/Invoice_20160229.xsd")]
		public decimal DiscountExclVat { get; set; }
	}
}
