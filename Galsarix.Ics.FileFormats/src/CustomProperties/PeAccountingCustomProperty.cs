/*
 * Defines keys from nameof(SourceSystems.PeAccounting), which here equals the constant's value
 * "PeAccounting". Scope segments mark the Debtor, Product and row forms. A nested class holds the
 * delivery type names.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class PeAccountingCustomProperty
{
    public const string DeliveryType = nameof(SourceSystems.PeAccounting) + "." + nameof(DeliveryType);

    /// <summary>
    /// nameof(ForeignId) yields only "ForeignId", so this key is "Debtor.PeAccounting.ForeignId".
    /// </summary>
    public const string DebtorForeignId = "Debtor." + nameof(SourceSystems.PeAccounting) + "." + nameof(ForeignId);
    public const string DebtorDefaultDeliveryType = "Debtor." + nameof(SourceSystems.PeAccounting) + "." + "DefaultDeliveryType";

    public const string Certified = nameof(SourceSystems.PeAccounting) + "." + nameof(Certified);
    public const string OurReferenceId = nameof(SourceSystems.PeAccounting) + "." + nameof(OurReferenceId);
    public const string LastPaymentDate = nameof(SourceSystems.PeAccounting) + "." + nameof(LastPaymentDate);

    /// <summary>
    /// The unscoped form is "PeAccounting.ForeignId"; the Debtor and Product variants stay distinct
    /// through their extra segments.
    /// </summary>
    public const string ForeignId = nameof(SourceSystems.PeAccounting) + "." + nameof(ForeignId); // Order
    /// <summary>
    /// Also Used on Debtor
    /// </summary>
    public const string CustomFieldInvoice = nameof(SourceSystems.PeAccounting) + "." + nameof(CustomFieldInvoice);

    /// <summary>
    /// Resolves to "PeAccounting.Product.ForeignId".
    /// </summary>
    public const string ProductForeignId = nameof(SourceSystems.PeAccounting) + ".Product." + nameof(ForeignId);

    /// <summary>
    /// Line
    /// </summary>
    public const string InvoiceLineCustomProperties = nameof(SourceSystems.PeAccounting) + ".Row" + "CustomProperties";
    /// <summary>
    /// The dot sits inside the final literal, which gives "Debtor.PeAccounting.VatNumber".
    /// </summary>
    public const string DebtorVatNumber = "Debtor" + "." + nameof(SourceSystems.PeAccounting) + ".VatNumber";
    public const string DebtorPaymentDays = "Debtor." + nameof(SourceSystems.PeAccounting) + "." + "PaymentDays";

    public const string SubscriptionNumber = nameof(SourceSystems.PeAccounting) + "." + nameof(SubscriptionNumber);
    public const string EinvoicingAgreementNumber = nameof(SourceSystems.PeAccounting) + "." + nameof(EinvoicingAgreementNumber);

    /// <summary>
    /// Holds plain strings equal to their identifiers, such as "Svefaktura"; unlike the keys above
    /// they carry no prefix.
    /// </summary>
    public static class PeAccountingDeliveryType
    {
        public const string Manually = nameof(Manually);
        public const string Efaktura = nameof(Efaktura);
        public const string Svefaktura = nameof(Svefaktura);
        public const string Email = nameof(Email);
        public const string Mail = nameof(Mail);
    }
}
