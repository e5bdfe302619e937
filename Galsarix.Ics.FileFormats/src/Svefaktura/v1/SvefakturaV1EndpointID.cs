using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	/// <summary>
	/// Lives in the InExchange namespace. Scheme and agency come from attributes, the identifier
	/// from element text.
	/// </summary>
	[XmlRoot(ElementName = "EndpointID", Namespace = "InExchange:Svefaktura:1:0")]
	public class SvefakturaV1EndpointID
	{
		[XmlAttribute(AttributeName = "identificationSchemeID")]
		public string? IdentificationSchemeID { get; set; }

		[XmlAttribute(AttributeName = "identificationSchemeAgencyName")]
		public string? IdentificationSchemeAgencyName { get; set; }

		[XmlAttribute(AttributeName = "xmlns")]
		public string? Xmlns { get; set; }

		[XmlText]
		public string? Text { get; set; }

		[XmlAttribute(AttributeName = "identificationSchemeAgencyID")]
		public string? IdentificationSchemeAgencyID { get; set; }
	}
}
