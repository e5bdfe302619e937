/*
 * Describes the first amount record of an OCR transaction, which also opens that transaction. It
 * carries the settlement date, amount, KID and identifying numbers, and every property is
 * settable.
 */
using System;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public interface IOcrAmount1Record : IOcrAmountRecord, IOcrRecord, IFixedFieldLengthLine, IOcrTransactionStartRecord
    {
        int TransactionNumber { get; set; }

        DateTime SettleDate { get; set; }

        int CentralId { get; set; }

        int DayCode { get; set; }

        int PartialSettlementNumber { get; set; }

        int SerialNumber { get; set; }

        decimal Amount { get; set; }

        string Kid { get; set; }
    }
}
