/*
 * Reads the debtor fields shared by payment-slip records. The debtor number sits at 30–44, four
 * positions later than in automated-payment records.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    abstract class PaymentSlipRecordBase : DanishPaymentRecordWrapperBase
    {
        protected PaymentSlipRecordBase(IDanishPaymentFileRecord record) : base(record)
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
                return this.GetValue(30, 44).TrimStart('0'); ;
            }
        }
    }
}
