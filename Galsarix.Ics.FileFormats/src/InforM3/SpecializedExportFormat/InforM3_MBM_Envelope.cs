/*
 * Defines XmlSerializer mapping classes for an MBM envelope, with a root Envelope holding a Header
 * and a Body. The root, Header, Body and EconomyTransDistr_Out elements use one namespace, while
 * the header's delivery, properties, manifest and process children use the separate MBM_Envelope
 * namespace. The file reader walks only Body, then EconomyTransDistr_Out, then the
 * EconomyTransDistr list. Header metadata is kept as plain strings and is not interpreted. Element
 * names and namespaces must match the document exactly, because an element that does not match is
 * skipped and its property stays null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.InforM3.SpecializedExportFormat
{
	 /// <summary>
	 /// The XmlRoot name and namespace must match the document element, or XmlSerializer refuses to
	 /// deserialize it.
	 /// </summary>
	 [Serializable()]
	 [XmlRoot(ElementName = "Envelope", Namespace = "http://www.intentia.com/MBM")]
	 public class InforM3_MBM_Envelope
	 {
		/// <summary>
		/// Header itself is in the MBM namespace, but its child elements are bound in the
		/// MBM_Envelope namespace.
		/// </summary>
		[XmlElement(ElementName = "Header", Namespace = "http://www.intentia.com/MBM")]
		public InforM3_MBM_Envelope_Header Header { get; set; }
		/// <summary>
		/// The reader dereferences this without a null check, so a missing or misnamed Body fails
		/// there.
		/// </summary>
		[XmlElement(ElementName = "Body", Namespace = "http://www.intentia.com/MBM")]
		public InforM3_MBM_Envelope_Body Body { get; set; }
		/// <summary>
		/// Maps namespace declaration attributes on the root. Element binding depends only on the
		/// Namespace values given in the attributes, not on these strings.
		/// </summary>
		[XmlAttribute(AttributeName = "xmlns")]
		public string Xmlns { get; set; }
		[XmlAttribute(AttributeName = "env", Namespace = "http://www.w3.org/2000/xmlns/")]
		public string Env { get; set; }
		[XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
		public string Xsi { get; set; }
		[XmlAttribute(AttributeName = "xsd", Namespace = "http://www.w3.org/2000/xmlns/")]
		public string Xsd { get; set; }
		/// <summary>
		/// The xsi:schemaLocation attribute is stored as text only; no schema validation is done
		/// with it.
		/// </summary>
		[XmlAttribute(AttributeName = "schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
		public string SchemaLocation { get; set; }
	 }

	 /// <summary>
	 /// XmlRoot here applies only when this type is serialized as a document root. As a child, the
	 /// parent's XmlElement decides the name.
	 /// </summary>
	 [XmlRoot(ElementName = "Body", Namespace = "http://www.intentia.com/MBM")]
	 public class InforM3_MBM_Envelope_Body
	 {
		[XmlElement(ElementName = "EconomyTransDistr_Out", Namespace = "http://www.intentia.com/MBM")]
		public InformM3_MBM_EconomyTransDistr_Out EconomyTransDistr_Out { get; set; }
	 }

	 /// <summary>
	 /// The process block's type, instance and handle are kept as unparsed strings.
	 /// </summary>
	 [XmlRoot(ElementName = "process", Namespace = "http://www.intentia.com/MBM_Envelope")]
	 public class InforM3_MBM_Envelope_Process
	 {
		[XmlElement(ElementName = "type", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string Type { get; set; }
		[XmlElement(ElementName = "instance", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string Instance { get; set; }
		[XmlElement(ElementName = "handle", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string Handle { get; set; }
	 }

	 [XmlRoot(ElementName = "Header", Namespace = "http://www.intentia.com/MBM")]
	 public class InforM3_MBM_Envelope_Header
	 {
		/// <summary>
		/// Bound by ElementName "delivery", whatever the property is called.
		/// </summary>
		[XmlElement(ElementName = "delivery", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public InforM3_MBM_Envelope_Delivery InforM3MbmEnvelopeDelivery { get; set; }
		[XmlElement(ElementName = "properties", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public InforM3_MBM_Envelope_Properties Properties { get; set; }
		[XmlElement(ElementName = "manifest", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public InforM3_MBM_Envelope_Manifest Manifest { get; set; }
		[XmlElement(ElementName = "process", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public InforM3_MBM_Envelope_Process Process { get; set; }
	 }

	 [XmlRoot(ElementName = "manifest", Namespace = "http://www.intentia.com/MBM_Envelope")]
	 public class InforM3_MBM_Envelope_Manifest
	 {
		[XmlElement(ElementName = "reference", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public InforM3_MBM_Envelope_Reference Reference { get; set; }
	 }

	 [XmlRoot(ElementName = "properties", Namespace = "http://www.intentia.com/MBM_Envelope")]
	 public class InforM3_MBM_Envelope_Properties
	 {
		/// <summary>
		/// The sentAt and expiresAt timestamps stay strings, so no date parsing can fail during
		/// deserialization.
		/// </summary>
		[XmlElement(ElementName = "identity", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string Identity { get; set; }
		[XmlElement(ElementName = "sentAt", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string SentAt { get; set; }
		[XmlElement(ElementName = "expiresAt", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string ExpiresAt { get; set; }
		[XmlElement(ElementName = "topic", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string Topic { get; set; }
	 }

	 [XmlRoot(ElementName = "reference", Namespace = "http://www.intentia.com/MBM_Envelope")]
	 public class InforM3_MBM_Envelope_Reference
	 {
		[XmlElement(ElementName = "description", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string Description { get; set; }
		/// <summary>
		/// An unqualified uri attribute on the reference element.
		/// </summary>
		[XmlAttribute(AttributeName = "uri")]
		public string Uri { get; set; }
	 }

	 [XmlRoot(ElementName = "delivery", Namespace = "http://www.intentia.com/MBM_Envelope")]
	 public class InforM3_MBM_Envelope_Delivery
	 {
		/// <summary>
		/// The to and from addresses are stored as plain strings.
		/// </summary>
		[XmlElement(ElementName = "to", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public InforM3_MBM_Envelope_Delivery_To To { get; set; }
		[XmlElement(ElementName = "from", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public InforM3_MBM_Envelope_Delivery_From From { get; set; }
		[XmlElement(ElementName = "reliability", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public InforM3_MBM_Envelope_Delivery_Reliability Reliability { get; set; }
	 }

	 [XmlRoot(ElementName = "from", Namespace = "http://www.intentia.com/MBM_Envelope")]
	 public class InforM3_MBM_Envelope_Delivery_From
	 {
		[XmlElement(ElementName = "address", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string Address { get; set; }
	 }

	 [XmlRoot(ElementName = "reliability", Namespace = "http://www.intentia.com/MBM_Envelope")]
	 public class InforM3_MBM_Envelope_Delivery_Reliability
	 {
		/// <summary>
		/// Receipt settings are kept as text and are not acted on anywhere in the reader.
		/// </summary>
		[XmlElement(ElementName = "sendReceiptTo", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string SendReceiptTo { get; set; }
		[XmlElement(ElementName = "receiptRequiredBy", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string ReceiptRequiredBy { get; set; }
	 }

	 [XmlRoot(ElementName = "to", Namespace = "http://www.intentia.com/MBM_Envelope")]
	 public class InforM3_MBM_Envelope_Delivery_To
	 {
		[XmlElement(ElementName = "address", Namespace = "http://www.intentia.com/MBM_Envelope")]
		public string Address { get; set; }
	 }

	 [XmlRoot(ElementName = "EconomyTransDistr_Out", Namespace = "http://www.intentia.com/MBM")]
	 public class InformM3_MBM_EconomyTransDistr_Out
	 {
		/// <summary>
		/// XmlElement rather than XmlArray means each repeated EconomyTransDistr element directly
		/// under EconomyTransDistr_Out becomes one list entry, with no wrapper element.
		/// </summary>
		[XmlElement(ElementName = "EconomyTransDistr", Namespace = "http://www.intentia.com/MBM")]
		public List<InforM3_MBM_EconomyTransDistr> EconomyTransDistr { get; set; }
		[XmlAttribute(AttributeName = "xmlns")]
		public string Xmlns { get; set; }
	 }
}
