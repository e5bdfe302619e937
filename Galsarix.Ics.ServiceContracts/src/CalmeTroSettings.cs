/*
 * Serializable settings type that adds no members to the inherited SqlSettings and is marked
 * obsolete.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    [Obsolete("Used by one creditor that is not active anymore")]
    public class CalmeTroSettings : SqlSettings
    {
    }
}
