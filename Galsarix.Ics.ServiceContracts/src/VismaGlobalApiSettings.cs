/*
 * System settings for an API connection: server, client name, a BapiKey, username and password,
 * plus a switch for booking transactions.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class VismaGlobalApiSettings : SystemSettings
    {
        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public string ClientName { get; set; }

        [DataMember]
        public string BapiKey { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool BookTransactions { get; set; }
    }
}
