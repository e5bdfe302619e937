/*
 * Describes one posting line inside a batch. Each field is written as a child element of the same
 * name, except Cid, which is written as CID. All values are strings, so amounts, rates and dates
 * go out exactly as the caller formatted them. A null field is left out of the XML.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness{
	[System.Xml.Serialization.XmlRootAttribute("BatchLine")]
	public class VitariConnectBatchLine 
    {
		/// <summary>
		/// BatchNo appears on each line as well as in the head, and nothing in this class checks
		/// that the two agree.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("BatchNo")]
		public string BatchNo { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("LineNo")]
		public string LineNo { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("VoucherNo")]
		public string VoucherNo { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("VoucherDate")]
		public string VoucherDate { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("VoucherType")]
		public string VoucherType { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("ValueDate")]
		public string ValueDate { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("Text")]
		public string Text { get; set; }

		/// <summary>
		/// Debit and credit each take an account type, an account number and a tax code, so one
		/// line can name both sides of a posting.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("DebitAccountType")]
		public string DebitAccountType { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("DebitAccountNo")]
		public string DebitAccountNo { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("DebitTaxCode")]
		public string DebitTaxCode { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("CreditAccountType")]
		public string CreditAccountType { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("CreditAccountNo")]
		public string CreditAccountNo { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("CreditTaxCode")]
		public string CreditTaxCode { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("CurrencyNo")]
		public string CurrencyNo { get; set; }

		/// <summary>
		/// ExchangeRate, AmountInCurrency and AmountDomestic are independent strings here. No
		/// conversion or consistency check between them happens in this class.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("ExchangeRate")]
		public string ExchangeRate { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("AmountInCurrency")]
		public string AmountInCurrency { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("AmountDomestic")]
		public string AmountDomestic { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("InvoiceNo")]
		public string InvoiceNo { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("CrossReference")]
		public string CrossReference { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("DueDate")]
		public string DueDate { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("ExternalReference1")]
		public string ExternalReference1 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit1")]
		public string OrgUnit1 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit2")]
		public string OrgUnit2 { get; set; }

		/// <summary>
		/// The property is named Cid but the element name stays CID, so renaming the property does
		/// not change the XML.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("CID")]
		public string Cid { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("WebPage")]
		public string WebPage { get; set; }
		
	}
}
