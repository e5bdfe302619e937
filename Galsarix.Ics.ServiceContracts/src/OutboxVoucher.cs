/*
 * Pairs an invoice with its outbox keys, and starts the key list empty so callers can add to it
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class OutboxVoucher
    {
        public OutboxVoucher()
        {
            OutboxKeys = new List<string>();
        }

        public OutboxVoucher(Invoice voucher) : this()
        {
            // A voucher is required when constructing from an invoice; the parameterless
            // constructor leaves Voucher null.
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            Voucher = voucher;
        }

        [DataMember]
        public List<string> OutboxKeys { get; set; }

        [DataMember]
        public Invoice Voucher { get; set; }

        public override string ToString()
        {
            if (Voucher == null)
            {
                return base.ToString();
            }
            // Appends the keys in brackets, so keys A and B give "<voucher> (A, B)". An empty list
            // still adds " ()", and only a null list drops the suffix.
            return OutboxKeys != null ? Voucher?.ToString() + " (" + String.Join(", ", OutboxKeys) + ")" : Voucher.ToString();
        }
    }
}
