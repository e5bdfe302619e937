/*
 * Defines Visma.net keys prefixed with nameof(SourceSystems.VismaNet), which gives "VismaNet"
 * without the dot found in the constant's value "Visma.net". Most keys are "VismaNet." plus the
 * identifier, while a few add a Debtor or Line scope in front. The using directive supplies the
 * Obsolete attribute used on the subaccount keys.
 */
using System;

namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class VismaNetCustomProperty
{
    public const string DocumentType = nameof(SourceSystems.VismaNet) + "." + nameof(DocumentType);

    /// <summary>
    /// Obsolete with a message and no error flag, so code that uses it still compiles, with a
    /// warning.
    /// </summary>
    [Obsolete("Use other ledger dime")]
    public const string SubaccountNumber = nameof(SourceSystems.VismaNet) + "." + nameof(SubaccountNumber);
    [Obsolete("Use other ledger dime")]
    public const string SubaccountSegmentLengths = nameof(SourceSystems.VismaNet) + "." + nameof(SubaccountSegmentLengths);
    public const string OrderTypeCode = nameof(SourceSystems.VismaNet) + "." + nameof(OrderTypeCode);
    public const string ProductAttributesJson = nameof(SourceSystems.VismaNet) + "." + nameof(ProductAttributesJson);
    public const string ProductCategoryType = nameof(SourceSystems.VismaNet) + "." + nameof(ProductCategoryType);
    public const string ProductStatus = nameof(SourceSystems.VismaNet) + "." + nameof(ProductStatus);
    public const string Status = nameof(SourceSystems.VismaNet) + "." + nameof(Status);
    public const string CreditTermsDescription = nameof(SourceSystems.VismaNet) + "." + nameof(CreditTermsDescription);
    public const string PaymentMethod = nameof(SourceSystems.VismaNet) + "." + nameof(PaymentMethod);
    public const string PaymentMethodDescription = nameof(SourceSystems.VismaNet) + "." + nameof(PaymentMethodDescription);
    public const string InvoiceContactId = nameof(SourceSystems.VismaNet) + "." + nameof(InvoiceContactId);
    public const string InvoiceContactName = nameof(SourceSystems.VismaNet) + "." + nameof(InvoiceContactName);
    public const string ClosedFinancialPeriod = nameof(SourceSystems.VismaNet) + "." + nameof(ClosedFinancialPeriod);
    public const string FinancialPeriod = nameof(SourceSystems.VismaNet) + "." + nameof(FinancialPeriod);
    public const string InvoiceContactAttention = nameof(SourceSystems.VismaNet) + "." + nameof(InvoiceContactAttention);
    public const string ExternalReference = nameof(SourceSystems.VismaNet) + "." + nameof(ExternalReference);
    /// <summary>
    /// The debtor key has a nested path: "Debtor.VismaNet.CustomerClass.Description".
    /// </summary>
    public const string DebtorCustomerClassDescription = "Debtor." + nameof(SourceSystems.VismaNet) + "." + "CustomerClass" + "." + "Description";
    /// <summary>
    /// The key text drops "Percentage": OvershipThresholdPercentage resolves to
    /// "Line.VismaNet.OvershipThreshold", and the undership key follows the same pattern.
    /// </summary>
    public const string OvershipThresholdPercentage = $"Line.{nameof(SourceSystems.VismaNet)}.OvershipThreshold";
    public const string UndershipThresholdPercentage = $"Line.{nameof(SourceSystems.VismaNet)}.UndershipThreshold";
}
