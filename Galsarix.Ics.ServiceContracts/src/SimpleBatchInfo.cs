/*
 * Flat serializable implementation of IBatchInfo. It holds the batch id, creation time and invoice
 * count, plus a creditor id and the creditor's optional number, name, email and organisation
 * number.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class SimpleBatchInfo : IBatchInfo
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public DateTime DateCreated { get; set; }

        [DataMember]
        public long CreditorId { get; set; }

        [DataMember]
        public string? CreditorNumber { get; set; }

        [DataMember]
        public string? CreditorName { get; set; }

        [DataMember]
        public string? CreditorEmail { get; set; }

        [DataMember]
        public string? CreditorOrganisationNumber { get; set; }

        [DataMember]
        public long InvoiceCount { get; set; }
    }
}
