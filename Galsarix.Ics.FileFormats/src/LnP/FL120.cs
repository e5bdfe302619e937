/*
 * Maps a production unit export for XmlSerializer: a header plus a wrapped list of units, each
 * listing the IDs and numbers of its linked sales orders. A unit number can arrive under either of
 * two element names and is read through one combined property.
 */
using System.Xml.Serialization;
using Galsarix.Ics.Library;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.LnP
{
    /// <summary>
    /// The root name must match the incoming document character for character; otherwise
    /// XmlSerializer rejects the document with an unexpected root element.
    /// </summary>
    [XmlRoot("ProductionUniExporttData")]
    public class FL120_Root
    {
        [XmlElement(ElementName = "Header")]
        public FL1xx_Header Header { get; set; }

        [XmlArray(ElementName = "ProductionUnits")]
        [XmlArrayItem("ProductionUnitData")]
        public List<FL120_ProductionUnitData> ProductionUnits { get; set; }
    }

    public class FL120_ProductionUnitData
    {
        /// <summary>
        /// Flag is an int here, so a non-numeric Flag element makes deserialization throw.
        /// </summary>
        [XmlElement(ElementName = "Flag")]
        public int Flag { get; set; }

        [XmlElement(ElementName = "ProductionUnitID")]
        public string ProductionUnitId { get; set; }

        private string _productionUnitNo { get; set; }

        private string _priductionUnitNo { get; set; }

        /// <summary>
        /// Because IsNullable is true, a null value is written as an element marked xsi:nil. The
        /// same holds for the second element name, so writing emits both elements.
        /// </summary>
        [XmlElement(ElementName = "ProductionUnitNo", IsNullable = true)]
        public string ProductionUnitNoElement
        {
            get { return _productionUnitNo; }
            set { _productionUnitNo = value; }
        }

        [XmlElement(ElementName = "PriductionUnitNo", IsNullable = true)]
        public string PriductionUnitNoElement
        {
            get { return _priductionUnitNo; }
            set { _priductionUnitNo = value; }
        }

        /// <summary>
        /// Prefers ProductionUnitNo and falls back to the misspelled PriductionUnitNo. Both fields
        /// are private and are filled through the public element properties above, since
        /// XmlSerializer maps only public members.
        /// </summary>
        [XmlIgnore]
        public string ProductionUnitNo => _productionUnitNo.GetValueOrDefault(_priductionUnitNo);

        [XmlArray(ElementName = "SalesOrders")]
        [XmlArrayItem("SalesOrderData")]
        public List<FL120_SalesOrderData> SalesOrders { get; set; }
    }

    public class FL120_SalesOrderData
    {
        [XmlElement(ElementName = "SalesOrderID")]
        public string SalesOrderId { get; set; }

        [XmlElement(ElementName = "SalesOrderNo")]
        public string SalesOrderNo { get; set; }
    }
}
