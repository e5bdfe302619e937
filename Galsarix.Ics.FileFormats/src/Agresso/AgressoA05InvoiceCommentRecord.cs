/*
 * Parses and builds one fixed-width A05 line: a comment line that belongs to an invoice. The
 * comment is linked to its A04 record through InvoiceIdNumber and ordered among its siblings by
 * CommentLineNumber. The reader uses the text as plain invoice text or, when it starts with a
 * configured prefix, as a KID or an e-mail address.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Agresso
{
    public class AgressoA05InvoiceCommentRecord : AgressoCollectionFileRecordBase
    {
        public AgressoA05InvoiceCommentRecord(string record, int lineNumber = 0)
            : base(new Line(lineNumber, record))
        {
            // 1: Record Type: The RecordType of an AgressoA05InvoiceCommentRecord record must be "A05".

            if (RecordType != "A05")
                throw new NotSupportedException("All A05 records must start with A05. This record started with: " + RecordType + " Full line: " + record);
        }

        /// <summary>
        /// A new comment record is 130 characters long, ending with CommentIdNumber, and only its
        /// type is stamped.
        /// </summary>
        public AgressoA05InvoiceCommentRecord() : base(length: 130)
        {
            this.RecordType = "A05";
        }

        // Fakturanr: Identifieseringsnr på den enkelte
        // faktura tildelt av kreditor.
        public string InvoiceIdNumber
        {
            get { return GetField(4, 33); }
            set { SetField(4, 33, value); }
        }

        /// <summary>
        /// The reader sorts an invoice's comments by this number before joining them, so it sets
        /// their order whatever their position in the file.
        /// </summary>
        public int CommentLineNumber
        {
            get { return GetInt32(34, 42); }
            set { SetInt32(34, 42, value, true); }
        }

        /// <summary>
        /// Holds at most 50 characters, positions 43 to 92.
        /// </summary>
        public string Text
        {
            get { return GetField(43, 92); }
            set { SetField(43, 92, value); }
        }

        public DateTime? CommentDate
        {
            get
            {
                string commentDateAsString = GetField(93, 100);
                if (commentDateAsString == null)
                    return null;
                return DateTimeExtensions.TryParseDateExact(commentDateAsString, DateFormat);
            }
            set { SetField(93, 100, value == null ? null : value.Value.ToInvariantCultureString(DateFormat)); }
        }

        public string CommentIdNumber
        {
            get { return GetField(101, 130); }
            set { SetField(101, 130, value); }
        }

        public override string ToString()
        {
            return $"[{nameof(AgressoA05InvoiceCommentRecord)}] InvoiceId={InvoiceIdNumber},CommentLineNumber={CommentLineNumber},CommentIdNumber={CommentIdNumber}";
        }
    }
}
