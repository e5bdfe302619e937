namespace Galsarix.Ics.Library
{
    /// <summary>
    /// The kind of an invoice line. Add new names at the end.
    /// </summary>
    public enum InvoiceLineType
    {
        Default,
        AdditionalCost,
        Correction,
        Freight,
        FromRegistration,
        Goods,
        InvoiceLineCorrection,
        Item,
        Line,
        Normal,
        Product,
        Products,
        ProductVariant,
        Quantifiable,
        Salary,
        Sales,
        Service,
        Standard,
        Subtotal,
        Text,
        UserProduct,
        Vat,
        VatBase
    }
}
