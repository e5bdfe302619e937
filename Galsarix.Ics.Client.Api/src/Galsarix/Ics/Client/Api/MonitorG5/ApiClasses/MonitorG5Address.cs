/*
 * Represents a postal address received as JSON. It is split into an addressee, five free-form
 * lines, locality, region and postal code, plus numeric ids for country, language, format type and
 * a translation group. Newtonsoft.Json binds each property by the name in its attribute. Init-only
 * setters over readonly fields fix the address after construction, so a changed copy needs a with
 * expression.
 */
using System;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;
namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    public record MonitorG5Address : JsonRecord
    {
        
        private readonly Int64 id;
        
        private readonly String addressee;
        
        /// <summary>
        /// The five lines are independent strings. The record does not join or check them, and a
        /// line omitted from the JSON stays null rather than empty.
        /// </summary>
        private readonly String field1;
        
        private readonly String field2;
        
        private readonly String field3;
        
        private readonly String field4;
        
        private readonly String field5;
        
        private readonly String locality;
        
        private readonly String region;
        
        /// <summary>
        /// PostalCode is the text as sent. It is kept separate from PostalCodeId below, and the two
        /// are not cross-checked here.
        /// </summary>
        private readonly String postalCode;
        
        /// <summary>
        /// Int64 keeps whatever number the JSON holds. No enum or range limits it, so 0 is both the
        /// default and an accepted value.
        /// </summary>
        private readonly Int64 addressFormatType;
        
        private readonly Int64 countryId;
        
        private readonly Int64 languageId;
        
        private readonly Int64 formReportTranslationGroupId;
        
        /// <summary>
        /// This is the only nullable id. A JSON null or a missing PostalCodeId gives null. By
        /// default Newtonsoft.Json throws when a null is sent for a non-nullable Int64 such as
        /// CountryId, and a missing one yields 0.
        /// </summary>
        private readonly Nullable<Int64> postalCodeId;
        
        [JsonProperty("Id")]
        public Int64 Id
        {
            get { return id; }
            init { id = value; }
        }
        
        [JsonProperty("Addressee")]
        public String Addressee
        {
            get { return addressee; }
            init { addressee = value; }
        }
        
        [JsonProperty("Field1")]
        public String Field1
        {
            get { return field1; }
            init { field1 = value; }
        }
        
        [JsonProperty("Field2")]
        public String Field2
        {
            get { return field2; }
            init { field2 = value; }
        }
        
        [JsonProperty("Field3")]
        public String Field3
        {
            get { return field3; }
            init { field3 = value; }
        }
        
        [JsonProperty("Field4")]
        public String Field4
        {
            get { return field4; }
            init { field4 = value; }
        }
        
        [JsonProperty("Field5")]
        public String Field5
        {
            get { return field5; }
            init { field5 = value; }
        }
        
        [JsonProperty("Locality")]
        public String Locality
        {
            get { return locality; }
            init { locality = value; }
        }
        
        [JsonProperty("Region")]
        public String Region
        {
            get { return region; }
            init { region = value; }
        }
        
        [JsonProperty("PostalCode")]
        public String PostalCode
        {
            get { return postalCode; }
            init { postalCode = value; }
        }

        [JsonProperty("AddressFormatType")]
        public Int64 AddressFormatType
        {
            get { return addressFormatType; }
            init { addressFormatType = value; }
        }
        
        [JsonProperty("CountryId")]
        public Int64 CountryId
        {
            get { return countryId; }
            init { countryId = value; }
        }
        
        [JsonProperty("LanguageId")]
        public Int64 LanguageId
        {
            get { return languageId; }
            init { languageId = value; }
        }
        
        [JsonProperty("FormReportTranslationGroupId")]
        public Int64 FormReportTranslationGroupId
        {
            get { return formReportTranslationGroupId; }
            init { formReportTranslationGroupId = value; }
        }
        
        [JsonProperty("PostalCodeId")]
        public Nullable<Int64> PostalCodeId
        {
            get { return postalCodeId; }
            init { postalCodeId = value; }
        }
    }
}
