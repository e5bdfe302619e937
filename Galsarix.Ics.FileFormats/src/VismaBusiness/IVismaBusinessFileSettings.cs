namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public interface IVismaBusinessFileSettings
    {
        /// <summary>
        /// Settings read by the Visma Business file writer; all members are read-only.
        /// </summary>
        string ProjectNameField { get; }

        /// <summary>
        /// Toggles whether general ledger account numbers use four digits.
        /// </summary>
        bool FourDigitsGeneralLedgerAccounts { get; }

        /// <summary>
        /// When true, a debtor number of zero is kept as a value instead of being treated as
        /// absent.
        /// </summary>
        bool DoNotTreatDebtorZeroAsNull { get; }

        /// <summary>
        /// When true, lines must end with CR LF rather than LF alone.
        /// </summary>
        bool RequireCarriageReturnAndLineFeed { get; }

        string DepartmentDimension { get; }

        bool DoNotWriteExchangeRate { get; }

        /// <summary>
        /// Permits vouchers whose postings do not balance.
        /// </summary>
        bool AllowDifferences { get; }

        /// <summary>
        /// Visma Light og Visma Business på noen påkrevde 'kid-i-fri-orientering' bruk av hovedkontoer.
        /// Dette medfører en diskrepans mellom bilaget og motstykkene til en postering ved overføring dersom hovedboksen er gruppert på disse.
        /// Får 6-sifret hovedkonto i kundeleveringsfila fra Galsarix ID.
        /// </summary>
        string CustomerLedgerAccountNumber { get; }

        /// <summary>
        /// Visma Light og Visma Business på noen påkrevde 'kid-i-fri-orientering' bruk av hovedkontoer.
        /// Dette medfører en diskrepans mellom bilaget og motstykkene til en postering ved overføring dersom hovedboksen er gruppert på disse.
        /// Får 6-sifret hovedkonto i kundeleveringsfila fra Galsarix ID.
        /// </summary>
        string SupplierLedgerAccountNumber { get; }
    }
}
