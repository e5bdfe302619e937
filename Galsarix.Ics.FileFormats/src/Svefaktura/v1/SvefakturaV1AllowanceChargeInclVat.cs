/*
 * Holds the charge indicator of an allowance or charge element in the InExchange namespace. The
 * indicator is kept as a raw, unparsed string.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[XmlRoot(ElementName = "AllowanceChargeInclVat", Namespace = "InExchange:Svefaktura:1:0")]
	public class SvefakturaV1AllowanceChargeInclVat
	{
		[XmlElement(ElementName = "ChargeIndicator", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
		public string? ChargeIndicator { get; set; }

		/// <summary>
		/// A literal xmlns attribute, captured as an ordinary string property.
		/// </summary>
		[XmlAttribute(AttributeName = "xmlns")]
		public string? Xmlns { get; set; }
	}
}
