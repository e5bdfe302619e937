/*
 * Carries the batch header as child elements of BatchHead. Every value is a string, so dates and
 * numbers must already be formatted by whoever fills it.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness {
	[System.Xml.Serialization.XmlRootAttribute("BatchHead")]
	public class VitariConnectBatchHead {
		
		[System.Xml.Serialization.XmlElementAttribute("BatchNo")]
		public string BatchNo { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("VoucherSeriesNo")]
		public string VoucherSeriesNo { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("ValueDate")]
		public string ValueDate { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("Description")]
		public string Description { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("Origin")]
		public string Origin { get; set; }
		
	}
}
