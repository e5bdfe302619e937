namespace Galsarix.Ics.FileFormats.CustomProperties;

/// <summary>
/// These keys use two prefixes, "Tripletex." and "TripletexApi.", and they are not interchangeable.
/// </summary>
public static class TripletexCustomProperty
{
    /// <summary>
    /// Result: "Tripletex.Invoice.Comment".
    /// </summary>
    public const string InvoiceComment = nameof(SourceSystems.Tripletex) + "." + "Invoice" + "." + "Comment";
    public const string OrderComment = nameof(SourceSystems.Tripletex) + "." + "Order" + "." + "Comment";

    /// <summary>
    /// Public Invoice is subscription invoice which can then have subscription invoices and subscription invoice lines.
    /// </summary>
    public const string IsSubscriptionInvoice = nameof(SourceSystems.Tripletex) + "." + nameof(IsSubscriptionInvoice);

    /// <summary>
    /// Flag for subscription auto-invoicing.
    /// </summary>
    public const string IsSubscriptionAutoInvoicing = nameof(SourceSystems.Tripletex) + "." + nameof(IsSubscriptionAutoInvoicing);

    /// <summary>
    /// Public Subscription Invoice Line is a line on a subscription invoice. That can be created at a specific interval (since start date) or simply explicit.
    /// </summary>
    public const string IsSubscriptionInvoiceLine = nameof(SourceSystems.Tripletex) + "." + "IsSubscriptionLine";

    /// <summary>
    /// The stored key says SubscriptionIntervalInMonths, which differs from the member name.
    /// </summary>
    public const string InvoiceSubscriptionIntervalInMonthsPerYear = nameof(SourceSystems.Tripletex) + "." + "Invoice" + "." + "SubscriptionIntervalInMonths";
    /// <summary>
    /// nameof puts the full member name into the key, so the word Invoice appears twice.
    /// </summary>
    public const string InvoiceSubscriptionSpecifiedDurationInMonths = nameof(SourceSystems.Tripletex) + "." + "Invoice" + "." + nameof(InvoiceSubscriptionSpecifiedDurationInMonths);
    /// <summary>
    /// The key is "SubscriptionNextInvoiceDate" under Invoice, even though the member name says
    /// Line.
    /// </summary>
    public const string InvoiceSubscriptionLineNextInvoiceDate = nameof(SourceSystems.Tripletex) + "." + "Invoice" + "." + "SubscriptionNextInvoiceDate";

    /// <summary>
    /// Start and end dates of a subscription line.
    /// </summary>
    public const string InvoiceSubscriptionLineStartDate = nameof(SourceSystems.Tripletex) + "." + "Invoice" + "." + "SubscriptionLine.StartDate";
    public const string InvoiceSubscriptionLineEndDate = nameof(SourceSystems.Tripletex) + "." + "Invoice" + "." + "SubscriptionLine.EndDate";

    /// <summary>
    /// Keys under "TripletexApi." are separate from those under "Tripletex.".
    /// </summary>
    public const string YourContactPerson = "TripletexApi" + "." + nameof(YourContactPerson);
    public const string Attn = "TripletexApi" + "." + nameof(Attn);
    public const string InvoiceSendMethod = "TripletexApi" + "." + nameof(InvoiceSendMethod);
    public const string SendMethodDescription = "TripletexApi" + "." + nameof(SendMethodDescription);
    public const string InvoiceEmail = "TripletexApi" + "." + nameof(InvoiceEmail);

    /// <summary>
    /// Result: "TripletexApi.Voucher.Id".
    /// </summary>
    public const string VoucherId = "TripletexApi" + "." + "Voucher" + "." + "Id";

    /// <summary>
    /// Extracted from the voucher GET method
    /// </summary>
    public const string VoucherTypeId = "TripletexApi" + "." + "VoucherType" + "." + "Id";

    /// <summary>
    /// Name of the voucher type.
    /// </summary>
    public const string VoucherTypeName = "TripletexApi" + "." + "VoucherType" + "." + "Name";
}
