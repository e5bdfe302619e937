using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [Description("Group - Basic Header-information")]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    public interface IInvoiceHeaderGroup
    {
        string InvoiceType { get; set; }

        InvoiceStatusType InvoiceStatus { get; set; }

        string InvoiceNumber { get; set; }

        [Description("Format yyyy-mm-dd")]
        DateTime InvoiceDate { get; set; }

        TaxTreatmentType TaxTreatment { get; set; }

        DiscountTreatmentType DiscountTreatment { get; set; }

        PartyType Supplier { get; set; }

        PartyType InvoiceIssuer { get; set; }

        PartyType Buyer { get; set; }

        PartyType Invoicee { get; set; }

        PartyType OrderedBy { get; set; }

        PartyType DeliveryPart { get; set; }

        PartyType UltimateCustomer { get; set; }

        PartyType ShippedFrom { get; set; }

        PartyType Factoring { get; set; }

        InvoiceReferencesType InvoiceReferences { get; set; }

        PaymentType Payment { get; set; }

        [Description("Ref. to attachments to the Invoice i.e. images")]
        Collection<string> Attachments { get; }

        Collection<RefWithCodeType> Ref { get; }

        Collection<string> FreeText { get; }
    }
}
