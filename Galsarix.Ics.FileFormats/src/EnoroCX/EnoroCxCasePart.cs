/*
 * One party of a case, used for both the creditor and the debtor. IsCompany comes from an
 * attribute, so if the attribute is absent it stays false, and the reader then marks the debtor as
 * a private person.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.EnoroCX
{
	public class EnoroCxCasePart
	{
		[XmlAttribute("ErForetak")]
		public bool IsCompany { get; set; }

		[XmlElement("Kundenr")]
		public string CustomerNumber { get; set; }

		[XmlElement("Namn")]
		public string Name { get; set; }

		[XmlElement("OrgNr")]
		public string OrganisationNumber { get; set; }

		[XmlElement("Adresse")]
		public EnoroCxAddress Adress { get; set; }

		[XmlElement("TelefonNr")]
		public string PhoneNumber { get; set; }

		[XmlElement("Epost")]
		public string Email { get; set; }

		[XmlElement("Internett")]
		public string Internet { get; set; }
	}
}
