/*
 * Serializable batch summary with id, name, creation date, invoice ranges and creditor details; it
 * implements IBatchInfo and derives the invoice count from the ranges.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class BatchInfo : IBatchInfo
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime DateCreated { get; set; }

        [DataMember]
        public Range[] InvoiceRanges { get; set; }

        /// <summary>
        /// Each range counts To minus From plus one, a missing To counts as one, and a missing From
        /// counts zero; ranges 10–12, 20–none and none give 3 + 1 + 0 = 4. InvoiceRanges must not
        /// be null here.
        /// </summary>
        long IBatchInfo.InvoiceCount => InvoiceRanges.Sum(r => !r.From.HasValue ? 0 : (r.To ?? r.From.Value) - r.From.Value + 1);

        [DataMember]
        public long CreditorId { get; set; }

        [DataMember]
        public string CreditorNumber { get; set; }

        [DataMember]
        public string CreditorName { get; set; }

        [DataMember]
        public string CreditorEmail { get; set; }

        [DataMember]
        public Address CreditorAddress { get; set; }

        [DataMember]
        public BankAccount CreditorBankAccount { get; set; }

        [DataMember]
        public string CreditorOrganisationNumber { get; set; }
    }
}
