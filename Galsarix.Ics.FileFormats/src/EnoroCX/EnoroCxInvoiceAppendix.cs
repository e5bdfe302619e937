/*
 * One attachment entry of an invoice, with a number, description and type; AppendixNumber must
 * parse as an int.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.EnoroCX
{
	public class EnoroCxInvoiceAppendix
	{
		[XmlElement("UnderbilagNr")]
		public int AppendixNumber { get; set; }

		[XmlElement("Beskrivelse")]
		public string Description { get; set; }

		[XmlElement("BilagsType")]
		public string AppendixType { get; set; }
	}
}
