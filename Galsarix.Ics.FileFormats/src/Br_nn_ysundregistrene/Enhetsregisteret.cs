/*
 * Looks up units in the Norwegian public register over HTTP and keeps hits in a process-wide
 * static cache keyed by parsed organisation number. Exists and IfExists build on Search, which
 * parses the number, answers from the cache if it can, and otherwise queries the main-unit
 * register and, when asked, the sub-unit register, caching the first hit. SearchByName queries by
 * a cleaned name and ranks the results by edit distance. All lookups block on network calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.HttpClientUtilities;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Brønnøysundregistrene
{
    public static class Enhetsregisteret
    {
        /// <summary>
        /// Only hits are stored, so a number that was not found is queried again on every call.
        /// </summary>
        private static readonly Dictionary<string, BrregCompany> Companies = new Dictionary<string, BrregCompany>();

        public static string IfExists(string organisationNumber, bool includeSubUnits = false)
        {
            return Exists(organisationNumber, includeSubUnits) ? organisationNumber : null;
        }

        public static bool Exists(string organisationNumber, bool includeSubUnits = false)
        {
            // The blank check makes Exists return false for null, empty or whitespace input rather
            // than reaching Search, which throws on null or empty.
            return organisationNumber.IsNotNullOrWhiteSpace() && Search(organisationNumber, includeSubUnits) != null;
        }

        public static BrregCompany Search(string organisationNumber, bool includeSubUnits = false)
        {
            if (string.IsNullOrEmpty(organisationNumber)) throw new ArgumentNullException(nameof(organisationNumber));

            // A number that cannot be parsed returns null without any request.
            var parsedNumber = OrganisationNumber.Parse("NO", organisationNumber, false);
            if (parsedNumber == null) return null;

            if (Companies.TryGetValue(parsedNumber, out var cachedCompany)) return cachedCompany;

            // "enheter" is always queried first, and "underenheter" only when includeSubUnits is
            // true, because WhereNotNull drops the null entry.
            foreach (var register in new[] {"enheter", includeSubUnits ? "underenheter" : null}.WhereNotNull())
            {
                var company = SearchByOrganisationNumber(register, parsedNumber);

                if (company != null)
                {
                    Companies[parsedNumber] = company;
                    return company;
                }
            }

            return null;
        }

        private static BrregCompany SearchByOrganisationNumber(string register, string parsedNumber)
        {
            var url = $"https://data.brreg.no/enhetsregisteret/api/{register}?organisasjonsnummer={parsedNumber}";
            try
            {
                string json;
                using (var httpClient = HttpClientFactory.GetHttpClient())
                 {
                     // Blocks the calling thread until the response body arrives.
                     json = httpClient.GetStringAsync(url).WaitForResult();
                 }
                var deserializedJson = JsonConvert.DeserializeObject<BrregCompanySearchResult>(json);
                var embedded = (deserializedJson ?? throw new Exception("JSON object was null"))
                    .Embedded;

                // With no "_embedded" key the result is null; more than one key or more than one
                // company makes Single or SingleOrDefault throw, which the catch wraps with the
                // URL.
                return (embedded)?.Values.Single().SingleOrDefault();
            }
            catch (Exception exception)
            {
                throw new Exception($"Failed to get {url}", exception);
            }
        }

        public static IEnumerable<BrregCompany> SearchByName(string name)
        {
            // Names under two characters return an empty array without a request.
            if (string.IsNullOrEmpty(name) || name.Length < 2) return new BrregCompany[0];

            // Keeps only letters, digits and spaces, so "A/S Foo!" becomes "AS Foo".
            var normalizedName = new string(name.Where(c => char.IsLetter(c) || c.IsNumber() || c == ' ')
                                               .ToArray()).Trim();
            var url = $"https://data.brreg.no/enhetsregisteret/api/enheter".AddQueryString("navn", normalizedName);

            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                 string json = client.DownloadString(url);
                 var result = JsonConvert.DeserializeObject<BrregCompanySearchResult>(json);

                // Sorts by edit distance between lowercased names and the unnormalised input name,
                // keeps the ten closest, then re-sorts those alphabetically by Name.
                return ((result ?? throw new Exception("Search result was null")).Embedded?.Values.Single() ?? Enumerable.Empty<BrregCompany>())
                     .OrderBy(c => c.Name.ToLower(CultureInfo.CurrentUICulture)
                                    .LevenshteinDistance(name.ToLower(CultureInfo.CurrentUICulture)))
                     .Take(10)
                     .OrderBy(c => c.Name)
                     .ToArray();
            }
        }
    }
}
