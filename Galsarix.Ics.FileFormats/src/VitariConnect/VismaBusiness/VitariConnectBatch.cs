/*
 * Maps one batch for XML: a single BatchHead element followed by a BatchLines wrapper element. A
 * null property leaves its element out of the output.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness {
	[System.Xml.Serialization.XmlRootAttribute("Batch")]
	public class VitariConnectBatch {
		
		[System.Xml.Serialization.XmlElementAttribute("BatchHead")]
		public VitariConnectBatchHead BatchHead { get; set; }

		[System.Xml.Serialization.XmlElementAttribute("BatchLines")]
		public VitariConnectBatchLines BatchLines { get; set; }
		
	}
}
