/*
 * Maps parts of an invoice XML document to plain classes for
 * System.Xml.Serialization.XmlSerializer, which reads and writes them through their public
 * read/write properties. Every element is qualified with the same schema namespace, while the
 * attributes give no namespace and so stay unqualified. The classes nest by reference: PrintInfo
 * holds a Layout, Supplier holds a LegalEntity, and InvoiceDocuments holds an array of Attachments
 * wrappers that each hold one Attachment. None of the classes has behaviour or validation, so any
 * value check has to happen where these objects are built or consumed.
 */
using System;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.VismaXmlDocument
{
    /// <summary>
    /// Party record with an ID, postal address, country, company number, contact details and
    /// CustomerNoFactor, all as strings. XmlRoot only applies when an Invoicee is itself the
    /// document root; when the type is nested, the owning property's XmlElement sets the element
    /// name. Its element set matches Buyer's one for one, so a change meant for both must be made
    /// in both classes.
    /// </summary>
    [XmlRoot(ElementName = "Invoicee", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class Invoicee
    {
        /// <summary>
        /// Null string properties are left out when serializing, and a missing element leaves the
        /// property null when reading, so an absent element and an empty one can be told apart only
        /// as null versus an empty string.
        /// </summary>
        [XmlElement(ElementName = "ID", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string ID { get; set; }
        [XmlElement(ElementName = "Name", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Address1", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Address1 { get; set; }
        [XmlElement(ElementName = "PostCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string PostCode { get; set; }
        [XmlElement(ElementName = "PostOffice", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string PostOffice { get; set; }
        [XmlElement(ElementName = "Country", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Country { get; set; }
        [XmlElement(ElementName = "CountryCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CountryCode { get; set; }
        [XmlElement(ElementName = "CompanyNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CompanyNo { get; set; }
        [XmlElement(ElementName = "EmailAddress", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string EmailAddress { get; set; }
        [XmlElement(ElementName = "CustomerNoFactor", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CustomerNoFactor { get; set; }
        [XmlElement(ElementName = "Phone", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Phone { get; set; }
    }

    /// <summary>
    /// Element whose three settings are attributes and whose content is the plain text in Text;
    /// every value stays a string, so no language or flag parsing happens here.
    /// </summary>
    [XmlRoot(ElementName = "Layout", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class Layout
    {
        [XmlAttribute(AttributeName = "Language")]
        public string Language { get; set; }
        [XmlAttribute(AttributeName = "Export")]
        public string Export { get; set; }
        [XmlAttribute(AttributeName = "Original")]
        public string Original { get; set; }
        /// <summary>
        /// Maps the element's character content; a null Text writes the element with its attributes
        /// only.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }

    /// <summary>
    /// Groups print settings: a nested Layout element plus Postage and FreeText as text elements. A
    /// null Layout is simply not written.
    /// </summary>
    [XmlRoot(ElementName = "PrintInfo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class PrintInfo
    {
        [XmlElement(ElementName = "Layout", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public Layout Layout { get; set; }
        [XmlElement(ElementName = "Postage", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Postage { get; set; }
        [XmlElement(ElementName = "FreeText", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string FreeText { get; set; }
    }

    /// <summary>
    /// Element with an id attribute, lowercase in the XML and Id in C#, plus its text content; both
    /// stay strings.
    /// </summary>
    [XmlRoot(ElementName = "Department", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class Department
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

    /// <summary>
    /// One tax line. The three figures are decimal, so XmlSerializer writes and reads them in
    /// invariant form with a dot separator: 12.5 is written as 12.5, while a comma-formatted 12,5
    /// or an empty element fails to parse and aborts deserialization. A missing element leaves 0,
    /// which cannot be told apart from an explicit zero. Nothing here checks that VATAmount equals
    /// VATBasisAmount times VATPercentage divided by 100.
    /// </summary>
    [XmlRoot(ElementName = "VAT", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class VAT
    {
        [XmlElement(ElementName = "VATAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public decimal VATAmount { get; set; }
        [XmlElement(ElementName = "VATPercentage", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public decimal VATPercentage { get; set; }
        [XmlElement(ElementName = "VATBasisAmount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public decimal VATBasisAmount { get; set; }
        /// <summary>
        /// Tax code as an unqualified attribute on the VAT element, kept as a string.
        /// </summary>
        [XmlAttribute(AttributeName = "code")]
        public string Code { get; set; }
    }

    /// <summary>
    /// All five values are strings, so rate, unit and date are carried verbatim with no numeric or
    /// date parsing; a consumer must parse ExchangeRate, RateUnit and RateDate itself in whatever
    /// format the document holds.
    /// </summary>
    [XmlRoot(ElementName = "Currency", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class Currency
    {
        [XmlElement(ElementName = "CurrencyCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CurrencyCode { get; set; }
        [XmlElement(ElementName = "ExchangeRate", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string ExchangeRate { get; set; }
        [XmlElement(ElementName = "RateUnit", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string RateUnit { get; set; }
        [XmlElement(ElementName = "RateDate", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string RateDate { get; set; }
        [XmlElement(ElementName = "BaseCurrencyCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string BaseCurrencyCode { get; set; }
    }

    /// <summary>
    /// Registration details of a party; in these classes it is reached only through
    /// Supplier.LegalEntity.
    /// </summary>
    [XmlRoot(ElementName = "LegalEntity", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class LegalEntity
    {
        [XmlElement(ElementName = "RegistrationName", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string RegistrationName { get; set; }
        [XmlElement(ElementName = "RegistrationAgency", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string RegistrationAgency { get; set; }
        [XmlElement(ElementName = "CompanyNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CompanyNo { get; set; }
        [XmlElement(ElementName = "City", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string City { get; set; }
        [XmlElement(ElementName = "Country", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Country { get; set; }
        [XmlElement(ElementName = "CountryCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CountryCode { get; set; }
    }

    /// <summary>
    /// Seller record. Unlike Invoicee and Buyer it has no ID element, but it adds EANLocationNo, a
    /// web address, payment accounts (bank, giro, post and IBAN), fax and a nested LegalEntity.
    /// Every account number is kept as a string, so leading zeros and spacing survive unchanged.
    /// </summary>
    [XmlRoot(ElementName = "Supplier", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class Supplier
    {
        [XmlElement(ElementName = "Name", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Address1", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Address1 { get; set; }
        [XmlElement(ElementName = "PostCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string PostCode { get; set; }
        [XmlElement(ElementName = "PostOffice", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string PostOffice { get; set; }
        [XmlElement(ElementName = "Country", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Country { get; set; }
        [XmlElement(ElementName = "CountryCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CountryCode { get; set; }
        [XmlElement(ElementName = "EANLocationNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string EANLocationNo { get; set; }
        [XmlElement(ElementName = "CompanyNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CompanyNo { get; set; }
        [XmlElement(ElementName = "WWWAddress", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string WWWAddress { get; set; }
        [XmlElement(ElementName = "EmailAddress", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string EmailAddress { get; set; }
        [XmlElement(ElementName = "BankAccount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string BankAccount { get; set; }
        [XmlElement(ElementName = "BankGiroAccount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string BankGiroAccount { get; set; }
        [XmlElement(ElementName = "BankGiroFormID", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string BankGiroFormID { get; set; }
        [XmlElement(ElementName = "PostAccount", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string PostAccount { get; set; }
        [XmlElement(ElementName = "IBAN", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string IBAN { get; set; }
        [XmlElement(ElementName = "Phone", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Phone { get; set; }
        [XmlElement(ElementName = "Fax", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Fax { get; set; }
        /// <summary>
        /// Nested element; a null value leaves the whole LegalEntity subtree out of the output.
        /// </summary>
        [XmlElement(ElementName = "LegalEntity", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public LegalEntity LegalEntity { get; set; }
    }

    /// <summary>
    /// Minimal party record of ID, name and country fields, all strings.
    /// </summary>
    [XmlRoot(ElementName = "Factor", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class Factor
    {
        [XmlElement(ElementName = "ID", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string ID { get; set; }
        [XmlElement(ElementName = "Name", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Country", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Country { get; set; }
        [XmlElement(ElementName = "CountryCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CountryCode { get; set; }
    }

    /// <summary>
    /// One embedded file: name, type and MIME code are attributes, and the file payload is the
    /// element's text, held whole as a string in Data. No encoding or decoding of the payload
    /// happens here.
    /// </summary>
    [XmlRoot(ElementName = "Attachment", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class Attachment
    {
        [XmlAttribute(AttributeName = "fileName")]
        public string FileName { get; set; }
        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }
        [XmlAttribute(AttributeName = "mimeCode")]
        public string MimeCode { get; set; }
        [XmlText]
        public string Data { get; set; }
    }

    /// <summary>
    /// Wrapper holding a single Attachment; several files are expressed as several Attachments
    /// wrappers inside InvoiceDocuments, not as a list in this class.
    /// </summary>
    [XmlRoot(ElementName = "Attachments", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class Attachments
    {
        [XmlElement(ElementName = "Attachment", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public Attachment Attachment { get; set; }
    }

    [XmlRoot(ElementName = "InvoiceDocuments", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class InvoiceDocuments
    {
        /// <summary>
        /// XmlElement on an array writes each item as its own Attachments element directly under
        /// InvoiceDocuments, with no extra wrapper around the items; reading collects every such
        /// element into the array, and a null array writes none.
        /// </summary>
        [XmlElement(ElementName = "Attachments", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public Attachments[] Attachments { get; set; }
    }

    /// <summary>
    /// Same eleven elements as Invoicee, mapped the same way with the same names and namespace, so
    /// the two types are interchangeable in shape but not in type.
    /// </summary>
    [XmlRoot(ElementName = "Buyer", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
    public class Buyer
    {
        [XmlElement(ElementName = "ID", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string ID { get; set; }
        [XmlElement(ElementName = "Name", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Address1", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Address1 { get; set; }
        [XmlElement(ElementName = "PostCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string PostCode { get; set; }
        [XmlElement(ElementName = "PostOffice", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string PostOffice { get; set; }
        [XmlElement(ElementName = "Country", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Country { get; set; }
        [XmlElement(ElementName = "CountryCode", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CountryCode { get; set; }
        [XmlElement(ElementName = "CompanyNo", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CompanyNo { get; set; }
        [XmlElement(ElementName = "EmailAddress", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string EmailAddress { get; set; }
        [XmlElement(ElementName = "CustomerNoFactor", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string CustomerNoFactor { get; set; }
        [XmlElement(ElementName = "Phone", Namespace = "http://www.vismasoftware.com/EDI/Schemas/Invoice60")]
        public string Phone { get; set; }
    }
}
