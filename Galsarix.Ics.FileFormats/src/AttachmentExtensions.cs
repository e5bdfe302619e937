/*
 * GetMediaType chooses a media type from three sources in turn: the declared content type, then
 * sniffing the file bytes, then the file name. The AddToProperties overloads turn typed values
 * into invariant-culture strings, store them under the key through AddOrCreate, assign the result
 * back to Properties, and return the same attachment so calls can be chained.
 */
using Galsarix.Ics.Library;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Galsarix.Ics.FileFormats
{
    public static class AttachmentExtensions
    {
        public static string GetMediaType([NotNull] this IAttachment attachment)
        {
            if (attachment == null)
                throw new ArgumentNullException(nameof(attachment));

            // A content type is trusted only if it contains '/' and is longer than three
            // characters. So "pdf" is rejected for lacking a slash, and "a/b" for being too short.
            if (!string.IsNullOrWhiteSpace(attachment.ContentType) && attachment.ContentType.Contains("/") && attachment.ContentType.Length > 3)
                return attachment.ContentType;
            if (attachment.File.IsNotNullOrEmpty())
            {
                var mimeType = attachment.File.TryGetMimeType();
                if (mimeType.IsNotNullOrEmpty())
                    return mimeType;
            }

            // Last resort: the type is derived from the attachment name.
            return MimeContentType.GetContentType(attachment.Name);
        }

        public static Attachment AddToProperties(this Attachment attachment, string key, bool? value)
        {
            // A null bool is stored as null; otherwise it is stored as bool.TrueString or
            // bool.FalseString.
            attachment.Properties = attachment.Properties.AddOrCreate(key, !value.HasValue ? null : value.Value ? bool.TrueString : bool.FalseString);

            return attachment;
        }
        public static Attachment AddToProperties(this Attachment attachment, string key, DateTime? value)
        {
            // DateTime values use the sortable "s" pattern, which carries no offset.
            attachment.Properties = attachment.Properties.AddOrCreate(key, !value.HasValue ? null : value.Value.ToInvariantCultureString("s"));

            return attachment;
        }

        public static Attachment AddToProperties(this Attachment attachment, string key, DateTimeOffset? value)
        {
            // DateTimeOffset values use the round-trip "o" pattern, which keeps the offset.
            attachment.Properties = attachment.Properties.AddOrCreate(key, !value.HasValue ? null : value.Value.ToInvariantCultureString("o"));

            return attachment;
        }

        public static Attachment AddToProperties(this Attachment attachment, string key, Guid? value)
        {
            attachment.Properties = attachment.Properties.AddOrCreate(key, !value.HasValue ? null : value.Value.ToString());

            return attachment;
        }
        public static Attachment AddToProperties(this Attachment attachment, string key, decimal? value)
        {
            // The nullable value is formatted with the invariant culture, so the decimal separator
            // does not depend on the machine's culture.
            attachment.Properties = attachment.Properties.AddOrCreate(key, value.ToInvariantCultureString());

            return attachment;
        }
        public static Attachment AddToProperties(this Attachment attachment, string key, long? value)
        {
            attachment.Properties = attachment.Properties.AddOrCreate(key, value.ToInvariantCultureString());

            return attachment;
        }
        public static Attachment AddToProperties(this Attachment attachment, string key, string value)
        {
            attachment.Properties = attachment.Properties.AddOrCreate(key, value);

            return attachment;
        }
    }
}
