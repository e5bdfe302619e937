using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ComponentModel.Description("Sub-type - Basic Header-information")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.e2b.no/XMLSchema")]
    public class HeaderType : IInvoiceHeaderGroup
    {
        private Collection<string> _attachments;
        private Collection<RefWithCodeType> _ref;
        private Collection<string> _freeText;
        [System.Xml.Serialization.XmlElementAttribute("InvoiceType")]
        public string InvoiceType
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("InvoiceStatus", IsNullable = true)]
        public InvoiceStatusType InvoiceStatus
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("InvoiceNumber")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string InvoiceNumber
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("InvoiceDate", DataType = "date")]
        [System.ComponentModel.Description("Format yyyy-mm-dd")]
        [System.ComponentModel.DataAnnotations.Required()]
        public System.DateTime InvoiceDate
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("TaxTreatment", IsNullable = true)]
        public TaxTreatmentType TaxTreatment
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("DiscountTreatment", IsNullable = true)]
        public DiscountTreatmentType DiscountTreatment
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Supplier")]
        [System.ComponentModel.DataAnnotations.Required()]
        public PartyType Supplier
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("InvoiceIssuer")]
        public PartyType InvoiceIssuer
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Buyer")]
        [System.ComponentModel.DataAnnotations.Required()]
        public PartyType Buyer
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Invoicee")]
        public PartyType Invoicee
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("OrderedBy")]
        public PartyType OrderedBy
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("DeliveryPart")]
        public PartyType DeliveryPart
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("UltimateCustomer")]
        public PartyType UltimateCustomer
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("ShippedFrom")]
        public PartyType ShippedFrom
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Factoring")]
        public PartyType Factoring
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("InvoiceReferences")]
        public InvoiceReferencesType InvoiceReferences
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Payment")]
        [System.ComponentModel.DataAnnotations.Required()]
        public PaymentType Payment
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlElementAttribute("Attachments")]
        [System.ComponentModel.Description("Ref. to attachments to the Invoice i.e. images")]
        public Collection<string> Attachments
        {
            get
            {
                return _attachments;
            }

            set
            {
                _attachments = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool AttachmentsSpecified
        {
            get
            {
                return (this.Attachments != null) && (this.Attachments.Count != 0);
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("Ref")]
        public Collection<RefWithCodeType> Ref
        {
            get
            {
                return _ref;
            }

            set
            {
                _ref = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool RefSpecified
        {
            get
            {
                return (this.Ref != null) && (this.Ref.Count != 0);
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("FreeText")]
        public Collection<string> FreeText
        {
            get
            {
                return _freeText;
            }

            set
            {
                _freeText = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool FreeTextSpecified
        {
            get
            {
                return (this.FreeText != null) && (this.FreeText.Count != 0);
            }
        }
    }
}
