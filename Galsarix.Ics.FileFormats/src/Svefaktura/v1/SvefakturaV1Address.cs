/*
 * Maps a postal address element for XmlSerializer. Street, city and postal zone are plain text
 * elements in the UBL basic-components namespace, while the country is a nested aggregate.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[XmlRoot(ElementName = "Address", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
	public class SvefakturaV1Address
	{
		[XmlElement(ElementName = "StreetName", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
		public string? StreetName { get; set; }

		[XmlElement(ElementName = "CityName", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
		public string? CityName { get; set; }

		[XmlElement(ElementName = "PostalZone", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
		public string? PostalZone { get; set; }

		/// <summary>
		/// Country is an object rather than a string, so its code sits one element deeper.
		/// </summary>
		[XmlElement(ElementName = "Country", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
		public SvefakturaV1Country? Country { get; set; }
	}
}
