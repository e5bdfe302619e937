/*
 * Company identifier element. The scheme comes from the identificationSchemeID attribute and the
 * identifier itself from the element text.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[XmlRoot(ElementName = "CompanyID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
	public class SvefakturaV1CompanyID
	{
		[XmlAttribute(AttributeName = "identificationSchemeID")]
		public string? IdentificationSchemeID { get; set; }

		[XmlText]
		public string? Text { get; set; }
	}
}
