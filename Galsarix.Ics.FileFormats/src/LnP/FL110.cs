/*
 * Maps a sales order export document for XmlSerializer. The root holds one shared header and a
 * wrapped list of orders, and each order carries an optional delivery address and a wrapped list
 * of line items. Only the ElementName values decide the XML names, so several properties read
 * elements with other names, and those strings must stay exactly as written.
 */
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.LnP
{
    [XmlRoot("SalesOrderExportData")]
    public class FL110_Root
    {
        [XmlElement(ElementName = "Header")]
        public FL1xx_Header Header { get; set; }

        /// <summary>
        /// Elements nest as SalesOrders/SalesOrderData. A document without a SalesOrders element
        /// leaves this list null rather than empty.
        /// </summary>
        [XmlArray(ElementName = "SalesOrders")]
        [XmlArrayItem(ElementName = "SalesOrderData")]
        public List<FL110_SalesOrderData> SalesOrders { get; set; }
    }

    public class FL110_DeliveryAdress
    {
        [XmlElement(ElementName = "ContactPerson")]
        public string ContactPerson { get; set; }

        /// <summary>
        /// Required comes from DataAnnotations and is checked only by a validator, not by
        /// XmlSerializer. IsNullable false means a null value is left out on writing instead of
        /// being written as a nil element.
        /// </summary>
        [Required]
        [XmlElement(ElementName = "AdressLine1", IsNullable = false)]
        public string AddressLine1 { get; set; }

        [XmlElement(ElementName = "AdressLine2")]
        public string AddressLine2 { get; set; }

        [XmlElement(ElementName = "AdressLine3")]
        public string AddressLine3 { get; set; }

        [XmlElement(ElementName = "Street")]
        public string Street { get; set; }
        
        [Required]
        [XmlElement(ElementName = "Country", IsNullable = false)]
        public string Country { get; set; }

        [XmlElement(ElementName = "Zip")]
        public string Zip { get; set; }

        [XmlElement(ElementName = "City")]
        public string City { get; set; }

        [XmlElement(ElementName = "LPONo")]
        public string LPONo { get; set; }
    }

    public class FL110_LineItemData
    {
        /// <summary>
        /// Value-type properties such as this keep 0 when their element is absent, so a missing
        /// number reads as 0.
        /// </summary>
        [Required]
        [XmlElement(ElementName = "LineItemNo", IsNullable = false)]
        public long LineItemNo { get; set; }

        [Required]
        [XmlElement(ElementName = "ProductID", IsNullable = false)]
        public long ProductID { get; set; }

        [Required]
        [XmlElement(ElementName = "ProductCode", IsNullable = false)]
        public string ProductCode { get; set; }

        [XmlElement(ElementName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Quantity stays raw text in this format, and no numeric parsing happens on reading.
        /// </summary>
        [XmlElement(ElementName = "Quantity")]
        public string QuantityString { get; set; }

        [Required]
        [XmlElement(ElementName = "Unit", IsNullable = false)]
        public string Unit { get; set; }

        [XmlElement(ElementName = "UnitPrice")]
        public decimal UnitPrice { get; set; }

        [XmlElement(ElementName = "PurchasePrice")]
        public decimal PurchasePrice { get; set; }
    }

    public class FL110_SalesOrderData
    {
        [XmlElement(ElementName = "PlantID")]
        public string PlantId { get; set; }

        [Required]
        [XmlElement(ElementName = "SalesOrderID")]
        public long SalesOrderId { get; set; }

        [Required]
        [XmlElement(ElementName = "SalesOrderNo", IsNullable = false)]
        public string SalesOrderNo { get; set; }

        /// <summary>
        /// The element is CustomNo although the property is DebtorNumber. Likewise ScheduleNo,
        /// Creator and Turnover below map to properties with other names.
        /// </summary>
        [Required]
        [XmlElement(ElementName = "CustomNo", IsNullable = false)]
        public string DebtorNumber { get; set; }

        [Required]
        [XmlElement(ElementName = "ScheduleNo", IsNullable = false)]
        public string ScheduleNumber { get; set; }

        /// <summary>
        /// Dates are kept as strings, so no format or culture check is made on reading.
        /// </summary>
        [XmlElement(ElementName = "OrderDate")]
        public string OrderDate { get; set; }

        [Required]
        [XmlElement(ElementName = "DeliveryDate", IsNullable = false)]
        public string DeliveryDate { get; set; }

        [XmlElement(ElementName = "Creator")]
        public string CreatorInitals { get; set; }

        [Required]
        [XmlElement(ElementName = "Turnover")]
        public string TurnoverDetails { get; set; }

        [XmlElement(ElementName = "DeliveryAdress")]
        public FL110_DeliveryAdress DeliveryAdress { get; set; }

        [XmlArray(ElementName = "LineItems")]
        [XmlArrayItem(ElementName = "LineItemData")]
        public List<FL110_LineItemData> LineItems { get; set; }
    }
}
