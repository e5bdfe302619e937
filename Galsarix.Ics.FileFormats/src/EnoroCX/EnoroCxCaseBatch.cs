/*
 * Root of an EnoroCX batch in the given namespace: one creditor party and the cases listed inside
 * a wrapper element.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.EnoroCX
{
	[XmlRoot("KundeData", Namespace = "http://www.elis.no/2007/XmlSchema")]
	public class EnoroCxCaseBatch
	{
		[XmlElement("Kreditor")]
		public EnoroCxCasePart Creditor { get; set; }

		[XmlArray(ElementName = "Saker")]
		[XmlArrayItem(ElementName = "Sak")]
		public EnoroCxCase[] Cases { get; set; }
	}
}
