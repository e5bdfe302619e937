using Galsarix.Ics.Contracts;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// A postal address of a debtor, a creditor or an invoice; any part may be null.
    /// </summary>
    [DataContract]
    public class Address : IAddress
    {
        [DataMember]
        public string? Name { get; set; }

        [DataMember]
        public string? Address1 { get; set; }

        [DataMember]
        public string? Address2 { get; set; }

        [DataMember]
        public string? ZipCode { get; set; }

        [DataMember]
        public string? City { get; set; }

        [DataMember]
        public string? Country { get; set; }

        [DataMember]
        public string? CountryCode { get; set; }
    }
}
