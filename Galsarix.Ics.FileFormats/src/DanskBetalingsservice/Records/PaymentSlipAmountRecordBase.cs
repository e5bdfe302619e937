/*
 * Shared base for payment-slip records that carry money. It reads the sign code, unsigned amount,
 * date and reference, and leaves the signed Amount to each subclass. Each subclass decides from
 * SignCode whether the amount counts as positive, negative or must be zero.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    abstract class PaymentSlipAmountRecordBase : PaymentSlipRecordBase, IPaymentRecord, IPaymentSlipRecord
    {
        public PaymentSlipSignCode SignCode
        {
            get
            {
                return (PaymentSlipSignCode) this.GetInt32(59);
            }
        }

        public decimal RawAmount
        {
            get
            {
                return this.GetAmount(116, 128);
            }
        }


        public abstract decimal Amount { get; }

        public DateTime Date
        {
            get
            {
                return this.GetDate(104, 109);
            }
        }

        protected PaymentSlipAmountRecordBase(IDanishPaymentFileRecord record) : base(record)
        {
        }

        public string Reference
        {
            get { return this.GetValue(82, 103); }
        }
    }
}
