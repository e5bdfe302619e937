using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [Description("Group - Basic Details-information")]
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    public interface IBaseItemDetailsGroup
    {
        string LineItemNum { get; set; }

        string Level { get; set; }

        string SuppliersProductId { get; set; }

        string Description { get; set; }

        string BuyersProductId { get; set; }

        Collection<RefWithCodeType> AdditionalProductId { get; }

        decimal? UnitPrice { get; set; }

        string PriceDenomination { get; set; }

        PriceTypeType PriceType { get; set; }

        decimal? PerQuantity { get; set; }

        decimal? LineItemPreDiscountAmount { get; set; }

        decimal? PrePaidAmount { get; set; }

        decimal? CommissionAmount { get; set; }

        Collection<decimal> LineItemAmount { get; }

        Collection<decimal> LineItemGrossAmount { get; }

        decimal? QuantityInvoiced { get; set; }

        string UnitOfMeasure { get; set; }

        ExchangeInfoType ExchangeInformation { get; set; }

        OrderAndDeliveryInfoType OrderInformation { get; set; }

        OrderAndDeliveryInfoType DeliveryInformation { get; set; }

        OrderAndDeliveryInfoType SuppliersOrderInformation { get; set; }

        Collection<VatInfoType> VatInfo { get; }

        Collection<DiscountChargesAndTaxType> TaxInfo { get; }

        Collection<DiscountChargesAndTaxType> Discount { get; }

        Collection<DiscountChargesAndTaxType> Charges { get; }

        PartyType Invoicee { get; set; }

        PartyType Licencee { get; set; }

        MeasureType Duration { get; set; }

        DateTime? StartDate { get; set; }

        DateTime? EndDate { get; set; }

        string SpecialCond { get; set; }

        string PostingInformation { get; set; }

        Collection<PostingDetailsType> PostingDetails { get; }

        Collection<RefWithCodeType> Ref { get; }

        Collection<string> FreeText { get; }
    }
}
