/*
 * Maps an invoice export for XmlSerializer as a four-level tree: one invoice, its delivery notes,
 * their sales orders, and each order's line items. Identifiers and dates stay as text. Line item
 * prices are nullable decimals, and quantity is parsed on demand from its raw string.
 */
using System.Xml.Serialization;
using Galsarix.Ics.Library;
using System.Collections.Generic;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.LnP
{
    [XmlRoot("InvoiceExportData")]
    public class FL130_Root
    {
        [XmlElement(ElementName = "Header")]
        public FL1xx_Header Header { get; set; }

        /// <summary>
        /// Unlike the FL110 and FL120 roots, this root carries one Invoice element rather than a
        /// wrapped list.
        /// </summary>
        [XmlElement(ElementName = "Invoice")]
        public FL130_Invoice Invoice { get; set; }
    }

    /// <summary>
    /// XmlRoot here and on the nested classes applies only when a type is serialized on its own.
    /// Inside the tree, the XmlElement and XmlArrayItem names on the parent decide the element
    /// names.
    /// </summary>
    [XmlRoot(ElementName = "Invoice")]
    public class FL130_Invoice
    {
        [XmlElement(ElementName = "PlantID")]
        public string PlantId { get; set; }

        [XmlElement(ElementName = "InvoiceID")]
        public string InvoiceId { get; set; }

        [XmlElement(ElementName = "InvoiceNo")]
        public string InvoiceNo { get; set; }

        [XmlElement(ElementName = "InvoiceDate")]
        public string InvoiceDate { get; set; }

        [XmlArray(ElementName = "DeliveryNotes")]
        [XmlArrayItem(ElementName ="DeliveryNoteData")]
        public List<FL130_DeliveryNoteData> DeliveryNotes { get; set; }
    }

    [XmlRoot(ElementName = "DeliveryNoteData")]
    public class FL130_DeliveryNoteData
    {
        [XmlElement(ElementName = "DeliveryNoteID")]
        public string DeliveryNoteId { get; set; }

        [XmlElement(ElementName = "DeliveryNoteNo")]
        public string DeliveryNoteNo { get; set; }

        [XmlArray(ElementName = "SalesOrders")]
        [XmlArrayItem(ElementName = "SalesOrderData")]
        public List<FL130_SalesOrderData> SalesOrders { get; set; }
    }

    [XmlRoot(ElementName = "SalesOrderData")]
    public class FL130_SalesOrderData
    {
        [XmlElement(ElementName = "SalesOrderID")]
        public string SalesOrderId { get; set; }

        [XmlElement(ElementName = "SalesOrderNo")]
        public string SalesOrderNo { get; set; }

        [XmlElement(ElementName = "LPONo")]
        public string LPONo { get; set; }

        [XmlArray(ElementName = "LineItems")]
        [XmlArrayItem(ElementName = "LineItemData")]
        public List<FL130_LineItemData> LineItems { get; set; }
    }

    public class FL130_LineItemData
    {
        /// <summary>
        /// Line numbers and product IDs are strings here, unlike the long fields of FL110, so
        /// non-numeric values load without error.
        /// </summary>
        [XmlElement(ElementName = "LineItemNo")]
        public string LineItemNo { get; set; }

        [XmlElement(ElementName = "ProductID")]
        public string ProductId { get; set; }

        [XmlElement(ElementName = "ProductCode")]
        public string ProductCode { get; set; }

        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }

        [XmlElement(ElementName = "Quantity", IsNullable = true)]
        public string QuantityString { get; set; }

        /// <summary>
        /// Parses the raw text with the invariant culture, independent of the machine culture, and
        /// gives 0 when ToDecimalNullable yields null. Being XmlIgnore and get-only, it is never
        /// written.
        /// </summary>
        [XmlIgnore]
        public decimal Quantity
        {
            get { return QuantityString.ToDecimalNullable(CultureInfo.InvariantCulture).GetValueOrDefault(0); }
        }

        [XmlElement(ElementName = "Unit")]
        public string Unit { get; set; }

        /// <summary>
        /// A nil or missing element leaves null. Because IsNullable is true, writing null emits an
        /// xsi:nil element.
        /// </summary>
        [XmlElement(ElementName = "UnitPrice", IsNullable = true)]
        public decimal? UnitPrice { get; set; }

        [XmlElement(ElementName = "PurchasePrice", IsNullable = true)]
        public decimal? PurchasePrice { get; set; }
    }
}
