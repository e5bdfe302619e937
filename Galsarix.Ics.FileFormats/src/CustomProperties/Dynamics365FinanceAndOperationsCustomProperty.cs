/*
 * Defines keys for Dynamics 365 Finance and Operations, each built from the private "D365FinOps."
 * prefix. Keys beginning with "Debtor." or "Line." put that scope ahead of the prefix. The nested
 * Dimensions class adds a further "Dimensions." segment.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class Dynamics365FinanceAndOperationsCustomProperty
{
    /// <summary>
    /// Changing this prefix rewrites every key below at once, including the Debtor, Line and
    /// Dimensions forms that embed it.
    /// </summary>
    private const string Prefix = "D365FinOps.";

    public const string DeliveryReason = Prefix + "DeliveryReason";
    public const string DeliverySiteCode = Prefix + "DeliverySiteCode";
    public const string PaymentMode = Prefix + "PaymentMode";
    public const string LedgerVoucher = Prefix + "LedgerVoucher";
    public const string CustomerTransactionPaymentMode = Prefix + "CustomerTransactionPaymentMode";
    public const string EInvoiceTransmissionName = Prefix + "EInvoiceTransmissionName";
    public const string DeliveryMode = Prefix + "DeliveryMode";
    /// <summary>
    /// Here the scope comes first: DebtorDeliveryMode resolves to "Debtor.D365FinOps.DeliveryMode",
    /// a different key from DeliveryMode above.
    /// </summary>
    public const string DebtorDeliveryMode = $"Debtor.{Prefix}DeliveryMode";
    public const string DebtorDeliveryReason = $"Debtor.{Prefix}DeliveryReason";
    /// <summary>
    /// DestinationCode carries the Debtor scope even though its identifier does not mention it.
    /// </summary>
    public const string DestinationCode = $"Debtor.{Prefix}DestinationCode";
    public const string PaymentOverDueFinePercent = $"{Prefix}PaymentOverDueFinePercent";
    public const string FactoringTypeCode = $"{Prefix}FactoringTypeCode";
    public const string AgreementIdentifier = $"{Prefix}AgreementIdentifier";
    public const string BuyerReferenceIdentifier = $"{Prefix}BuyerReferenceIdentifier";
    public const string SellerReferenceIdentifier = $"{Prefix}SellerReferenceIdentifier";
    public const string InvoiceModule = $"{Prefix}InvoiceModule";
    public const string SalesOrderName = $"{Prefix}SalesOrderName";
    public const string SalesOrderEmail = $"{Prefix}SalesOrderEmail";
    public const string SalesOrderPoolId = $"{Prefix}SalesOrderPoolId";
    public const string InvoiceOriginCode = $"{Prefix}InvoiceOriginCode";
    public const string Recipient = $"{Prefix}Recipient";
    public const string OwsChannelCode = $"{Prefix}FInvoice.OwsChannelCode";
    public const string InvoiceFreeText = Prefix + "InvoiceFreeText";
    /// <summary>
    /// Resolves to "Line.D365FinOps.LineFreeText".
    /// </summary>
    public const string LineFreeText = "Line" + "." + Prefix + "LineFreeText";

    public static class Dimensions
    {
        /// <summary>
        /// A nested class can read the outer private Prefix, so dimension keys take the form
        /// "D365FinOps.Dimensions.Depot".
        /// </summary>
        private const string DimensionsPrefix = $"{Prefix}Dimensions.";

        public const string BusinessArea = $"{DimensionsPrefix}BusinessArea";
        public const string Depot = $"{DimensionsPrefix}Depot";
        public const string ReportingRegion = $"{DimensionsPrefix}ReportingRegion";
        public const string Item = $"{DimensionsPrefix}Item";
        public const string InterCompany = $"{DimensionsPrefix}InterCompany";
        /// <summary>
        /// Some segments differ in case from their identifiers: LocalCoa becomes
        /// "D365FinOps.Dimensions.LocalCOA" and MachineId ends in "MachineID".
        /// </summary>
        public const string LocalCoa = $"{DimensionsPrefix}LocalCOA";
        public const string GroupCoa = $"{DimensionsPrefix}GroupCOA";
        public const string MachineId = $"{DimensionsPrefix}MachineID";
        public const string MainAccount = $"{DimensionsPrefix}MainAccount";
    }
}
