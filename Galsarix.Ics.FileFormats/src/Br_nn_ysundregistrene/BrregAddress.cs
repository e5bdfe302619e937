/*
 * Maps a Norwegian-keyed JSON address from the register onto IAddress. Name is always null. The
 * address line array is split: its first element is Address1, and the remaining lines go to
 * Address2.
 */
using System;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Brønnøysundregistrene
{
    public class BrregAddress : IAddress
    {
        [JsonProperty("adresse")] public string[] Address { get; set; }
        [JsonProperty("postnummer")] public string ZipCode { get; set; }
        public string Name => null;

        public string Address1 => (Address == null) ? null : Address.FirstOrDefault();
        /// <summary>
        /// For ["A", "B", "C"], Skip(1) leaves "B" and "C", which Implode receives with
        /// Environment.NewLine as the separator.
        /// </summary>
        public string Address2 => (Address == null) ? null : Address.Skip(1).Implode(Environment.NewLine);

        [JsonProperty("poststed")] public string City { get; set; }
        [JsonProperty("landkode")] public string CountryCode { get; set; }
        [JsonProperty("land")] public string Country { get; set; }
    }
}
