/*
 * Delivery element with a nested delivery address and the actual delivery time.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[XmlRoot(ElementName = "Delivery", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
	public class SvefakturaV1Delivery
	{
		[XmlElement(ElementName = "DeliveryAddress", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
		public SvefakturaV1Address? DeliveryAddress { get; set; }

		/// <summary>
		/// Stored as raw text, so callers must parse the date-time themselves.
		/// </summary>
		[XmlElement(ElementName = "ActualDeliveryDateTime", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
		public string? ActualDeliveryDateTime { get; set; }
	}
}
