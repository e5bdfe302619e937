using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [Description("Group - Summary-information")]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    public interface IInvoiceSummaryGroup
    {
        Collection<string> FreeText { get; }

        InvoiceTotalsType InvoiceTotals { get; set; }

        Collection<VatTotInfoType> VatTotalsInfo { get; }

        Collection<TaxTotalsInfoType> TaxTotalsInfo { get; }

        Collection<DiscountChargesAndTaxType> DiscountTotals { get; }

        Collection<DiscountChargesAndTaxType> ChargesTotals { get; }

        ActualPaymentType ActualPayment { get; set; }
    }
}
