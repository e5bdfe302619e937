using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public static class AttachmentConversionExtensions
    {
        /// <summary>
        /// Returns the same instance when it already is an Attachment; otherwise a copy. Null stays
        /// null.
        /// </summary>
        public static Attachment AsAttachment(this IAttachment attachment) => attachment == null ? null : attachment as Attachment ?? attachment.AsAttachmentClone();

        public static Attachment AsAttachmentClone(this IAttachment attachment) => attachment == null ? null : new Attachment
        {
            File = attachment.File,
            ContentType = attachment.ContentType,
            Name = attachment.Name,
            Properties = attachment.Properties?.ToDictionary(p => p.Key, p => p.Value)
        };

        public static Attachment[] AsAttachments(this IEnumerable<IAttachment> attachments) => attachments?.Select(AsAttachment).ToArray();
    }
}
