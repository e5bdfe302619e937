/*
 * Adds nothing to SqlSettings; the Obsolete attribute makes the compiler warn wherever it is used.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [Obsolete]
    [DataContract]
    public class IkasOfficeSettings : SqlSettings
    {
    }
}
