/*
 * Holds one cost unit under the CostUnit element. It has a number, twelve organisation unit slots,
 * a name and postal address, a customer number, a status, and planned and actual start and end
 * dates. Every field is a plain string, so no parsing or checking of dates or codes happens here.
 * A null field is left out when serializing.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness {
	[System.Xml.Serialization.XmlRootAttribute("CostUnit")]
	public class VitariConnectCostUnit {
		
		/// <summary>
		/// CostUnitNumber is a string like the rest, so leading zeros and other formatting pass
		/// through serialization unchanged.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("CostUnitNumber")]
		public string CostUnitNumber { get; set; }

		/// <summary>
		/// OrgUnit1 to OrgUnit12 are twelve separate properties rather than a collection, so code
		/// that walks them must name each one. The cost unit filter in this document targets only
		/// OrgUnit1.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("OrgUnit1")]
		public string OrgUnit1 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit2")]
		public string OrgUnit2 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit3")]
		public string OrgUnit3 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit4")]
		public string OrgUnit4 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit5")]
		public string OrgUnit5 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit6")]
		public string OrgUnit6 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit7")]
		public string OrgUnit7 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit8")]
		public string OrgUnit8 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit9")]
		public string OrgUnit9 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit10")]
		public string OrgUnit10 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit11")]
		public string OrgUnit11 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("OrgUnit12")]
		public string OrgUnit12 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// The four address lines, post code and postal area are independent strings, with no
		/// length or format limits enforced here.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("AddressLine1")]
		public string AddressLine1 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("AddressLine2")]
		public string AddressLine2 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("AddressLine3")]
		public string AddressLine3 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("AddressLine4")]
		public string AddressLine4 { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("PostCode")]
		public string PostCode { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("PostalArea")]
		public string PostalArea { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("CustomerNo")]
		public string CustomerNo { get; set; }

		/// <summary>
		/// Status is free text in this class, and its allowed values are not checked.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("Status")]
		public string Status { get; set; }

		/// <summary>
		/// Planned and actual dates are kept as text, so comparing or sorting them requires the
		/// caller to parse them first.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("PlannedStartDate")]
		public string PlannedStartDate { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("PlannedEndDate")]
		public string PlannedEndDate { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("ActualStartDate")]
		public string ActualStartDate { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("ActualEndDate")]
		public string ActualEndDate { get; set; }
		
	}



}
