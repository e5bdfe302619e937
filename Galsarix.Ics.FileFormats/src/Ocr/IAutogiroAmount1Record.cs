using System;

namespace Galsarix.Ics.FileFormats.Ocr
{
    // Character position 35-38: Character
    // "0001" (Other formatcode gives record length = 80)
    //
    // Due date (DDMMYY).
    //
    // Account number or Avtalenummer (KID) (left
    // adjusted).
    //
    // Account number only.
    //
    // The amount is with two decimals without comma
    // between.
    //
    // The KID is to be placed at the end of the line
    // with 25 characters.
    public interface IAutogiroAmount1Record : IOcrAmountRecord, IOcrRecord, IFixedFieldLengthLine, IOcrTransactionStartRecord
    {
        /// <summary>
        /// Fields follow the fixed-width layout described above; the amount has two implied
        /// decimals, so 12345 reads as 123.45.
        /// </summary>
        int TransactionNumber { get; }

        DateTime DueDate { get; }

        string DebetAccountOrReference { get; }

        string DebetAccount { get; }

        /// <summary>
        /// Two implied decimals: the text "0000012345" stands for 123.45.
        /// </summary>
        decimal Amount { get; }

        string Kid { get; }
    }
}
