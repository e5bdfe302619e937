using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Used by the client to indicate that the batch has successfully been received by the end recipient or business.
    /// </summary>
    [DataContract]
    public class ConfirmBatchReceivedData
    {
        /// <summary>
        /// Credentials of the client.
        /// </summary>
        [DataMember]
        public ClientCredentials? ClientCredentials { get; set; }

        /// <summary>
        /// The confirmed batch id.
        /// </summary>
        [DataMember]
        public long BatchId { get; set; }
    }
}
