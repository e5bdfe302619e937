/*
 * Wraps the API's "_embedded" object, whose single value Enhetsregisteret reads as the array of
 * matches.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Brønnøysundregistrene
{
    public class BrregCompanySearchResult
    {
        [JsonProperty("_embedded")]
        public Dictionary<string, BrregCompany[]> Embedded { get; set; }
    }
}
