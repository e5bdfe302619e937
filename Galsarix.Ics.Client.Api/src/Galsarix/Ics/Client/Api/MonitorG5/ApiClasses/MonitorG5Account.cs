/*
 * Holds one account exchanged as JSON. Newtonsoft.Json maps Id, Number and Type by name, and
 * init-only setters over readonly fields fix the values once the object is built.
 */
using System;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;
namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    public record MonitorG5Account : JsonRecord
    {
        
        private readonly Int64 id;
        
        private readonly Int64 number;
        
        private readonly Int32 type;
        
        [JsonProperty("Id")]
        public Int64 Id
        {
            get { return id; }
            init { id = value; }
        }
        
        [JsonProperty("Number")]
        public Int64 Number
        {
            get { return number; }
            init { number = value; }
        }

        [JsonProperty("Type")]
        public Int32 Type
        {
            get { return type; }
            init { type = value; }
        }
    }
}
