/*
 * Serializable attachment holding bytes, a content type, a name and an optional string property
 * bag. The bag is also exposed read-only through IAttachment.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats
{
    [Serializable]
    public class Attachment : IAttachment
    {
        public Attachment()
        { }

        public Attachment(byte[] file, string name, string contentType)
        {
            File = file;
            ContentType = contentType;
            Name = name;
        }

        public byte[]? File { get; set; }
        public string? ContentType { get; set; }
        public string? Name { get; set; }

        public Dictionary<string, string>? Properties { get; set; }

        /// <summary>
        /// The explicit interface member returns the same dictionary through a read-only type.
        /// </summary>
        IReadOnlyDictionary<string, string>? IAttachment.Properties => Properties;

        /// <summary>
        /// Shows only the name and content type, leaving out the bytes and properties.
        /// </summary>
        public override string ToString() => $"[Attachment]->Name={Name},ContentType={ContentType}";
    }
}
