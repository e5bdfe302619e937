/*
 * System settings for one integration that connects through a base URL with a username and
 * password. It adds language and company selection, a relogin flag, a start date and two optional
 * character positions.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class MonitorG5Settings : SystemSettings
    {
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string BaseUrl { get; set; }
        [DataMember]
        public string LanguageCode { get; set; }
        [DataMember]
        public string CompanyNumber { get; set; }
        [DataMember]
        public bool ForceRelogin { get; set; }
        [DataMember]
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Nullable, so an unset position stays distinct from position zero.
        /// </summary>
        [DataMember]
        public int? CharacterPositionOfCustomerDeliveryOption { get; set; }
        [DataMember]
        public int? CharacterPositionOfOrderNoFactoring { get; set; }
    }
}
