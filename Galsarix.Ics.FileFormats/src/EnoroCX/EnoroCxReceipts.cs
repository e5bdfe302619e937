/*
 * Root of a receipt document with no namespace. It carries a schema-location attribute in the XML
 * Schema instance namespace and binds a single message property.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.EnoroCX
{
	[XmlRoot("Meldinger")]
	public class EnoroCxReceipts
	{
		[XmlAttribute("noNamespaceSchemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
		public string NoNamespaceSchemaLocation { get; set; }

		[XmlElement("Melding")]
		public EnoroCxReceipt Message { get; set; }
	}
}
