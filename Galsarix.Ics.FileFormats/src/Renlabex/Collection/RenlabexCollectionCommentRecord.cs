/*
 * Models a free-text comment line with an optional date, built empty for writing or parsed from a
 * line of text.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    public class RenlabexCollectionCommentRecord : RenlabexCollectionRecord
    {
        public RenlabexCollectionCommentRecord()
            : base(130) => RecordType = RenlabexCollectionRecordType.Comment;

        /// <summary>
        /// If the base parse leaves the type NotSet, the line is accepted as a comment; any other
        /// parsed type throws NotSupportedException.
        /// </summary>
        public RenlabexCollectionCommentRecord(string record, int lineNumber)
            : base(record, lineNumber)
        {
            if (RecordType == RenlabexCollectionRecordType.NotSet)
                RecordType = RenlabexCollectionRecordType.Comment;
            if (RecordType != RenlabexCollectionRecordType.Comment)
                throw new NotSupportedException("RenlabexCollectionCommentRecord requires RecordType == " + RenlabexCollectionRecordType.Comment);
        }

        public string Comment
        {
            get => GetField(3, 62);
            set => SetField(3, 62, value);
        }

        public DateTime? CommentDate
        {
            get
            {
                // A blank date field reads as null; otherwise the field is parsed exactly as
                // yyyyMMdd with the invariant culture. The setter writes the same format and
                // passes null through when the date is cleared.
                var v = GetField(63, 70).IfNotNullOrWhiteSpace();
                return v == null ? null : (DateTime?) v.ParseDateExact("yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            set => SetField(63, 70, value?.ToInvariantCultureString("yyyyMMdd"));
        }
    }
}
