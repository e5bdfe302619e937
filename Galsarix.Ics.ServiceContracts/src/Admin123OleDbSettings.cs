/*
 * Data contract settings extending SqlSettings with one serialized path format string.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class Admin123OleDbSettings : SqlSettings
    {
        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }
    }
}
