namespace Galsarix.Ics.FileFormats.CustomProperties;

/// <summary>
/// Keys for invoice lines. The first three have no "Line." prefix, unlike the rest.
/// </summary>
public static class InvoiceLineCustomProperty
{
    public const string OrderNumber = nameof(OrderNumber);
    public const string OrderDate = nameof(OrderDate);
    public const string SerialNumber = nameof(SerialNumber);

    /// <summary>
    /// This is use for sort lines whose LineNumber is zero. It can still be use for displaying the order lines.
    /// </summary>
    public const string LineNumberSort = nameof(LineNumberSort);

    /// <summary>
    /// From here on, keys start with "Line." to keep them apart from header keys of the same name.
    /// </summary>
    public const string Notes = "Line.Notes";
    public const string ProductName = "Line.ProductName";
    public const string ProductAttributes = "Line.ProductAttributes";
    public const string ProductWeight = "Line.ProductWeight";
    /// <summary>
    /// The stored key ends in SiUnitSymbol, which differs from the member name.
    /// </summary>
    public const string ProductWeightUnit = "Line.ProductWeightSiUnitSymbol";

    public const string ProductVariantId = "Line.ProductVariantId";
    public const string ProductId = "Line.ProductId";

    /// <summary>
    /// Parent product data for variants.
    /// </summary>
    public const string ParentProductName = "Line.ParentProductName";
    public const string ParentProductNumber = "Line.ParentProductNumber";
    public const string ParentProductId = "Line.ParentProductId";

    /// <summary>
    /// Global Trade Item Number, formerly known as the European Article Number (EAN), devised and promulgated by GS1, a not-for-profit industry association.
    /// </summary>
    public const string ProductGlobalTradeItemNumber = "Line.ProductGlobalTradeItemNumber";

    public const string ProductManufacturer = "Line.ProductManufacturer";
    public const string ProductImage = "Line.ProductImage";
    /// <summary>
    /// Reserved quantity of the product.
    /// </summary>
    public const string ProductReservedQuantity = "Line.ProductReservedQuantity";

    /// <summary>
    /// Reference used when synchronizing the line.
    /// </summary>
    public const string SynchronizationReference = "Line.SynchronizationReference";
    /// <summary>
    /// If the same order number appears in another line with the same product id, which it often does, then we use this custom property to distinguish them.
    /// </summary>
    public const string OrderLineNumber = "Line.OrderLineNumber";
    /// <summary>
    /// Cost price per unit, which is not the sales price.
    /// </summary>
    public const string UnitCostPrice = "Line.UnitCostPrice";

    /// <summary>
    /// Line-level cost accounts, different keys from the header keys of the same name.
    /// </summary>
    public const string CostDebitAccount = "Line.CostDebitAccount";
    public const string CostCreditAccount = "Line.CostCreditAccount";

    public const string WarehouseCode = "Line.WarehouseCode";

    /// <summary>
    /// This is the price item before discount is applied. ResaleQuantity is required to get a price per sale unit.
    /// </summary>
    public const string GrossUnitPrice = "Line.GrossUnitPrice";

    /// <summary>
    /// Reference of the customer at line level.
    /// </summary>
    public const string DebtorReference = "Line.DebtorReference";

    /// <summary>
    /// Duration type and quantity together describe a subscription line.
    /// </summary>
    public const string SubscriptionDurationType = "Line.SubscriptionDurationType";
    public const string SubscriptionDurationQuantity = "Line.SubscriptionDurationQuantity";
}
