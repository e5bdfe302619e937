/*
 * Carries a validation error message back to service callers as a fault.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts.Exceptions
{
    [DataContract]
    public class ValidationFault
    {
        [DataMember]
        public string Message { get; set; }
    }
}
