/*
 * Deserialisation target for one unit from the register's JSON, mapping Norwegian keys to English
 * properties, with two addresses and an organisation form. VatNumber appends "MVA" to the
 * organisation number when VatRegistered is true, so "123456789" becomes "123456789MVA", and
 * otherwise returns the number unchanged.
 */
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Brønnøysundregistrene
{
    public class BrregCompany
    {
        [JsonProperty("navn")] public string Name { get; set; }
        [JsonProperty("organisasjonsnummer")] public string OrganisationNumber { get; set; }
        [JsonProperty("forretningsadresse")] public BrregAddress CompanyAddress { get; set; }
        [JsonProperty("postadresse")] public BrregAddress PostalAddress { get; set; }
        /// <summary>
        /// These flags stay false when the JSON omits their keys.
        /// </summary>
        [JsonProperty("konkurs")] public bool Bankrupt { get; set; }
        [JsonProperty("underAvvikling")] public bool UnderLiquidation { get; set; }
        [JsonProperty("registrertIForetaksregisteret")] public bool RegisteredInForetaksregisteret { get; set; }
        [JsonProperty("registrertIMvaregisteret")] public bool VatRegistered { get; set; }
        [JsonProperty("organisasjonsform")] public BrregCompanyType OrganisationType { get; set; }

        // See https://www.skatteetaten.no/globalassets/bedrift-og-organisasjon/arbeidsgiver/ansette/654725.pdf page 38-39
        public string VatNumber => VatRegistered ? $"{OrganisationNumber}MVA" : $"{OrganisationNumber}";
    }
}
