/*
 * Obsolete SqlSettings variant, marked as replaced, adding only a data folder path.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [Obsolete("Replaced by IS Premium+")]
    [DataContract]
    public class WinvaskSettings : SqlSettings
    {
        [DataMember]
        public string DataFolder { get; set; }
    }
}
