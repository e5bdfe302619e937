/*
 * Extends SqlSettings with an integer client number, a switch for using external account numbers,
 * and an invoice path.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class PowerOfficeSettings : SqlSettings
    {
        [DataMember]
        public int ClientNumber { get; set; }

        [DataMember]
        public bool UseExternalAccountNumber { get; set; }

        [DataMember]
        public string InvoicePath { get; set; }
    }
}
