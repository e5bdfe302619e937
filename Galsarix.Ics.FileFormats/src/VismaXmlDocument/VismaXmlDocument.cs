using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System;

namespace Galsarix.Ics.FileFormats.VismaXmlDocument
{

    ///<remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "Invoice", Namespace = "", IsNullable = true)]
    public partial class Invoice
    {
        [System.Xml.Serialization.XmlElementAttribute("Invoicee")]
        public Invoicee Invoicee { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("InvoiceDocuments")]
        public InvoiceDocuments InvoiceDocuments { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvoiceNumber")]
        public uint InvoiceNumber { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Text")]
        public string Text { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UniqueID")]
        public string UniqueID { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Reference")]
        public string Reference { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ContraEntryNo")]
        public string ContraEntryNo { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InvoiceDate")]
        public DateTime InvoiceDate { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PaymentDate")]
        public DateTime PaymentDate { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PaymentTerms")]
        public string PaymentTerms { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Department")]
        public Department Department { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OrderInfo")]
        public OrderInfo OrderInfo { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Currency")]
        public Currency Currency { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TotalAmountInclVAT")]
        public decimal TotalAmountInclVAT { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RoundingAmount")]
        public decimal RoundingAmount { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TotalAmountExclVAT")]
        public decimal TotalAmountExclVAT { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VAT")]
        public VAT VAT { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CID")]
        public string CID { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CreditNote")]
        public bool CreditNote { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Invoicee
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ID")]
        public uint ID { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CompanyNo")]
        public string CompanyNo { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        public string Name { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Address1")]
        public string Address1 { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PostCode")]
        public string PostCode { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PostOffice")]
        public string PostOffice { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CountryCode")]
        public string CountryCode { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Country")]
        public string Country { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EmailAddress")]
        public string EmailAddress { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Phone")]
        public string Phone { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CustomerNoFactor")]
        public string CustomerNoFactor { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "InvoiceDocuments", Namespace = "", IsNullable = true)]
    public partial class InvoiceDocuments
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Attachments")]
        public Attachments[] Attachments { get; set; }

    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Attachments
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Attachment")]
        public Attachment Attachment { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Attachment
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Type")]
        public string Type { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("FileName")]
        public string FileName { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("MimeCode")]
        public byte MimeCode { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ContentDescription")]
        public string ContentDescription { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Data")]
        public string Data { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Department
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Text { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class OrderInfo
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NameAddress")]
        public OrderInfoNameAddress[] NameAddress { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DetailLines")]
        public OrderInfoDetailLines DetailLines { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OrderDate")]
        public DateTime OrderDate { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SuppliersOrderNo")]
        public uint SuppliersOrderNo { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class OrderInfoNameAddress
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ID")]
        public uint ID { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Name")]
        public string Name { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Address1")]
        public string Address1 { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PostCode")]
        public string PostCode { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("PostOffice")]
        public string PostOffice { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CountryCode")]
        public string CountryCode { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Country")]
        public string Country { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Function")]
        public byte Function { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte index { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class OrderInfoDetailLines
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DetailLine")]
        public DetailLine[] DetailLine { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DetailLine
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Item")]
        public Item Item { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Text")]
        public string Text { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte index { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Item
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SuppliersArticleNo")]
        public string SuppliersArticleNo { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SuppliersDescription")]
        public string SuppliersDescription { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Department")]
        public Department Department { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Employee")]
        public string Employee { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UnitNetPrice")]
        public decimal UnitNetPrice { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UnitQtyOrdered")]
        public decimal UnitQtyOrdered { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UnitQtyDelivered")]
        public decimal UnitQtyDelivered { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VAT")]
        public ItemVAT VAT { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("NetAmount")]
        public decimal NetAmount { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ItemVAT
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VATAmount")]
        public decimal VATAmount { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VATPercentage")]
        public decimal VATPercentage { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Code")]
        public string Code { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Currency
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("CurrencyCode")]
        public string CurrencyCode { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class VAT
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VATAmount")]
        public decimal VATAmount { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VATPercentage")]
        public decimal VATPercentage { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Code")]
        public string Code { get; set; }
    }
}
