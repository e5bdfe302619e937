using System;
using System.Collections.Generic;
using System.Linq;
using MimeKit;

namespace Galsarix.Ics.Client.Files
{
    public static class MimeKitExtensions
    {
        /// <summary>
        /// Attachments are found by disposition or by file name. This also catches parts whose
        /// disposition is inline but that carry a name.
        /// </summary>
        public static List<MimeEntity> FindAttachments(this MimeMessage message)
        {
            var attachments = new List<MimeEntity>();
            attachments.AddRange(message.BodyParts.Where(IsAttachmentExtended));

            // Sometimes the body part can be an atachment (if there are no text body)
            if (message.Body != null && IsAttachmentExtended(message.Body) && !attachments.Contains(message.Body))
            {
                attachments.Add(message.Body);
            }

            return attachments;
        }

        /// <summary>
        /// Throws on null, so FindAttachments checks message.Body, which is null for a message with no
        /// body, before it calls this.
        /// </summary>
        private static bool IsAttachmentExtended(MimeEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            return entity.IsAttachment || (entity.ContentDisposition != null && !string.IsNullOrEmpty(entity.ContentDisposition.FileName)) || (entity.ContentType != null && !string.IsNullOrEmpty(entity.ContentType.Name));
        }

    }
}
