/*
 * Buyer party element whose only content is a nested Party element, both in the SFTI
 * aggregate-components namespace.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[XmlRoot(ElementName = "BuyerParty", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
	public class SvefakturaV1BuyerParty
	{
		[XmlElement(ElementName = "Party", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
		public SvefakturaV1Party? Party { get; set; }
	}
}
