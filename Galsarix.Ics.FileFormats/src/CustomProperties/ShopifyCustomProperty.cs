/*
 * Defines Shopify keys, most of them built from the value of SourceSystems.Shopify plus segments
 * such as "Customer." or "Receipt.".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class ShopifyCustomProperty
{
    /// <summary>
    /// CustomerId ends in an upper-case "ID": "Shopify.Customer.ID".
    /// </summary>
    public const string CustomerId = SourceSystems.Shopify + "." + "Customer" + "." + "ID";
    public const string OrderTags = SourceSystems.Shopify + "." + "OrderTags";
    /// <summary>
    /// OrderName and SupertimeDeliveryDate are literals, so they do not follow a change to
    /// SourceSystems.Shopify.
    /// </summary>
    public const string OrderName = "Shopify.OrderName";
    public const string CustomerTags = SourceSystems.Shopify + "." + "Customer" + "." + "Tags";
    public const string FinancialStatus = SourceSystems.Shopify + "." + "FinancialStatus";
    public const string OrderAdjustmentsJson = SourceSystems.Shopify + "." + "OrderAdjustmentsJson";
    public const string FulfillmentStatus = SourceSystems.Shopify + "." + "FulfillmentStatus";
    public const string FulfillmentDate = SourceSystems.Shopify + "." + "FulfillmentDate";
    public const string ClosedAt = SourceSystems.Shopify + "." + nameof(ClosedAt);
    public const string ProcessedAt = SourceSystems.Shopify + "." + nameof(ProcessedAt);
    public const string RefundRate = SourceSystems.Shopify + "." + "RefundRate";
    public const string OrderLevelRefundAmount = SourceSystems.Shopify + "." + "OrderLevelRefundAmount";
    public const string Number = SourceSystems.Shopify + "." + "Number";
    public const string Transactions = SourceSystems.Shopify + "." + nameof(Transactions);
    public const string ReceiptPaymentId = SourceSystems.Shopify + "." + "Receipt" + "." + "PaymentID";
    public const string SupertimeDeliveryDate = "Shopify.SupertimeDeliveryDate";
    /// <summary>
    /// Uses nameof, which gives the member name; it equals the value here. The key
    /// "Shopify.LocationId" differs from ShipmentCustomProperty.LocationId.
    /// </summary>
    public const string LocationId = nameof(SourceSystems.Shopify) + "." + nameof(LocationId);
}
