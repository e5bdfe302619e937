/*
 * SQL settings extended with one optional base path for printed documents.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class TimpexSettings : SqlSettings
	{
        [DataMember]
        public string? PrintedDocumentBasePath { get; set; }
    }
}
