/*
 * Data contract with no members, so it carries nothing beyond its type.
 */
using System.Runtime.Serialization;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class PostVouchersResult
    { }
}
