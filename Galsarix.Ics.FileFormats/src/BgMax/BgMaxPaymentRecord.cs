/*
 * A payment record that always reports IsCreditRecord as false; one built from scratch starts with
 * transaction code 20, while a parsed one keeps its own.
 */
using System;

namespace Galsarix.Ics.FileFormats.BgMax
{
    public class BgMaxPaymentRecord : BgMaxPaymentRecordBase
    {
        public BgMaxPaymentRecord(String record, int lineNumber) : base(record, lineNumber)
        {
        }

        public BgMaxPaymentRecord()
        {
            TransactionCode = "20";
        }

        public override bool IsCreditRecord => false;
    }
}
