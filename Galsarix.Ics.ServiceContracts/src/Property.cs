/*
 * Serializable name and value pair whose value is held as JSON text. The constructor sets both,
 * but only the value is declared nullable.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class Property
    {
        public Property(string name, string jsonValue)
        {
            Name = name;
            JsonValue = jsonValue;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string? JsonValue { get; set; }
    }
}
