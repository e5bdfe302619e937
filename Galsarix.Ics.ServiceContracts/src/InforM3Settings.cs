/*
 * Settings for reading from a web API: credentials, base and token URLs, optional basic auth
 * overrides, company and division codes, a start date, a certificate validation switch and an API
 * version.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class InforM3Settings : SystemSettings
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string BaseUrl { get; set; }

        [DataMember]
        public string TokenUrl { get; set; }

        [DataMember]
        public string BasicAuthUsernameOverride { get; set; }

        [DataMember]
        public string BasicAuthPasswordOverride { get; set; }

        [DataMember]
        public string CompanyCode { get; set; }

        [DataMember]
        public string CompanyDivisionCode { get; set; }

        [DataMember]
        public DateTime? StartDate { get; set; }

        [DataMember]
        public bool IgnoreCertificateValidationErrors { get; set; }

        /// <summary>
        /// Held as a byte, so only 0 to 255; an unset value deserializes as 0.
        /// </summary>
        [DataMember]
        public byte ApiVersion { get; set; }
    }
}
