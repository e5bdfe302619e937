/*
 * XmlSerializer mapping of a postal address element; each property binds to one Norwegian-named
 * child element.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.EnoroCX
{
	public class EnoroCxAddress
	{
		[XmlElement("Adresse1")]
		public string Adress1 { get; set; }

		[XmlElement("Adresse2")]
		public string Adress2 { get; set; }

		[XmlElement("Postnr")]
		public string PostalCode { get; set; }

		[XmlElement("Poststad")]
		public string PostalArea { get; set; }

		[XmlElement("Landkode")]
		public string CountryCode { get; set; }
	}
}
