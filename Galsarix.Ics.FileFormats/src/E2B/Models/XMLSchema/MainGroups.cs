using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.e2b.no/XMLSchema")]
    [Description("Main type - Details-information")]
    public class InvoiceDetailsType
    {
        private Collection<BaseItemDetailsType> _baseItemDetails;
        private Collection<string> _freeText;
        [System.Xml.Serialization.XmlElementAttribute("BaseItemDetails")]
        public Collection<BaseItemDetailsType> BaseItemDetails
        {
            get
            {
                return _baseItemDetails;
            }

            set
            {
                _baseItemDetails = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool BaseItemDetailsSpecified
        {
            get
            {
                return (this.BaseItemDetails != null) && (this.BaseItemDetails.Count != 0);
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


    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.e2b.no/XMLSchema")]
    [Description("Main type - Discount, Charges and Tax-information")]
    public class InvoiceDiscountChargesAndTaxType
    {
        private Collection<DiscountChargesAndTaxType> _invoiceDiscount;
        private Collection<DiscountChargesAndTaxType> _invoiceCharges;
        private Collection<DiscountChargesAndTaxType> _invoiceTax;
        [System.Xml.Serialization.XmlElementAttribute("InvoiceDiscount")]
        public Collection<DiscountChargesAndTaxType> InvoiceDiscount
        {
            get
            {
                return this._invoiceDiscount;
            }
            set
            {
                this._invoiceDiscount = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool InvoiceDiscountSpecified
        {
            get
            {
                return ((this.InvoiceDiscount != null) 
                            && (this.InvoiceDiscount.Count != 0));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("InvoiceCharges")]
        public Collection<DiscountChargesAndTaxType> InvoiceCharges
        {
            get
            {
                return this._invoiceCharges;
            }
            set
            {
                this._invoiceCharges = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool InvoiceChargesSpecified
        {
            get
            {
                return ((this.InvoiceCharges != null) 
                            && (this.InvoiceCharges.Count != 0));
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("InvoiceTax")]
        public Collection<DiscountChargesAndTaxType> InvoiceTax
        {
            get
            {
                return this._invoiceTax;
            }
            set
            {
                this._invoiceTax = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public bool InvoiceTaxSpecified
        {
            get
            {
                return ((this.InvoiceTax != null) 
                            && (this.InvoiceTax.Count != 0));
            }
        }
    }
}
