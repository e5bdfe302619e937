/*
 * Wraps the lines so they appear as repeated BatchLine elements inside one BatchLines element. A
 * null list writes no BatchLine elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VitariConnect.VismaBusiness{
	[System.Xml.Serialization.XmlRootAttribute("BatchLines")]
	public class VitariConnectBatchLines 
    {
		[System.Xml.Serialization.XmlElementAttribute("BatchLine")]
		public List<VitariConnectBatchLine> BatchLine { get; set; }
		
	}
}
