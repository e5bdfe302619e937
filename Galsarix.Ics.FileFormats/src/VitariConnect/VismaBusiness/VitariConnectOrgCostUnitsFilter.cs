/*
 * Builds the filter for cost unit queries. OrgUnit1 is written as an element whose Value1,
 * Operator and Compare values appear as XML attributes rather than child elements.
 */
using System;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness {
	[Serializable]
	[System.Xml.Serialization.XmlRootAttribute("Filters")]
	public class VitariConnectOrgCostUnitsFilter {
		[System.Xml.Serialization.XmlElementAttribute("OrgUnit1")]
		public VitariConnectFilter OrgUnit1 { get; set; }
	}
	
	public class VitariConnectFilter
	{
		[System.Xml.Serialization.XmlAttribute]
		public string Value1 { get; set; }

		[System.Xml.Serialization.XmlAttribute]
		public string Operator { get; set; }

		/// <summary>
		/// Compare starts as GreaterThan, so a new filter sends that comparison unless it is
		/// changed. Setting it to null omits the attribute.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string Compare { get; set; } = "GreaterThan";
		
	}
}
