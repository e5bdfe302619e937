/*
 * Client command carrying an optional keep-alive interval override, which may be null.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class SetOperationModeCommand : ClientCommand
    {
        [DataMember]
        public TimeSpan? OverrideKeepAliveInterval { get; set; }
    }
}
