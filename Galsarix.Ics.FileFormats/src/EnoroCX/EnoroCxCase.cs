/*
 * Maps one case element of a batch: the invoice, the debtor party and the creditor fields. A
 * non-numeric CreditorNumber makes deserialization fail.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.EnoroCX
{
	public class EnoroCxCase
	{
		[XmlElement("Faktura")]
		public EnoroCxInvoice Invoice { get; set; }

		[XmlElement("Debitor")]
		public EnoroCxCasePart Debitor { get; set; }

		[XmlElement("Kredref")]
		public string CreditReference { get; set; }

		[XmlElement("KreditorNr")]
		public int CreditorNumber { get; set; }

		[XmlElement("Kundetype")]
		public string CustomerType { get; set; }
	}
}
