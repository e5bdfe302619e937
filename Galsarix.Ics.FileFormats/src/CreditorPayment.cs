using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// A payment read from a bank's payment file. The amount is kept unsigned; an ordinary payment
    /// reads as negative and a payment of a credit note as positive.
    /// </summary>
    [Serializable]
    public class CreditorPayment : Voucher, ICreditorPayment
    {
        public Creditor Creditor { get; set; }
        ICreditor ICreditorPayment.Creditor => Creditor;

        public DateTime? PostingDate { get; set; }

        public bool CreditNote { get; set; }

        public decimal UnsignedAmount { get; set; }

        public override decimal Amount
        {
            get => CreditNote ? UnsignedAmount : -UnsignedAmount;
            set
            {
                CreditNote = value > 0;
                UnsignedAmount = Math.Abs(value);
            }
        }

        /// <summary>
        /// A copy that shares no changeable object with this payment.
        /// </summary>
        public CreditorPayment DeepClone() => ObjectCloner.DeepClone(this);
    }
}
