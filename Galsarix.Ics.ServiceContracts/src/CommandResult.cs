using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Base class for results returned from the client
    /// </summary>
    [DataContract]
    [KnownType(typeof(PostBatchResult))]
    [KnownType(typeof(InvoiceRangeInformationResult))]
    public abstract class CommandResult
    {
        /// <summary>
        /// The command Id that the results are for. Used for concurrent processing of commands.
        /// </summary>
        [DataMember]
        public long CommandId { get; set; }

        /// <summary>
        /// The id of the client session that provided the results.
        /// </summary>
        [DataMember]
        public Guid SessionId { get; set; }
    }
}
