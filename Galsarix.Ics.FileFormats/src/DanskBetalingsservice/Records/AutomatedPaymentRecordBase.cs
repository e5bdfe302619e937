/*
 * Reads the fields shared by automated-payment records from fixed positions in the line. Each
 * property parses the line again on every access instead of caching.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    abstract class AutomatedPaymentRecordBase : DanishPaymentRecordWrapperBase, IAutomatedPaymentRecord, IPaymentRecord
    {
        protected AutomatedPaymentRecordBase(IDanishPaymentFileRecord record) : base(record)
        {
        }

        public int DebtorGroupNumber
        {
            get
            {
                return this.GetInt32(21, 25);
            }
        }

        public string DebtorNumber
        {
            get
            {
                // Leading zeros are stripped, so 000000000012345 gives 12345 and an all-zero field
                // gives an empty string.
                return this.GetValue(26, 40).TrimStart('0'); ;
            }
        }

        public int MandateNumber
        {
            get
            {
                return this.GetInt32(41, 49);
            }
        }

        public virtual DateTime Date
        {
            get
            {
                return this.GetDate(50, 55);
            }
        }

        public AutomatedPaymentSignCode AutomatedPaymentSignCode
        {
            get
            {
                // The single digit at position 56 is cast without a range check. An undefined
                // value is caught later by Amount's default branch.
                return (AutomatedPaymentSignCode)this.GetInt32(56);
            }
        }

        public virtual decimal Amount
        {
            get
            {
                // Example: if the 57–69 span gives 150.00, Collection returns 150.00 and
                // Disbursement returns -150.00. No throws unless the amount is zero.
                var amount = this.GetAmount(57, 69);
                switch(this.AutomatedPaymentSignCode)
                {
                    case AutomatedPaymentSignCode.No:
                        if (amount != 0) throw new Exception("Unexpected amount with SignCode.No");
                        return 0;
                    case AutomatedPaymentSignCode.Collection:
                        return amount;
                    case AutomatedPaymentSignCode.Disbursement:
                        return -amount;
                    default:
                        throw new Exception("Unexpected SignCode." + this.AutomatedPaymentSignCode);
                }
            }
        }

        public string Reference
        {
            // Surrounding spaces are trimmed, unlike the payment-slip Reference.
            get { return this.GetValue(70, 99).Trim(); }
        }
    }
}
