using System;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.EnoroCX
{
	/// <summary>
	/// Invoice element of a case. Appendices binds repeated elements directly under the invoice,
	/// with no wrapper. The DateTime and decimal properties are not nullable, so their elements
	/// must hold XML-schema-formatted values or deserialization fails. The sign of ClaimSum later
	/// decides between invoice and credit note.
	/// </summary>
	public class EnoroCxInvoice
	{
		[XmlElement("Oppdragstype")]
		public string AssignmentType { get; set; }

		[XmlElement("Underbilag")]
		public EnoroCxInvoiceAppendix[] Appendices { get; set; }

		[XmlElement("Betalingsfrist")]
		public DateTime PaymentDeadline { get; set; }

		[XmlElement("Fakturadato")]
		public DateTime InvoiceDate { get; set; }

		[XmlElement("FakturaNr")]
		public string InvoiceNumber { get; set; }

		[XmlElement("KravSum")]
		public decimal ClaimSum { get; set; }

		[XmlElement("KravRestSum")]
		public decimal ClaimRestSum { get; set; }

		[XmlElement("ValutaKode")]
		public string CurrencyCode { get; set; }

		[XmlElement("Kid")]
		public string Kid { get; set; }

		[XmlElement("Stengerett")]
		public string BarringRight { get; set; }
	}
}
