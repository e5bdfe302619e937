/*
 * Presents a completed payment-slip payment. The amount is positive only under the
 * PaymentToCreditor sign code.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    class PaymentSlipPaymentCompletedRecord : PaymentSlipAmountRecordBase
    {
        public PaymentSlipPaymentCompletedRecord(IDanishPaymentFileRecord record) : base(record)
        {
        }

        public override decimal Amount
        {
            get
            {
                // Example: PaymentToCreditor with a RawAmount of 80.00 yields 80.00. Any other
                // sign code requires RawAmount to be zero and yields 0.
                switch (this.SignCode)
                {
                    case PaymentSlipSignCode.PaymentToCreditor:
                        return RawAmount;
                    default:
                        if (this.RawAmount != 0)
                            throw new Exception("Unexpected amount for SignCode " + this.SignCode);
                        return 0;
                }
            }
        }
    }
}
