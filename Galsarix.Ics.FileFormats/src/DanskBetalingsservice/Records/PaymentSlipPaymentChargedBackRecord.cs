/*
 * Presents a charged-back payment-slip payment as a negative amount.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class PaymentSlipPaymentChargedBackRecord : PaymentSlipAmountRecordBase
    {
        public PaymentSlipPaymentChargedBackRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }

        public override decimal Amount
        {
            get
            {
                // Example: PaymentToCreditor with a RawAmount of 80.00 yields -80.00. Any other
                // sign code yields 0, and throws if RawAmount is not zero.
                switch (this.SignCode)
                {
                    case PaymentSlipSignCode.PaymentToCreditor:
                        return -RawAmount;
                    default:
                        if (this.RawAmount != 0)
                            throw new Exception("Unexpected amount of " + this.RawAmount + " with SignCode " + this.SignCode);
                        return 0;
                }
            }
        }
    }
}
