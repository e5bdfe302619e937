/*
 * Models the transaction-code-20 payment line. The parsing constructor rejects any other code, and
 * the empty constructor stamps 20. Because IsCreditRecord is false, amounts read back are negated.
 */
using System;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInPaymentRecord : TotalInPaymentRecordBase
    {
        public TotalInPaymentRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "20") throw new Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInPaymentRecord()
        {
            TransactionCode = "20";
        }

        public override bool IsCreditRecord { get { return false; } }

        /// <summary>
        /// Only this record type maps the recipient bankgiro number to fields 70 to 77.
        /// </summary>
        public override string RecipientBankgiroNumber { get { return GetField(70, 77); } set { SetField(70, 77, value); } }
    }
}
