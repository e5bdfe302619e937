namespace Galsarix.Ics.FileFormats.Ocr
{
    // Character position 35-38: Character "0002" (Other format code gives record length = 80)

    // Position 39-53: Left: Transaction number Right: Zeros
    // Position 56-65: Optional
    // Position 70-79: Optional
    public interface IAutogiroAmount2Record : IOcrAmountRecord, IOcrRecord, IFixedFieldLengthLine
    {
        /// <summary>
        /// Must match the transaction number of the preceding amount record 1 for the same
        /// transaction.
        /// </summary>
        int TransactionNumber { get; }

        /// <summary>
        /// Shortened name of the debtor.
        /// </summary>
        string ShortDebtorName { get; }

        /// <summary>
        /// Optional.
        /// </summary>
        string CreditorReference { get; }

        /// <summary>
        /// Optional.
        /// </summary>
        string DebtorReference { get; }
    }
}
