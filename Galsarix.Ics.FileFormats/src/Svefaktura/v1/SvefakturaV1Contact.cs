/*
 * Contact details element with telephone, e-mail and name as optional strings in the UBL
 * basic-components namespace. Absent elements stay null.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[XmlRoot(ElementName = "Contact", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
	public class SvefakturaV1Contact
	{
		/// <summary>
		/// Kept as free text; nothing here checks the number format.
		/// </summary>
		[XmlElement(ElementName = "Telephone", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
		public string? Telephone { get; set; }

		[XmlElement(ElementName = "ElectronicMail", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
		public string? ElectronicMail { get; set; }

		[XmlElement(ElementName = "Name", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
		public string? Name { get; set; }
	}
}
