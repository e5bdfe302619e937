/*
 * Answers whether a date is a public holiday in a given country. It fetches that country's public
 * holidays for the date's year and month as JSON from a remote holiday web API and checks their
 * observed dates. Parsed responses are kept in an in-memory dictionary keyed by request URL and
 * reused on later calls. The two nested classes are the shapes the JSON is deserialized into.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Galsarix.Ics.FileFormats
{
    public class HolidayApiClient : IPublicHolidayProvider
    {
        private const string BaseUri = "https://holidayapi.com/v1/";

        private const string AccessKey = "YOUR_HOLIDAYAPI_KEY";

        /// <summary>
        /// Keyed by the full request URL, which holds country, year and month, so every date in the
        /// same country and month shares one entry. A failed request stores nothing, so it is tried
        /// again on the next call.
        /// </summary>
        private readonly ConcurrentDictionary<string, HolidayApiResult> _cache = new ConcurrentDictionary<string, HolidayApiResult>();

        public bool IsPublicHoliday(DateTime date, string countryCode)
        {
            if (countryCode.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(countryCode));
            }

            // The country code is lowercased here, so 'NO' and 'no' build the same URL and share
            // one cache entry.
            var url = $"{BaseUri}holidays?key={AccessKey}&country={countryCode.ToLower()}&year={date.Year}&month={date.Month}&public=true";
            HolidayApiResult result;
            if (_cache.ContainsKey(url))
            {
                result = _cache[url];
            }
            else
            {
                string json;
                using (var wc = new WebClient())
                {
                    try
                    {
                        json = wc.DownloadString(url);
                    }
                    catch (Exception ex)
                    {
                        // The access key is masked in the message text before the exception leaves
                        // this method.
                        throw new Exception($"Request to {url.Replace(AccessKey, "***")} failed", ex);
                    }
                }

                try
                {
                    result = JsonConvert.DeserializeObject<HolidayApiResult>(json);
                    // A response that deserializes but reports a status other than 200 counts as a
                    // failure and is never cached.
                    if (result.Status != 200)
                    {
                        throw new Exception("Invalid result");
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to read response" + json, ex);
                }

                _cache[url] = result;
            }

            // Matches on the observed date, not the nominal one. The comparison uses only the date
            // part of the input, so its time of day does not matter.
            return result.Holidays.Any(h => h.Observed == date.Date);
        }

        public class HolidayApiResult
        {
            public int Status { get; set; }
            public HolidayApiEntry[] Holidays { get; set; }
        }

        public class HolidayApiEntry
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("date")]
            public DateTime Date { get; set; }

            [JsonProperty("observed")]
            public DateTime Observed { get; set; }
        }
    }
}
