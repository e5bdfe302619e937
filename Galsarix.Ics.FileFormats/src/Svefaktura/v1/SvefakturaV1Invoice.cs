/*
 * Maps the root Invoice element of a Svefaktura document for System.Xml.Serialization, so an
 * XmlSerializer built for this type can read the whole tree into nested objects and write it back
 * out. Each property binds one child element by both name and namespace. The namespaces mixed here
 * are the sfti BasicInvoice and aggregate namespaces, the UBL basic-component namespace and a
 * third, non-UBL namespace. A child whose name or namespace does not match is not bound, and its
 * property stays null. Dates, counts and codes stay strings, so nothing here checks their format.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    /// <summary>
    /// XmlRoot fixes the element name and namespace that a serializer for this type expects at the
    /// top of the document; a root element in any other namespace makes deserialization throw.
    /// </summary>
    [XmlRoot(ElementName = "Invoice", Namespace = "urn:sfti:documents:BasicInvoice:1:0")]
    public class SvefakturaV1Invoice
    {
        [XmlElement(ElementName = "ID", Namespace = "urn:sfti:documents:BasicInvoice:1:0")]
        public string ID { get; set; }

        [XmlElement(ElementName = "IssueDate", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string IssueDate { get; set; }

        [XmlElement(ElementName = "InvoiceTypeCode", Namespace = "urn:sfti:documents:BasicInvoice:1:0")]
        public string InvoiceTypeCode { get; set; }

        /// <summary>
        /// Note is the single UBL basic-component element, while NoteList below is a separate
        /// element in the non-UBL namespace that carries its own Note.
        /// </summary>
        [XmlElement(ElementName = "Note", Namespace = "urn:oasis:names:tc:ubl:CommonBasicComponents:1:0")]
        public string Note { get; set; }

        [XmlElement(ElementName = "NoteList", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1NoteList NoteList { get; set; }

        [XmlElement(ElementName = "InvoiceCurrencyCode", Namespace = "urn:sfti:documents:BasicInvoice:1:0")]
        public string InvoiceCurrencyCode { get; set; }

        /// <summary>
        /// Held as text, so nothing in the type ties this value to the number of entries in
        /// InvoiceLines.
        /// </summary>
        [XmlElement(ElementName = "LineItemCountNumeric", Namespace = "urn:sfti:documents:BasicInvoice:1:0")]
        public string LineItemCountNumeric { get; set; }

        [XmlElement(ElementName = "AdditionalDocumentReference", Namespace = "urn:sfti:documents:BasicInvoice:1:0")]
        public SvefakturaV1AdditionalDocumentReference AdditionalDocumentReference { get; set; }

        [XmlElement(ElementName = "BuyerParty", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1BuyerParty BuyerParty { get; set; }

        [XmlElement(ElementName = "SellerParty", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1SellerParty SellerParty { get; set; }

        /// <summary>
        /// With no wrapper element, XmlElement on a list binds each PaymentMeans sibling directly,
        /// so two PaymentMeans elements become two entries in document order.
        /// </summary>
        [XmlElement(ElementName = "PaymentMeans", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public List<SvefakturaV1PaymentMeans> PaymentMeans { get; set; }

        [XmlElement(ElementName = "PaymentTerms", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1PaymentTerms PaymentTerms { get; set; }

        [XmlElement(ElementName = "TaxTotal", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1TaxTotal TaxTotal { get; set; }

        [XmlElement(ElementName = "LegalTotal", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1LegalTotal LegalTotal { get; set; }

        /// <summary>
        /// The element name is singular while the property is plural: each repeated InvoiceLine
        /// element becomes one entry, so an invoice with three lines gives three entries.
        /// </summary>
        [XmlElement(ElementName = "InvoiceLine", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public List<SvefakturaV1InvoiceLine> InvoiceLines { get; set; }

        [XmlElement(ElementName = "RequisitionistDocumentReference", Namespace = "urn:sfti:documents:BasicInvoice:1:0")]
        public SvefakturaV1RequisitionistDocumentReference RequisitionistDocumentReference { get; set; }

        [XmlElement(ElementName = "OrderReference", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1OrderReference OrderReference { get; set; }

        [XmlElement(ElementName = "OriginalIncomingFormat", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1OriginalIncomingFormat OriginalIncomingFormat { get; set; }

        [XmlElement(ElementName = "SalesOrderId", Namespace = "InExchange:Svefaktura:1:0")]
        public SvefakturaV1SalesOrderId SalesOrderId { get; set; }

        /// <summary>
        /// An attribute named cac in the xmlns namespace corresponds to the xmlns:cac prefix
        /// declaration on the root; Cbc below does the same for xmlns:cbc.
        /// </summary>
        [XmlAttribute(AttributeName = "cac", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Cac { get; set; }

        [XmlAttribute(AttributeName = "cbc", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Cbc { get; set; }

        /// <summary>
        /// Binds the unprefixed xmlns attribute, which is the root's default namespace declaration.
        /// </summary>
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }
}
