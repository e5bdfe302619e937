/*
 * Describes the first amount record of a direct-remittance transaction, which also opens it. It
 * carries the settle date, amount and KID, and every property is settable.
 */
using System;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public interface IOcrDirekteRemitteringAmount1Record : IOcrAmountRecord, IOcrRecord, IFixedFieldLengthLine, IOcrTransactionStartRecord
    {
        int TransactionNumber { get; set; }

        DateTime SettleDate { get; set; }

        decimal Amount { get; set; }

        string Kid { get; set; }
    }
}
