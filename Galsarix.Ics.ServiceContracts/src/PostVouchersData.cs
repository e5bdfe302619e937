/*
 * Request payload for posting vouchers. It carries client credentials, a batch name, creditor info
 * and the invoices to post, together with an outbox key, the caller's culture code and a
 * DoNotRequireOutbox flag.
 */
using System.Runtime.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class PostVouchersData
    {
        [DataMember]
        public ClientCredentials ClientCredentials { get; set; }

        [DataMember]
        public string BatchName { get; set; }

        [DataMember]
        public CreditorInfo CreditorInfo { get; set; }

        [DataMember]
        public Invoice[] Vouchers { get; set; }

        [DataMember]
        public string OutboxKey { get; set; }

        [DataMember]
        public string CurrentCultureCode { get; set; }

        [DataMember]
        public bool DoNotRequireOutbox { get; set; }
    }
}
