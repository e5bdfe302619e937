/*
 * Defines 24SevenOffice keys built from the value of SourceSystems.Office247, which is
 * "24SevenOffice". A nameof would have given "Office247" instead.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class Office24SevenCustomProperty
{
    /// <summary>
    /// Not yet available in calls to order create and order update. Will come soon
    /// </summary>
    public const string ExternalOrderId = SourceSystems.Office247 + "." + nameof(ExternalOrderId);

    /// <summary>
    /// The invoice keys add an "Invoice." segment, for example "24SevenOffice.Invoice.Distributor".
    /// </summary>
    public const string InvoiceOurReferenceEmployeeId = SourceSystems.Office247 + "." + "Invoice." + "OurReferenceEmployeeId";
    public const string InvoiceDistributor = SourceSystems.Office247 + "." + "Invoice." + "Distributor";
    public const string InvoiceReferenceNumber = SourceSystems.Office247 + "." + "Invoice." + "ReferenceNumber";

    /// <summary>
    /// EntryId is the literal "24SevenOfficeEntryId", with no dot after the system name, so it does
    /// not follow a change to SourceSystems.Office247.
    /// </summary>
    public const string EntryId = "24SevenOfficeEntryId";

    public const string CompanyStatus = SourceSystems.Office247 + "." + nameof(CompanyStatus);
    public const string OrderStatus = SourceSystems.Office247 + "." + nameof(OrderStatus);
    public const string DeliveryAlternative = SourceSystems.Office247 + "." + nameof(DeliveryAlternative);
    public const string TypeOfSaleId = SourceSystems.Office247 + "." + nameof(TypeOfSaleId);
    public const string StampNo = SourceSystems.Office247 + "." + nameof(StampNo);
    /// <summary>
    /// The debtor scope goes first here: "Debtor.24SevenOffice.PaymentTime".
    /// </summary>
    public const string DebtorPaymentTime = "Debtor." + SourceSystems.Office247 + "." + "PaymentTime";
    public const string CustomerReferenceNo = SourceSystems.Office247 + "." + nameof(CustomerReferenceNo);
}
