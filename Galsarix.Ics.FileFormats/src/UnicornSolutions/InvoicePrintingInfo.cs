/*
 * Adds an order date after the inherited PID and CID elements, at element order 2.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    public class InvoicePrintingInfo : UnicornDataIdentifier
    {
        /// <summary>
        /// Invoice order date 
        /// </summary>
        [XmlElement(Order = 2, ElementName = "IOrderDate")]
        public string InvoiceOrderDate { get; set; }
    }
}
