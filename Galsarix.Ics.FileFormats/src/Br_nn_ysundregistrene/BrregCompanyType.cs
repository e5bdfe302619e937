/*
 * Organisation form of a unit: its code and description, read from JSON.
 */
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Brønnøysundregistrene
{
    public class BrregCompanyType
    {
        [JsonProperty("kode")] public string Code { get; set; }
        [JsonProperty("beskrivelse")] public string Name { get; set; }
    }
}
