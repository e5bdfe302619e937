/*
 * An object model that XmlSerializer maps to and from a customer invoice XML document.
 * CustomerInvoice is the root and holds one header, a block of invoice lines and a block of
 * debit/credit coding pairs. Each value, amounts and dates included, is a plain string, so the
 * text is written and read exactly as given and parsing or formatting belongs to the caller.
 * Nullable checks are off, so any property may be null, and the serializer leaves a null element
 * out of the output.
 */
#nullable disable
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Epix
{
    /// <summary>
    /// Pairs one debit entry with one credit entry. XmlRoot applies only when this type is
    /// serialized on its own; as a child, the element name comes from the XmlElement attribute on
    /// the parent property.
    /// </summary>
    [XmlRoot(ElementName = "CodingDebitCredit")]
    public class CodingDebitCredit
    {
        [XmlElement(ElementName = "Debit")]
        public Debit Debit
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Credit")]
        public Credit Credit
        {
            get;
            set;
        }
    }

    [XmlRoot(ElementName = "CodingsDebitCredit")]
    public class CodingsDebitCredit
    {
        /// <summary>
        /// XmlElement on a List writes each item as a sibling CodingDebitCredit element straight
        /// under CodingsDebitCredit, with no extra wrapper element. A null or empty list gives no
        /// child elements.
        /// </summary>
        [XmlElement(ElementName = "CodingDebitCredit")]
        public List<CodingDebitCredit> CodingDebitCredit
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Credit and Debit add no members. They carry the inherited AccountNo, VoucherType and Amount
    /// fields under their own element names.
    /// </summary>
    [XmlRoot(ElementName = "Credit")]
    public class Credit : DebitOrCredit
    {

    }

    /// <summary>
    /// Customer has its own Currency element, separate from the Currency in the header and on each
    /// line. Nothing here keeps these three values in step.
    /// </summary>
    [XmlRoot(ElementName = "Customer")]
    public class Customer
    {
        [XmlElement(ElementName = "CustomerNo")]
        public string CustomerNo
        {
            get;
            set;
        }

        [XmlElement(ElementName = "CustomerName")]
        public string CustomerName
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Currency")]
        public string Currency
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Language")]
        public string Language
        {
            get;
            set;
        }

        [XmlElement(ElementName = "OrgNo")]
        public string OrgNo
        {
            get;
            set;
        }

        [XmlElement(ElementName = "InvoiceAddress")]
        public InvoiceAddress InvoiceAddress
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Only the root element is in the XML namespace. Namespace = "" on the three child properties
    /// writes those children unqualified, and their descendants inherit that empty namespace.
    /// </summary>
    [XmlRoot(ElementName = "CustomerInvoice", Namespace = "http://www.noventus.se/epix1/customerinvoice.xsd")]
    public class CustomerInvoice
    {
        [XmlElement(ElementName = "CustomerInvoiceHeader", Namespace = "")]
        public CustomerInvoiceHeader CustomerInvoiceHeader
        {
            get;
            set;
        }

        [XmlElement(ElementName = "CustomerInvoiceLines", Namespace = "")]
        public CustomerInvoiceLines CustomerInvoiceLines
        {
            get;
            set;
        }

        [XmlElement(ElementName = "CodingsDebitCredit", Namespace = "")]
        public CodingsDebitCredit CodingsDebitCredit
        {
            get;
            set;
        }

        /// <summary>
        /// Written as an attribute of the root element, not as a child element.
        /// </summary>
        [XmlAttribute(AttributeName = "SystemCurrency")]
        public string SystemCurrency
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Every field is text. For example, TotalAmount goes out exactly as its string, so the decimal
    /// separator and the date formats must already match the receiving side.
    /// </summary>
    [XmlRoot(ElementName = "CustomerInvoiceHeader")]
    public class CustomerInvoiceHeader
    {
        [XmlElement(ElementName = "CustomerInvoiceNo")]
        public string CustomerInvoiceNo
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Customer")]
        public Customer Customer
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Currency")]
        public string Currency
        {
            get;
            set;
        }

        [XmlElement(ElementName = "TypeOfInvoice")]
        public string TypeOfInvoice
        {
            get;
            set;
        }

        [XmlElement(ElementName = "TermsOfPaymentDaysNet")]
        public string TermsOfPaymentDaysNet
        {
            get;
            set;
        }

        [XmlElement(ElementName = "CurrencyRate")]
        public string CurrencyRate
        {
            get;
            set;
        }

        [XmlElement(ElementName = "DueDate")]
        public string DueDate
        {
            get;
            set;
        }

        [XmlElement(ElementName = "TotalAmount")]
        public string TotalAmount
        {
            get;
            set;
        }

        [XmlElement(ElementName = "TotalVATAmount")]
        public string TotalVATAmount
        {
            get;
            set;
        }

        [XmlElement(ElementName = "RoundingAmount")]
        public string RoundingAmount
        {
            get;
            set;
        }

        [XmlElement(ElementName = "TotalAmountInSystemCurrency")]
        public string TotalAmountInSystemCurrency
        {
            get;
            set;
        }

        [XmlElement(ElementName = "CreatedDate")]
        public string CreatedDate
        {
            get;
            set;
        }

        [XmlElement(ElementName = "KIDNo")]
        public string KIDNo
        {
            get;
            set;
        }

        [XmlElement(ElementName = "InvPeriod")]
        public string InvPeriod
        {
            get;
            set;
        }
    }

    [XmlRoot(ElementName = "CustomerInvoiceLine")]
    public class CustomerInvoiceLine
    {
        [XmlElement(ElementName = "InvoiceLineNo")]
        public string InvoiceLineNo
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Description")]
        public string Description
        {
            get;
            set;
        }

        [XmlElement(ElementName = "VATRate")]
        public string VATRate
        {
            get;
            set;
        }

        [XmlElement(ElementName = "CusPrice")]
        public string CusPrice
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Currency")]
        public string Currency
        {
            get;
            set;
        }

        [XmlElement(ElementName = "CurrencyRate")]
        public string CurrencyRate
        {
            get;
            set;
        }

        [XmlElement(ElementName = "FreeText")]
        public string FreeText
        {
            get;
            set;
        }
    }

    [XmlRoot(ElementName = "CustomerInvoiceLines")]
    public class CustomerInvoiceLines
    {
        /// <summary>
        /// As with the codings, each line becomes a repeated CustomerInvoiceLine element directly
        /// inside CustomerInvoiceLines.
        /// </summary>
        [XmlElement(ElementName = "CustomerInvoiceLine")]
        public List<CustomerInvoiceLine> CustomerInvoiceLine
        {
            get;
            set;
        }
    }

    [XmlRoot(ElementName = "Debit")]
    public class Debit : DebitOrCredit
    {

    }

    /// <summary>
    /// This base class has no XmlRoot. Its three elements are written inside a Debit or Credit
    /// element in declaration order: AccountNo, VoucherType, Amount.
    /// </summary>
    public class DebitOrCredit
    {
        [XmlElement(ElementName = "AccountNo")]
        public string AccountNo
        {
            get;
            set;
        }

        [XmlElement(ElementName = "VoucherType")]
        public string VoucherType
        {
            get;
            set;
        }

        [XmlElement(ElementName = "Amount")]
        public string Amount
        {
            get;
            set;
        }
    }
}
