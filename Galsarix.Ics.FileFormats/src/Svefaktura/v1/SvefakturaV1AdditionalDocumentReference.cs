/*
 * XML-serialization shape for an additional document reference in the BasicInvoice namespace,
 * holding only a nested ID element.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
	[XmlRoot(ElementName = "AdditionalDocumentReference", Namespace = "urn:sfti:documents:BasicInvoice:1:0")]
	public class SvefakturaV1AdditionalDocumentReference
	{
		[XmlElement(ElementName = "ID", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
		public SvefakturaV1ID? ID { get; set; }
	}
}
