/*
 * Describes the XML shape of an invoice document for System.Xml.Serialization, with Invoice as the
 * root and the other classes as nested elements. Every element is bound to one shared namespace,
 * so an element with another name or namespace is not mapped and its property keeps its default.
 * The serializer writes elements in declaration order, so reordering properties changes the
 * output. No member computes or cross-checks values, so every total stays exactly as the document
 * gives it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VismaXmlDocument
{
	/// <summary>
	/// A party element whose fields are all strings, so values such as PostCode or CompanyNo come
	/// through as written, with leading zeros and spaces kept and no format check.
	/// </summary>
	[XmlRoot(ElementName = "DeliveryParty", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
	public class DeliveryParty
	{
		[XmlElement(ElementName = "ID", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string ID { get; set; }

		[XmlElement(ElementName = "Name", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string Name { get; set; }

		[XmlElement(ElementName = "Address1", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string Address1 { get; set; }

		[XmlElement(ElementName = "PostCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string PostCode { get; set; }

		[XmlElement(ElementName = "PostOffice", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string PostOffice { get; set; }

		[XmlElement(ElementName = "Country", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string Country { get; set; }

		[XmlElement(ElementName = "CountryCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string CountryCode { get; set; }

		[XmlElement(ElementName = "CompanyNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string CompanyNo { get; set; }

		[XmlElement(ElementName = "EmailAddress", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string EmailAddress { get; set; }

		[XmlElement(ElementName = "Phone", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string Phone { get; set; }
	}

	/// <summary>
	/// A smaller party element with the same string-only handling. Its ID, Name, Country and
	/// CountryCode share element names with DeliveryParty but are matched separately under their
	/// own parent element.
	/// </summary>
	[XmlRoot(ElementName = "ShipFrom", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
	public class ShipFrom
	{
		[XmlElement(ElementName = "ID", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string ID { get; set; }

		[XmlElement(ElementName = "Name", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string Name { get; set; }

		[XmlElement(ElementName = "Country", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string Country { get; set; }

		[XmlElement(ElementName = "CountryCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string CountryCode { get; set; }
	}

	/// <summary>
	/// The decimal properties are value types, so an absent element reads as 0 and is still written
	/// back as 0. An empty element, or a comma decimal such as 1,5, fails to parse because the
	/// serializer expects schema number text like 1.5.
	/// </summary>
	[XmlRoot(ElementName = "Item", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
	public class Item
	{
		[XmlElement(ElementName = "SuppliersArticleNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string SuppliersArticleNo { get; set; }

		[XmlElement(ElementName = "SuppliersDescription", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string SuppliersDescription { get; set; }

		[XmlElement(ElementName = "Department", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public Department Department { get; set; }

		[XmlElement(ElementName = "Employee", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string Employee { get; set; }

		[XmlElement(ElementName = "UnitText", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string UnitText { get; set; }

		/// <summary>
		/// Nothing ties the unit factor, quantities and prices together. For example,
		/// UnitQtyDelivered 3 and UnitNetPrice 10 do not force NetAmount to 30.
		/// </summary>
		[XmlElement(ElementName = "UnitFactor", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal UnitFactor { get; set; }

		[XmlElement(ElementName = "UnitQtyOrdered", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal UnitQtyOrdered { get; set; }

		[XmlElement(ElementName = "UnitQtyDelivered", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal UnitQtyDelivered { get; set; }

		[XmlElement(ElementName = "UnitQtyRemainder", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal UnitQtyRemainder { get; set; }

		[XmlElement(ElementName = "UnitGrossPrice", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal UnitGrossPrice { get; set; }

		[XmlElement(ElementName = "UnitNetPrice", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal UnitNetPrice { get; set; }

		[XmlElement(ElementName = "AmountType", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string AmountType { get; set; }

		[XmlElement(ElementName = "GrossAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal GrossAmount { get; set; }

		[XmlElement(ElementName = "NetAmountExclDuty", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal NetAmountExclDuty { get; set; }

		[XmlElement(ElementName = "NetAmountInclDuty", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal NetAmountInclDuty { get; set; }

		[XmlElement(ElementName = "LineRoundingAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal LineRoundingAmount { get; set; }

		[XmlElement(ElementName = "NetAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal NetAmount { get; set; }

		[XmlElement(ElementName = "AmountInclVAT", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal AmountInclVAT { get; set; }

		[XmlElement(ElementName = "VAT", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public VAT VAT { get; set; }
	}

	/// <summary>
	/// One line entry. The line numbers and Text stay strings, while the Item element carries the
	/// numeric values, and a missing Item element leaves that property null.
	/// </summary>
	[XmlRoot(ElementName = "DetailLine", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
	public class DetailLine
	{
		/// <summary>
		/// Because line numbers are strings, 001 and 1 are distinct values and keep their padding
		/// on a round trip.
		/// </summary>
		[XmlElement(ElementName = "InvoiceDetailLineNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string InvoiceDetailLineNo { get; set; }

		[XmlElement(ElementName = "SuppliersOrderLineNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string SuppliersOrderLineNo { get; set; }

		[XmlElement(ElementName = "Item", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public Item Item { get; set; }

		[XmlElement(ElementName = "Text", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string Text { get; set; }
	}

	/// <summary>
	/// Because the list uses XmlElement instead of XmlArray, each DetailLine sits directly inside
	/// DetailLines with no extra wrapper. For example, three DetailLine elements yield three list
	/// entries in document order.
	/// </summary>
	[XmlRoot(ElementName = "DetailLines", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
	public class DetailLines
	{
		[XmlElement(ElementName = "DetailLine", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public List<DetailLine> DetailLine { get; set; }
	}

	/// <summary>
	/// An order-level block with its own totals and parties. Its totals share element names with
	/// the Invoice totals, but the serializer matches each one under its parent, so
	/// OrderInfo.TotalGoods and Invoice.TotalGoods are read independently.
	/// </summary>
	[XmlRoot(ElementName = "OrderInfo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
	public class OrderInfo
	{
		/// <summary>
		/// Parsed as an int, so text like 00123 reads as 123 and is written back as 123, and a
		/// non-numeric value fails the whole read.
		/// </summary>
		[XmlElement(ElementName = "SuppliersOrderNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public int SuppliersOrderNo { get; set; }

		/// <summary>
		/// Read as schema date/time text. An absent element leaves DateTime.MinValue, which is then
		/// written out like any real date.
		/// </summary>
		[XmlElement(ElementName = "OrderDate", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public DateTime OrderDate { get; set; }

		[XmlElement(ElementName = "DeliveryDate", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public DateTime DeliveryDate { get; set; }

		[XmlElement(ElementName = "Department", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public Department Department { get; set; }

		[XmlElement(ElementName = "TotalGoodsGross", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalGoodsGross { get; set; }

		[XmlElement(ElementName = "TotalGoodsExclDuty", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalGoodsExclDuty { get; set; }

		[XmlElement(ElementName = "TotalGoodsInclDuty", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalGoodsInclDuty { get; set; }

		[XmlElement(ElementName = "TotalGoods", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalGoods { get; set; }

		[XmlElement(ElementName = "TotalAmountExclVAT", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalAmountExclVAT { get; set; }

		[XmlElement(ElementName = "TotalVATAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalVATAmount { get; set; }

		[XmlElement(ElementName = "TotalVATBasisAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalVATBasisAmount { get; set; }

		[XmlElement(ElementName = "TotalVATFreeAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalVATFreeAmount { get; set; }

		[XmlElement(ElementName = "TotalAmountInclVAT", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalAmountInclVAT { get; set; }

		[XmlElement(ElementName = "Buyer", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public Buyer Buyer { get; set; }

		[XmlElement(ElementName = "DeliveryParty", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public DeliveryParty DeliveryParty { get; set; }

		[XmlElement(ElementName = "ShipFrom", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public ShipFrom ShipFrom { get; set; }

		/// <summary>
		/// The line details nest under OrderInfo, so each order block carries its own DetailLines
		/// wrapper and count.
		/// </summary>
		[XmlElement(ElementName = "DetailLines", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public DetailLines DetailLines { get; set; }

		/// <summary>
		/// This count is taken from the document as given and is never compared with the number of
		/// DetailLine entries.
		/// </summary>
		[XmlElement(ElementName = "DetailLineCount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public int DetailLineCount { get; set; }

		[XmlElement(ElementName = "DetailLinesTotalQuantity", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal DetailLinesTotalQuantity { get; set; }
	}

	/// <summary>
	/// The root type. A serializer built for it expects a root named Invoice in the shared
	/// namespace, and any other root fails deserialization. Like every class here, it relies on the
	/// implicit public parameterless constructor and public setters, so adding only a parameterized
	/// constructor would stop the serializer from creating instances.
	/// </summary>
	[XmlRoot(ElementName = "Invoice", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
	public class Invoice
	{
		/// <summary>
		/// A long, unlike the string UniqueID, so leading zeros are lost on a round trip and a
		/// value above Int64.MaxValue fails to parse.
		/// </summary>
		[XmlElement(ElementName = "InvoiceNumber", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public long InvoiceNumber { get; set; }

		/// <summary>
		/// Expects schema boolean text: true, false, 1 or 0. Capitalised True is rejected when
		/// reading.
		/// </summary>
		[XmlElement(ElementName = "CreditNote", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public bool CreditNote { get; set; }

		[XmlElement(ElementName = "UniqueID", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string UniqueID { get; set; }

		[XmlElement(ElementName = "ContraEntryNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string ContraEntryNo { get; set; }

		[XmlElement(ElementName = "MediaType", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string MediaType { get; set; }

		[XmlElement(ElementName = "PrintInfo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public PrintInfo PrintInfo { get; set; }

		[XmlElement(ElementName = "CID", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string CID { get; set; }

		[XmlElement(ElementName = "InvoiceDate", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public DateTime InvoiceDate { get; set; }

		[XmlElement(ElementName = "PaymentDate", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public DateTime PaymentDate { get; set; }

		[XmlElement(ElementName = "PaymentTerms", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string PaymentTerms { get; set; }

		[XmlElement(ElementName = "Department", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public Department Department { get; set; }

		/// <summary>
		/// These invoice-level totals are independent values. Nothing checks, for example, that
		/// TotalAmountInclVAT equals TotalAmountExclVAT plus TotalVATAmount.
		/// </summary>
		[XmlElement(ElementName = "TotalGoodsGross", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalGoodsGross { get; set; }

		[XmlElement(ElementName = "TotalGoodsExclDuty", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalGoodsExclDuty { get; set; }

		[XmlElement(ElementName = "TotalGoodsInclDuty", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalGoodsInclDuty { get; set; }

		[XmlElement(ElementName = "TotalGoods", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalGoods { get; set; }

		[XmlElement(ElementName = "TotalFreight", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalFreight { get; set; }

		[XmlElement(ElementName = "TotalAmountExclVAT", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalAmountExclVAT { get; set; }

		[XmlElement(ElementName = "TotalVATAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalVATAmount { get; set; }

		[XmlElement(ElementName = "TotalVATBasisAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalVATBasisAmount { get; set; }

		[XmlElement(ElementName = "TotalVATFreeAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalVATFreeAmount { get; set; }

		[XmlElement(ElementName = "TotalAmountInclVAT", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal TotalAmountInclVAT { get; set; }

		[XmlElement(ElementName = "RoundingAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal RoundingAmount { get; set; }

		[XmlElement(ElementName = "InvoiceTotalAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal InvoiceTotalAmount { get; set; }

		[XmlElement(ElementName = "PayableAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal PayableAmount { get; set; }

		[XmlElement(ElementName = "InvoiceTotalAmountChecksum", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public decimal InvoiceTotalAmountChecksum { get; set; }

		/// <summary>
		/// Kept as text, so a rate in any notation passes through without numeric parsing.
		/// </summary>
		[XmlElement(ElementName = "MoraInterestRate", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string MoraInterestRate { get; set; }

		[XmlElement(ElementName = "VAT", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public VAT VAT { get; set; }

		[XmlElement(ElementName = "Currency", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public Currency Currency { get; set; }

		[XmlElement(ElementName = "Supplier", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public Supplier Supplier { get; set; }

		[XmlElement(ElementName = "Invoicee", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public Invoicee Invoicee { get; set; }

		[XmlElement(ElementName = "Factor", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public Factor Factor { get; set; }

		[XmlElement(ElementName = "InvoiceDocuments", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public InvoiceDocuments InvoiceDocuments { get; set; }

		[XmlElement(ElementName = "OrderInfo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public OrderInfo OrderInfo { get; set; }

		[XmlElement(ElementName = "InvoiceLineCount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public int InvoiceLineCount { get; set; }

		/// <summary>
		/// A string here, while OrderInfo's DetailLinesTotalQuantity is a decimal, so this total is
		/// carried verbatim and never parsed.
		/// </summary>
		[XmlElement(ElementName = "InvoiceLinesTotalQuantity", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
		public string InvoiceLinesTotalQuantity { get; set; }

		/// <summary>
		/// Bound to the reserved namespace for xmlns declarations, so this property and Inv map to
		/// the xmlns:xsi and xmlns:inv attributes on the root rather than to ordinary data
		/// attributes.
		/// </summary>
		[XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
		public string Xsi { get; set; }

		[XmlAttribute(AttributeName = "inv", Namespace = "http://www.w3.org/2000/xmlns/")]
		public string Inv { get; set; }

		/// <summary>
		/// Maps the xsi:schemaLocation attribute, which is qualified with the XML Schema instance
		/// namespace.
		/// </summary>
		[XmlAttribute(AttributeName = "schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
		public string SchemaLocation { get; set; }

		/// <summary>
		/// This and the attributes below are unqualified attributes on the root element, so a
		/// prefixed attribute with the same local name does not map to them.
		/// </summary>
		[XmlAttribute(AttributeName = "format")]
		public string Format { get; set; }

		[XmlAttribute(AttributeName = "version")]
		public string Version { get; set; }

		[XmlAttribute(AttributeName = "provider")]
		public string Provider { get; set; }

		[XmlAttribute(AttributeName = "software")]
		public string Software { get; set; }
	}
}
