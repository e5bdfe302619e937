/*
 * Groups one account-and-currency section: a required start record, a payment list that starts
 * empty and is filled by callers, and an end record that can be attached later through its public
 * setter.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInAccountCurrency
    {
        public TotalInAccountCurrencyStartRecord StartRecord { get; }
        public TotalInAccountCurrencyEndRecord EndRecord { get; set; }

        public TotalInAccountCurrency(TotalInAccountCurrencyStartRecord startRecord, TotalInAccountCurrencyEndRecord endRecord = null)
        {
            StartRecord = startRecord ?? throw new ArgumentNullException(nameof(startRecord));
            EndRecord = endRecord;
            PaymentRecords = new List<TotalInPaymentRecordBase>();
        }

        public List <TotalInPaymentRecordBase> PaymentRecords { get; }
    }
}
