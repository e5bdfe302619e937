/*
 * Base price of an item. The amount is not a number here but a nested SvefakturaV1PriceAmount
 * object.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[XmlRoot(ElementName = "BasePrice", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
	public class SvefakturaV1BasePrice
	{
		[XmlElement(ElementName = "PriceAmount", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
		public SvefakturaV1PriceAmount? PriceAmount { get; set; }
	}
}
