/*
 * Serializable result holding a list of per-debtor payment items, a timestamp and a flag, where
 * each nested Item names a debtor, an action, an expected amount and currency, and an invoice.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class BookPaymentsResult
    {
        public BookPaymentsResult()
        {
            // Date takes local clock time, not UTC; DataContractSerializer does not run
            // constructors, so these defaults apply only to instances built in code.
            Date = DateTime.Now;

            Items = new List<Item>();
        }

        [DataMember]
        public List<Item> Items { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public bool ExpectedAmountPerInvoice { get; set; }

        public class Item
        {
            [DataMember]
            public string SynchronizationReference { get; set; }

            [DataMember]
            public string DebtorNumber { get; set; }

            [DataMember]
            public string DebtorName { get; set; }

            [DataMember]
            public BookPaymentAction Action { get; set; }

            /// <summary>
            /// ExpectedAmount is nullable, so an item may carry no amount at all.
            /// </summary>
            [DataMember]
            public decimal? ExpectedAmount { get; set; }

            [DataMember]
            public string ExpectedCurrency { get; set; }

            [DataMember]
            public string InvoiceNumber { get; set; }

            [DataMember]
            public DateTime? InvoiceDueDate { get; set; }
        }
    }
}
