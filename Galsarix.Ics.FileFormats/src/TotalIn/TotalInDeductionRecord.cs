/*
 * Wraps a deduction record with code "25", a payment record variant that adds a one-column
 * deduction code and takes its recipient bankgiro number from columns 71 to 78.
 */
using System;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInDeductionRecord : TotalInPaymentRecordBase
    {
        public TotalInDeductionRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "25")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInDeductionRecord()
        {
            TransactionCode = "25";
        }

        public string DeductionCode { get => GetField(70, 70); set => SetField(70, 70, value); }
        /// <summary>
        /// The value is fixed for this type and does not depend on the line content, unlike the
        /// fields below, which are read from columns.
        /// </summary>
        public override bool IsCreditRecord => true;
        public override string RecipientBankgiroNumber { get => GetField(71, 78); set => SetField(71, 78, value); }
    }
}
