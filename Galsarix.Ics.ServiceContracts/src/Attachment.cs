/*
 * Serializable attachment carrying file bytes, a content type, a name and key/value properties,
 * exposed through IAttachment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Galsarix.Ics.FileFormats;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class Attachment : IAttachment
    {
        [DataMember]
        public byte[] File { get; set; }

        [DataMember]
        public string ContentType { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public StringProperty[] Properties { get; set; }

        /// <summary>
        /// A new dictionary is built on every access; the result is null when Properties is null,
        /// and ToDictionary throws if two properties share a key.
        /// </summary>
        IReadOnlyDictionary<string, string> IAttachment.Properties => Properties?.ToDictionary(p => p.Key, p => p.Value);
    }
}
