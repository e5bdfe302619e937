/*
 * Looks up companies in the ELMA registry by organisation number and keeps each result in a static
 * in-memory cache shared by all callers. Lookup normalises the number into a key, serves a cached
 * result younger than one day, and otherwise fetches from the web API and stores the new result
 * under that key. Stale entries stay in the dictionary until a later lookup overwrites them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Elma
{
    public static class ElmaRegistry
    {
		private class ElmaCacheEntry
		{
			public ElmaCompanyResult Result { get; set; }
			public DateTime Date { get; set; }
		}

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ElmaRegistry));

		private static readonly ConcurrentDictionary<string, ElmaCacheEntry> _cache = new ConcurrentDictionary<string, ElmaCacheEntry>();
        public static IReadOnlyCollection<ElmaCompany> Lookup(string organisationNumber)
        {
            // The key keeps only the numeric characters, so "NO 123 456 789 MVA" becomes
            // "123456789" and differently formatted numbers share one cache entry.
            string key = organisationNumber != null ? string.Concat(organisationNumber.Where(char.IsNumber)) : null;
            if (string.IsNullOrWhiteSpace(key))
            {
                return Array.Empty<ElmaCompany>();
            }
	
            var fromCache = GetFromCache(key);
            if (fromCache != null)
            {
                return fromCache.Companies;
            }
	
            var result = GetFromDifiApi(key).WaitForResult();
            // The entry is stamped with local time, and the one-day expiry check in GetFromCache
            // compares against that time.
            _cache[key] = new ElmaCacheEntry
            {
                Date = DateTime.Now,
                Result = result
            };
            return result.Companies;
        }

        private static ElmaCompanyResult GetFromCache(string key)
        {
            if (_cache.TryGetValue(key, out var entry))
            {
                // expire if older than 1 day
                if (entry.Date > DateTime.Now.AddDays(-1))
                {
                    return entry.Result;
                }
            }
            return null;
        }

        /// <summary>
        /// Any failure, including a null body or a missing entries array, is rethrown wrapped with
        /// the searched key.
        /// </summary>
        private static async Task<ElmaCompanyResult> GetFromDifiApi(string key)
        {
            try
            {
				Log.Debug($"ELMA Registry: Searching for organisation number {key}");
				using var client = Library.HttpClientUtilities.HttpClientFactory.GetHttpClient();
				var result = await client.Get<ElmaCompanyResult>($"https://hotell.difi.no/api/json/difi/elma/participants?identifier={key}").ConfigureAwait() ?? throw new Exception("The JSON object was null");
				if (result.Companies == null)
				{
					throw new Exception("Companies is null");
				}
				return result;
			}
            catch (Exception exception)
            {
                throw new Exception($"Failed to search for company with identifier {key} in ELMA", exception);
            }
        }
    }
}
