/*
 * Bundles an array of ledger transactions and an array of debtors into one data contract, so they
 * are sent together.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class LedgerTransactionsBatch
    {
        [DataMember]
        public LedgerTransaction[] Transactions { get; set; }

        [DataMember]
        public Debtor[] Debtors { get; set; }
    }
}
