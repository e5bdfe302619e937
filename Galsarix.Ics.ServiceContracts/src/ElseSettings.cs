/*
 * SQL settings for this integration, adding a switch to ignore the customer credit flag and an
 * invoice path string.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ElseSettings : SqlSettings
    {
        [DataMember]
        public bool IgnoreCustomerCreditFlag { get; set; }

        [DataMember]
        public string? InvoicePath { get; set; }
    }
}
