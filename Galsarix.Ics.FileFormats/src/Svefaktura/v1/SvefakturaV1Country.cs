/*
 * Country element holding only its identification code as text. The code uses the SFTI aggregate
 * namespace, not the UBL basic one.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[XmlRoot(ElementName = "Country", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
	public class SvefakturaV1Country
	{
		[XmlElement(ElementName = "IdentificationCode", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
		public string? IdentificationCode { get; set; }
	}
}
