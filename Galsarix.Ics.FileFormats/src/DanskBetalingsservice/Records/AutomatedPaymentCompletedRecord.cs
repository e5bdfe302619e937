/*
 * Adds the completed-payment fields, read from position 104 onward, and makes Amount and Date
 * report them instead of the base fields.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class AutomatedPaymentCompletedRecord : AutomatedPaymentRecordBase
    {
        public AutomatedPaymentCompletedRecord(IDanishPaymentFileRecord record) : base(record)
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

        /// <summary>
        /// Returns the 116–128 amount unsigned, so the base class's sign code handling and its
        /// exceptions are bypassed.
        /// </summary>
        public override decimal Amount
        {
            get
            {
                return this.PaymentAmount;
            }
        }

        /// <summary>
        /// Reports the 104–109 payment date instead of the base class's 50–55 date.
        /// </summary>
        public override DateTime Date
        {
            get
            {
                return this.PaymentDate;
            }
        }
    }
}
