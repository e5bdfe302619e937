using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	/// <summary>
	/// Identifier text in the InExchange namespace.
	/// </summary>
	[XmlRoot(ElementName = "ExtendedID", Namespace = "InExchange:Svefaktura:1:0")]
	public class SvefakturaV1ExtendedID
	{
		[XmlAttribute(AttributeName = "xmlns")]
		public string? Xmlns { get; set; }

		[XmlText]
		public string? Text { get; set; }
	}
}
