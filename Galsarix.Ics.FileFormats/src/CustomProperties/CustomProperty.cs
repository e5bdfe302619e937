/*
 * Collects the system-neutral custom property keys as string constants, grouped loosely by topic
 * such as creditor payments, references, collection cases, vehicles and bookings. Most keys come
 * from nameof, so each value is exactly its identifier text with no prefix. The vendor classes
 * beside it, by contrast, prefix their keys with a system or scope name. These are const fields,
 * so C# copies their values into every assembly that reads them at compile time. A renamed
 * identifier or an edited literal therefore only reaches those assemblies after they are rebuilt.
 */
using System;

namespace Galsarix.Ics.FileFormats.CustomProperties;

/// <summary>
/// A static holder with no state or methods; every member is a public const string.
/// </summary>
public static class CustomProperty
{
    //
    // CreditorInfo
    //
    [Obsolete("Instead use Creditor entity that allows multiple to be synced for each order.")]
    public const string CreditorInfoJson = nameof(CreditorInfoJson);

    //
    // CreditorPayment
    //
    public const string CreditorPaymentJson = nameof(CreditorPaymentJson);

    /// <summary>
    /// Each creditor key equals its constant name, for example CreditorNumber resolves to
    /// "CreditorNumber", so renaming the constant also changes the key text.
    /// </summary>
    public const string CreditorNumber = nameof(CreditorNumber);
    public const string CreditorName = nameof(CreditorName);
    public const string CreditorAddress = nameof(CreditorAddress);

    /// <summary>
    /// OriginalAmount and OriginalCurrency are two separate keys; nothing here ties an amount to
    /// its currency, so both have to be read.
    /// </summary>
    public const string OriginalAmount = nameof(OriginalAmount);
    public const string OriginalCurrency = nameof(OriginalCurrency);

    public const string CostsOwnBank = nameof(CostsOwnBank);
    public const string CostsOwnBankCurrency = nameof(CostsOwnBankCurrency);

    public const string ValueDate = nameof(ValueDate);
    public const string BookedDate = nameof(BookedDate);

    /// <summary>
    /// SourceFileHash resolves to "SourceFileHash" and is a different string from
    /// UniEconomyCustomProperty.AttachmentMd5Hash, which carries a "UniEconomy." prefix.
    /// </summary>
    public const string SourceFileHash = nameof(SourceFileHash);
    public const string CreditorIban = nameof(CreditorIban);

    public const string ValidationErrorMessage = nameof(ValidationErrorMessage);
    public const string SalesPersonName = nameof(SalesPersonName);


    //
    // Our Reference Person
    //

    public const string OurReference = nameof(OurReference);

    /// <summary>
    /// Employee's number
    /// </summary>
    public const string OurReferenceEmployeeNumber = nameof(OurReferenceEmployeeNumber);


    //
    // CustomerContactPerson
    //

    public const string CustomerContactPersonName = nameof(CustomerContactPersonName);
    public const string CustomerContactPersonEmail = nameof(CustomerContactPersonEmail);
    public const string CustomerContactPersonId = nameof(CustomerContactPersonId);

    //
    // IOrder.PurchaseOrderNumber
    //

    public const string PurchaseOrderNumber = nameof(PurchaseOrderNumber);

    /// <summary>
    /// CustomerOrderNumber and PurchaseOrderNumber resolve to different strings, so a value stored
    /// under one is not found under the other.
    /// </summary>
    public const string CustomerOrderNumber = nameof(CustomerOrderNumber);


    public const string InternalNotes = nameof(InternalNotes);
    public const string DeliveryTermCode = nameof(DeliveryTermCode);
    public const string DeliveryTermName = nameof(DeliveryTermName);

    /// <summary>
    /// The keys are the exact identifier texts, so the created key has no "At"
    /// ("CreatedDateTimeOffset") while the updated and deleted keys below do; callers must match
    /// each spelling exactly.
    /// </summary>
    public const string CreatedDateTimeOffset = nameof(CreatedDateTimeOffset);

    public const string UpdatedAtDateTimeOffset = nameof(UpdatedAtDateTimeOffset);
    public const string DeletedAtDateTimeOffset = nameof(DeletedAtDateTimeOffset);
    /// <summary>
    /// Unlike its neighbours, this key differs from its identifier: LastModified resolves to
    /// "LastModifiedDateTime", so renaming the constant leaves the key unchanged.
    /// </summary>
    public const string LastModified = "LastModifiedDateTime";
    /// <summary>
    /// The ticks key is written out as its own literal rather than built from LastModified, so
    /// editing one of the two does not update the other.
    /// </summary>
    public const string LastModifiedTicks = "LastModifiedDateTimeTicks";
    public const string VatReverseCharge = nameof(VatReverseCharge);

    /// <summary>
    /// For free text references such as "Your Reference", "Reference" etc.
    /// </summary>
    public const string ReferenceNumber = nameof(ReferenceNumber);

    /// <summary>
    /// To specify how we send an order or invoice 
    /// </summary>
    public const string DeliveryOption = nameof(DeliveryOption);
    public const string SentDate = nameof(SentDate);
    public const string SentToEmail = nameof(SentToEmail);
    public const string SendEmailCopy = nameof(SendEmailCopy);

    /// <summary>
    /// If true, this updates the existing order even though it exists on a different company and/or customer.
    /// </summary>
    public const string UpdateExistingOrder = nameof(UpdateExistingOrder);
    /// <summary>
    /// UpdateAnyCustomerOrder resolves to its own string, separate from UpdateExistingOrder.
    /// </summary>
    public const string UpdateAnyCustomerOrder = nameof(UpdateAnyCustomerOrder);
    /// <summary>
    /// Only for sales order invoke
    /// Since we are dealing with virtual order file here
    /// </summary>
    public const string OrderInProgress = nameof(OrderInProgress);
    /// <summary>
    /// Only applicable for sales order invoke
    /// </summary>
    public const string OrderIsConfirmed = nameof(OrderIsConfirmed);

    /// <summary>
    /// Only for sales order invoke
    /// </summary>
    public const string IsWebOrder = nameof(IsWebOrder);

    /// <summary>
    /// Only applicable for sales order invoke
    /// </summary>
    public const string SourceFileName = nameof(SourceFileName);
    /// <summary>
    /// SourceFileModifiedDate and SourceFileModifiedDateTicks come from nameof, so each key follows
    /// its identifier; compare the LastModified pair above, whose keys are fixed literals.
    /// </summary>
    public const string SourceFileModifiedDate = nameof(SourceFileModifiedDate);
    public const string SourceFileModifiedDateTicks = nameof(SourceFileModifiedDateTicks);

    public const string SourceSystem = nameof(SourceSystem);

    public const string ProductionManager = nameof(ProductionManager);
    public const string ProductionNumber = nameof(ProductionNumber);

    /// <summary>
    /// Used for integration with collection cases.
    /// </summary>
    public const string CollectionCaseNumber = nameof(CollectionCaseNumber);
    /// <summary>
    /// The collection case keys are flat, unprefixed names, for example "NumberOfReminders" and
    /// "CollectionWarningDate".
    /// </summary>
    public const string CollectionCaseStatusCode = nameof(CollectionCaseStatusCode);
    public const string NumberOfReminders = nameof(NumberOfReminders);
    public const string ReminderDate = nameof(ReminderDate);
    public const string CollectionWarningDate = nameof(CollectionWarningDate);
    public const string CollectionCaseUpdatedDate = nameof(CollectionCaseUpdatedDate);
    public const string IsPaymentFromCollectionAgency = nameof(IsPaymentFromCollectionAgency);
    public const string InvoiceDate = nameof(InvoiceDate);
    public const string PaymentDate = nameof(PaymentDate);

    /// <summary>
    /// For use in Adpos
    /// </summary>
    public const string PeriodFrom = nameof(PeriodFrom);
    public const string PeriodTo = nameof(PeriodTo);
    public const string ShowPeriod = nameof(ShowPeriod);

    public const string PaymentTermCreditDays = nameof(PaymentTermCreditDays);

    public const string DeleteLinesByPrefix = nameof(DeleteLinesByPrefix);

    public const string VippsNumber = nameof(VippsNumber);

    /// <summary>
    /// Defered standard invoice text. Description for invoice.
    /// </summary>
    public const string InvoiceText = nameof(InvoiceText);

    /// <summary>
    /// Text displayed at the bottom of the invoice.
    /// </summary>
    public const string InvoiceFooterText = nameof(InvoiceFooterText);

    public const string DeliveryCellPhone = nameof(DeliveryCellPhone);

    /// <summary>
    /// A bare Obsolete attribute with no message; its key "FormattedNumber" differs from the
    /// identifier DisplayNumber.
    /// </summary>
    [Obsolete]
    public const string DisplayNumber = "FormattedNumber";

    /// <summary>
    /// OrderDate resolves to "OrderDate", the same text as InvoiceLineCustomProperty.OrderDate, so
    /// the two match by value.
    /// </summary>
    public const string OrderDate = nameof(OrderDate);

    public const string CashAccountNumber = nameof(CashAccountNumber);

    public const string InvalidKid = nameof(InvalidKid);
    public const string GeneralLedgerAccountNumber = nameof(GeneralLedgerAccountNumber);
    public const string GeneralLedgerAccountName = nameof(GeneralLedgerAccountName);

    /// <summary>
    /// CurrencyRate resolves to "CurrencyRate", the same string as
    /// LedgerTransactionCustomProperty.CurrencyRate.
    /// </summary>
    public const string CurrencyRate = nameof(CurrencyRate);
    public const string FeeAmount = nameof(FeeAmount);

    public const string DisableInvoiceDistribution = nameof(DisableInvoiceDistribution);

    /// <summary>
    ///Only applicable for Tripletex.
    /// </summary>
    public const string DespatchDocumentReference = nameof(DespatchDocumentReference);

    public const string InterestPercentage = nameof(InterestPercentage);

    public const string LanguageName = nameof(LanguageName);
    public const string Requisition = nameof(Requisition);
    public const string CarRegistrationNumber = nameof(CarRegistrationNumber);
    public const string CarMake = nameof(CarMake);
    public const string CarModel = nameof(CarModel);
    public const string CarVehicleIdentificationNumber = nameof(CarVehicleIdentificationNumber);
    public const string CarRegistrationDate = nameof(CarRegistrationDate);
    public const string CarMileage = nameof(CarMileage);

    /// <summary>
    /// These resolve to "CostDebitAccount" and "CostCreditAccount", while InvoiceLineCustomProperty
    /// uses "Line.CostDebitAccount" and "Line.CostCreditAccount", so the strings never collide.
    /// </summary>
    public const string CostDebitAccount = nameof(CostDebitAccount);
    public const string CostCreditAccount = nameof(CostCreditAccount);

    public const string IsInternalInvoice = nameof(IsInternalInvoice);

    /// <summary>
    /// The two booking dates are separate flat keys, "BookingArrivalDate" and
    /// "BookingDepartureDate".
    /// </summary>
    public const string BookingArrivalDate = nameof(BookingArrivalDate);
    public const string BookingDepartureDate = nameof(BookingDepartureDate);
}
