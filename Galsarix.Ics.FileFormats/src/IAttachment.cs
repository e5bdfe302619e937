/*
 * Exposes an attachment as raw bytes plus content type, name and a read-only string property map.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats
{
    public interface IAttachment
    {
        byte[] File { get; }
        string ContentType { get; }
        string Name { get; }
        IReadOnlyDictionary<string, string> Properties { get; }
    }
}
