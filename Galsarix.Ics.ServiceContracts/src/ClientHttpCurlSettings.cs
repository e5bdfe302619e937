/*
 * Data contract holding the settings for an HTTP request made by the client: the target Url,
 * optional credentials, method, headers, body with its body type and content type, and a
 * certificate-error switch. It derives from SystemSettings, so it can travel wherever a
 * SystemSettings value is expected.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class ClientHttpCurlSettings : SystemSettings
    {
        [DataMember]
        public string? Username { get; set; }

        [DataMember]
        public string? Password { get; set; }

        [DataMember]
        public string? Url { get; set; }

        [DataMember]
        public bool IgnoreInvalidCertificateErrors { get; set; }

        [DataMember]
        public string? Body { get; set; }

        /// <summary>
        /// The body type is an enum from the library's HTTP client utilities and is serialized
        /// along with the body text.
        /// </summary>
        [DataMember]
        public Library.HttpClientUtilities.HttpBodyType BodyType { get; set; }

        [DataMember]
        public string? HttpMethod { get; set; }

        [DataMember]
        public Dictionary<string, string>? Headers { get; set; }

        [DataMember]
        public string? ContentType { get; set; }
    }
}
