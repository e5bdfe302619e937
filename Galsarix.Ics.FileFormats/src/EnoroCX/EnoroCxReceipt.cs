using System;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.EnoroCX
{
	/// <summary>
	/// Maps one message of a receipt document: its type attribute, the case number and creditor
	/// reference it refers to, a date, balance, fee, collection payment details, and a message code
	/// with text. Fee is an int, so a fractional value fails deserialization.
	/// </summary>
	public class EnoroCxReceipt
	{
		[XmlAttribute("Type")]
		public string Type { get; set; }

		[XmlElement("Saksnr")]
		public string CaseNumber { get; set; }

		[XmlElement("Kredref")]
		public string CreditReference { get; set; }

		[XmlElement("Dato")]
		public DateTime Date { get; set; }

		[XmlElement("Saldo")]
		public decimal Balance { get; set; }

		[XmlElement("Saler")]
		public int Fee { get; set; }

		[XmlElement("KidInkasso")]
		public string InvoiceCollectionKid { get; set; }

		[XmlElement("KontoInkasso")]
		public string InvoiceCollectionAccount { get; set; }

		[XmlElement("Meldingkode")]
		public string MessageCode { get; set; }

		[XmlElement("Meldingtekst")]
		public string MessageText { get; set; }
	}
}
