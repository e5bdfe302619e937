/*
 * Data contract subtype of StringProperty that adds no members of its own.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class AttachmentProperty : StringProperty
    {
    }
}
