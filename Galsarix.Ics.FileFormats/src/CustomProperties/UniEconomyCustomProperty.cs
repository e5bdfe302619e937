namespace Galsarix.Ics.FileFormats.CustomProperties;

/// <summary>
/// The prefix is "UniEconomy" with no space, which differs from SourceSystems.UniEconomy.
/// </summary>
public static class UniEconomyCustomProperty
{
    /// <summary>
    /// The suffix is upper-case "ID".
    /// </summary>
    public const string IncomingPaymentId = "UniEconomy" + "." + "IncomingPaymentID";
    public const string JournalNumber = "UniEconomy" + "." + nameof(JournalNumber);

    /// <summary>
    /// Journal entry ids also use upper-case "ID".
    /// </summary>
    public const string JournalEntryId = "UniEconomy" + "." + "JournalEntryID";
    public const string JournalEntryTypeId = "UniEconomy" + "." + "JournalEntryTypeID";
    public const string JournalEntryTypeName = "UniEconomy" + "." + nameof(JournalEntryTypeName);
    /// <summary>
    /// External numbers from the other system.
    /// </summary>
    public const string ExternalVoucherNumber = "UniEconomy" + "." + "ExternalVoucherNumber";
    public const string ExternalInvoiceNumber = "UniEconomy" + "." + "ExternalInvoiceNumber";
    public const string ExternalCreditInvoiceNumber = "UniEconomy" + "." + "ExternalCreditInvoiceNumber";
    public const string ExternalReference = "UniEconomy" + "." + "ExternalReference";
    public const string ExternalOrderNumber = "UniEconomy" + "." + "ExternalOrderNumber";
    /// <summary>
    /// Id of the number series.
    /// </summary>
    public const string NumberSeriesId = "UniEconomy" + "." + "NumberSeriesId";
    public const string ExternalDebtorNumber = "UniEconomy" + "." + "ExternalDebtorNumber";

    /// <summary>
    /// File can't be uploaded if it already exists and this md5 hash was used to upload it.
    /// </summary>
    public const string AttachmentMd5Hash = "UniEconomy" + "." + nameof(AttachmentMd5Hash);

    /// <summary>
    /// EndToEndID AcctSvcrRef which is configurable in Visma.net.
    /// </summary>
    public const string PaymentSerialNumberOrAcctSvcrRef = "UniEconomy" + "." + nameof(PaymentSerialNumberOrAcctSvcrRef);

    /// <summary>
    /// Invoice.HeadNote from Uni Economy. As opposed to the generic Invoice.Comment
    /// </summary>
    public const string InvoiceComment = "UniEconomy" + "." + nameof(InvoiceComment);
}
