/*
 * Looks up participants in the public PEPPOL Directory by an identifier and a scheme code, and
 * caches each answer for one day in a process-wide dictionary. LookupEhf30 and
 * LookupEanRecipientByGln pass fixed scheme codes to Lookup. Lookup strips the identifier to
 * digits, checks the cache and otherwise calls GetFromApi. GetFromApi sends a throttled GET
 * restricted to one invoice document type and wraps every failure in a single exception. The
 * remaining classes are the Newtonsoft.Json shapes of the response.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Galsarix.Ics.Library;
using HttpClientUtilities = Galsarix.Ics.Library.HttpClientUtilities;
using log4net;

namespace Galsarix.Ics.FileFormats.Peppol
{
    public static class PeppolDirectory
    {
        private readonly static ILog Log = LogManager.GetLogger(typeof(PeppolDirectory));
        /// <summary>
        /// The cache is shared by all callers for the life of the process. Entries are replaced but
        /// never removed, so it keeps one entry per distinct input and scheme.
        /// </summary>
        private readonly static ConcurrentDictionary<string, PeppolCacheEntry> Cache = new ConcurrentDictionary<string, PeppolCacheEntry>();

        /// <summary>
        /// Every directory request passes this same parameter object, with one UniqueIdentifier, to
        /// GetThrottledAsync.
        /// </summary>
        private readonly static HttpClientUtilities.ThrottleParameters ThrottleParameters = new HttpClientUtilities.ThrottleParameters
        {
            PeriodLength = 1000,
            MaxRequestsPerPeriod = 2,
            UniqueIdentifier = nameof(PeppolDirectory),
            SleepInterval = 1000
        };

        public static PeppolParticipantSearchResult LookupEhf30(string organisationNumber) => Lookup(organisationNumber, "0192");
        public static PeppolParticipantSearchResult LookupEanRecipientByGln(string gln) => Lookup(gln, "0088");

        private static PeppolParticipantSearchResult Lookup(string organisationNumber, string identifierTypeCode)
        {
            // Non-digit characters are dropped for the query, so 'NO 987 654 321' becomes
            // '987654321'. A null input, or one with no digits, returns null without any request.
            string key = organisationNumber != null ? $"{new string(organisationNumber.Where(char.IsNumber).ToArray())}" : null;
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            // The cache key uses the input as given rather than the digit key, so '987 654 321'
            // and '987654321' are cached separately. The scheme code keeps the two lookup kinds
            // apart.
            var cacheKey = $"{organisationNumber}|{identifierTypeCode}";
            var result = GetFromCache(cacheKey);
            if (result != null)
            {
                return result;
            }

            // Two threads that miss the cache together both query the directory; the later write
            // replaces the earlier entry.
            result = GetFromApi(key, identifierTypeCode);

            Cache[cacheKey] = new PeppolCacheEntry
            {
                Date = DateTime.Now,
                Result = result
            };

            return result;
        }

        private class PeppolCacheEntry
        {
            public PeppolParticipantSearchResult Result { get; set; }
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// A fresh entry is returned as is. An entry 24 hours old or older counts as a miss and is
        /// overwritten by the next lookup.
        /// </summary>
        private static PeppolParticipantSearchResult GetFromCache(string key)
        {
            if (Cache.TryGetValue(key, out var entry))
            {
                if (entry.Date > DateTime.Now.AddDays(-1))
                {
                    return entry.Result;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a result with a non-null Participants list, which may be empty, or throws.
        /// </summary>
        private static PeppolParticipantSearchResult GetFromApi(string key, string identifierTypeCode)
        {
            try
            {
                Log.Debug($"Peppol Directory: Searching for organisation number {key}");

                string responseBody;
                using (var httpClient = HttpClientUtilities.HttpClientFactory.GetHttpClient())
                {
                    // The participant value joins the scheme code and the digit key: scheme 0192
                    // with key 987654321 gives 'iso6523-actorid-upis::0192:987654321'.
                    var url = "https://directory.peppol.eu/search/1.0/json"
                        .AddQueryString("participant", $"iso6523-actorid-upis::{identifierTypeCode}:{key}")
                        .AddQueryString("doctype", "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2::Invoice##urn:cen.eu:en16931:2017#compliant#urn:fdc:peppol.eu:2017:poacc:billing:3.0::2.1");

                    var httpResponseMessage = httpClient.GetThrottledAsync(url, ThrottleParameters).WaitForResult();
                    httpResponseMessage.CheckForSuccess();
                    
                    responseBody = httpResponseMessage.Content.ReadAsStringAsync().WaitForResult();
                }

                var result = responseBody.DeserializeJson<PeppolParticipantSearchResult>();
                if (result == null)
                    throw new Exception("The JSON was null");

                if (result.Participants == null)
                    throw new Exception("Companies is null");

                return result;
            }
            catch (Exception ex)
            {
                // Every failure leaves as one Exception that names the key, with the cause as
                // InnerException. This covers a failed status, a network or JSON error, and the
                // null checks above. Nothing is cached in that case, because Lookup writes only
                // after GetFromApi returns.
                throw new Exception($"Failed to search for company with identifier {key} in PEPPOL Directory", ex);
            }
        }
    }

    public class PeppolParticipantSearchResult
    {
        [Newtonsoft.Json.JsonProperty("matches")]
        public List<PeppolParticipantMatch> Participants { get; set; }
    }

    public class PeppolParticipantMatch
    {
        [Newtonsoft.Json.JsonProperty("participantId")]
        public PeppolParticipantId ParticipantId { get; set; }

        [Newtonsoft.Json.JsonProperty("docTypes")]
        public List<PeppolDocumentType> DocumentTypes { get; set; }

        [Newtonsoft.Json.JsonProperty("entities")]
        public List<PeppolEntity> Entities { get; set; }
    }

    /// <summary>
    /// These properties have no JsonProperty attributes; Newtonsoft.Json matches them to JSON names
    /// case-insensitively.
    /// </summary>
    public class PeppolEntity
    {
        public List<PeppolName> Name { get; set; }
        public string CountryCode { get; set; }
    }

    public class PeppolName
    {
        public string Name { get; set; }
    }

    public class PeppolParticipantId
    {
        [Newtonsoft.Json.JsonProperty("scheme")]
        public string Scheme { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }
    }

    public class PeppolDocumentType
    {
        [Newtonsoft.Json.JsonProperty("scheme")]
        public string Scheme { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }
    }
}
