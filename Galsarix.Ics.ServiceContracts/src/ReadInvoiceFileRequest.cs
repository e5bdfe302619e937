/*
 * Serializable request that carries client credentials together with a file's name and raw bytes.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ReadInvoiceFileRequest
    {
        [DataMember]
        public ClientCredentials? Credentials { get; set; }

        [DataMember]
        public byte[]? Data { get; set; }

        [DataMember]
        public string? FileName { get; set; }
    }
}
