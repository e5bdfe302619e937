using System.Collections.Generic;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.InforM3
{
    /// <summary>
    /// The JSON answer of an ION API version 2 MI call: one result per transaction, each with its records as
    /// field name to value.
    /// </summary>
    public class InforM3ApiV2ApiResult
    {
        [JsonProperty("results")]
        public InforM3ApiV2Result[] Results { get; set; }

        [JsonProperty("wasTerminated")]
        public bool WasTerminated { get; set; }

        [JsonProperty("nrOfFailedTransactions")]
        public int NrOfFailedTransactions { get; set; }

        [JsonIgnore]
        public bool IsSuccess => !WasTerminated && NrOfFailedTransactions == 0;
    }

    public class InforM3ApiV2Result
    {
        [JsonProperty("transaction")]
        public string Transaction { get; set; }

        [JsonProperty("records")]
        public IReadOnlyDictionary<string, string>[] Records { get; set; }
    }
}
