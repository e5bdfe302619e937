/*
 * Adds the payment date, bookkeeping date and payment amount from position 104 onward. Unlike the
 * completed record, it keeps the base Amount and Date, so those still come from positions 50–69
 * and the sign code.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class AutomatedPaymentRejectedRecord : AutomatedPaymentRecordBase
    {
        public AutomatedPaymentRejectedRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }

        public DateTime PaymentDate {
            get
            {
                return this.GetDate(104, 109);
            }
        }
        public DateTime BookkeepingEntryDate
        {
            get
            {
                return this.GetDate(110, 115);
            }
        }

        public decimal PaymentAmount
        {
            get
            {
                return this.GetAmount(116, 128);
            }
        }
    }
}
