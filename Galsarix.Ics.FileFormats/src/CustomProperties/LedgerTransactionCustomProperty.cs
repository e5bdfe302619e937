/*
 * Defines ledger transaction keys with no prefix, each equal to its identifier through nameof.
 * OrderNumber and CurrencyRate resolve to the same strings as
 * InvoiceLineCustomProperty.OrderNumber and CustomProperty.CurrencyRate, so they match those keys
 * by value.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class LedgerTransactionCustomProperty
{
    public const string SupplierBankAccountNumber = nameof(SupplierBankAccountNumber);
    public const string CustomerLedgerAccountNumber = nameof(CustomerLedgerAccountNumber);
    public const string SupplierLedgerAccountNumber = nameof(SupplierLedgerAccountNumber);

    public const string OrderNumber = nameof(OrderNumber);

    public const string SourceEntryId = nameof(SourceEntryId);

    public const string CurrencyRate = nameof(CurrencyRate);

    public const string PaymentMethodCode = nameof(PaymentMethodCode);
    public const string PaymentMethodName = nameof(PaymentMethodName);

    public const string EmployeeNumber = nameof(EmployeeNumber);
}
