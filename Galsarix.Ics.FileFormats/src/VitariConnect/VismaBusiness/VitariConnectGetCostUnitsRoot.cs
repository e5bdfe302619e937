/*
 * Query object for fetching cost units. Filters narrows the request, CostUnits holds cost unit
 * records, and GetRelativeApiEndpoint supplies the relative path to call.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness {
	[System.Xml.Serialization.XmlRootAttribute("CostUnitinfo", Namespace = "")]
	[Serializable]
	public class VitariConnectGetCostUnitsRoot : IVitariConnectApiObject {
		
		[XmlIgnore]
		public const string ApiEndpoint = "Accounting.svc/GetCostUnits";

		[System.Xml.Serialization.XmlElementAttribute("Header")]
		public VitariConnectXmlHeader Header { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("Status")]
		public VitariConnectStatus Status { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("Filters")]
		public VitariConnectOrgCostUnitsFilter Filters { get; set; }
		
		/// <summary>
		/// The property name is plural, but each unit is written as a CostUnit element repeated
		/// directly under CostUnitinfo, with no wrapper element.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("CostUnit")]
		public List<VitariConnectCostUnit> CostUnits { get; set; }

        public string GetRelativeApiEndpoint() {
            return ApiEndpoint;
        }
    }
}
