/*
 * Declares string constants that all share the Attachment. prefix; as const values they are copied
 * into callers at compile time.
 */
namespace Galsarix.Ics.FileFormats.CustomProperties
{
    public static class AttachmentCustomProperty
    {
        public const string SourceEntryId = "Attachment.SourceEntryId";
        public const string CreatedTimestamp = "Attachment.CreatedTimestamp";
        public const string CreatedTicks = "Attachment.CreatedTicks";
        public const string ModifiedTimestamp = "Attachment.ModifiedTimestamp";
        public const string DeletedTimestamp = "Attachment.DeletedTimestamp";
        /// <summary>
        /// IsDeleted and DeletedTimestamp are separate keys; nothing here ties their values
        /// together.
        /// </summary>
        public const string IsDeleted = "Attachment.IsDeleted";
        public const string OrderNumber = "Attachment.OrderNumber";
        public const string Text = "Attachment.Text";
    }
}
