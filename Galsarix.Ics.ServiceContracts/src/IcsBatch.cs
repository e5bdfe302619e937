/*
 * A creditor and its invoices, marked for both data contract and binary serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    [Serializable]
    public class IcsBatch
    {
        [DataMember]
        public CreditorInfo? Creditor { get; set; }

        [DataMember]
        public Invoice[]? Invoices { get; set; }
    }
}
