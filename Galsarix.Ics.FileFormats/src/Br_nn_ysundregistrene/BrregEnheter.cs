/*
 * Deserialisation target for a JSON object holding companies under "enheter".
 */
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Brønnøysundregistrene
{
    public class BrregEnheter
    {
        [JsonProperty("enheter")] public BrregCompany[] Companies { get; set; }
    }
}
