using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Elma
{
    /// <summary>
    /// Shape of one entry returned by the ELMA participant lookup.
    /// </summary>
    public class ElmaCompany : JsonObject
    {
        /// <summary>
        /// The identification number of the company
        /// </summary>
        [JsonProperty("identifier")]
        public string OrganisationNumber { get; set; }

        /// <summary>
        /// The name of the company
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Value indicating if the company is capable of receiving EHF30s in the ELMA network
        /// </summary>
        [JsonProperty("PEPPOLBIS_3_0_BILLING_01_UBL")]
        public string Ehf30Supported { get; set; }
    }

    public class ElmaCompanyResult : JsonObject
    {
        [JsonProperty("entries")]
        public ElmaCompany[] Companies { get; set; }
    }
}
