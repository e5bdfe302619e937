/*
 * Obsolete system settings holding a company id, organisation number and optional start date.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [Obsolete]
    [DataContract]
    public class WebtempSettings : SystemSettings
    {
        [DataMember]
        public int CompanyId { get; set; }

        [DataMember]
        public string OrganisationNumber { get; set; }

        /// <summary>
        /// Nullable, so no start date need be given.
        /// </summary>
        [DataMember]
        public DateTime? StartDate { get; set; }
    }
}
