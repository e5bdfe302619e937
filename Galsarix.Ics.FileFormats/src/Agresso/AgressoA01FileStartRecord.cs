/*
 * Models the fixed-width A01 start record of an Agresso collection file. Parsing a line rejects
 * any record whose type is not A01, while the parameterless constructor builds a blank record
 * prefilled with type, name and format. Each property reads or writes one fixed slice of that
 * record.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Agresso
{
    public class AgressoA01FileStartRecord : AgressoCollectionFileRecordBase
    {
        public AgressoA01FileStartRecord(string record, int lineNumber = 0) : base(new Line(lineNumber, record))
        {
            if (RecordType != "A01") throw new NotSupportedException("All A01 records must start with A01. This record started with: " + RecordType + " Full line: " + record);
        }

        /// <summary>
        /// The fields run back to back from position 4 to 39, so 39 is the full record width and
        /// User fills the last slice.
        /// </summary>
        public AgressoA01FileStartRecord() : base(39)
        {
            RecordType = "A01";
            Name = "AGRESSO";
            FileFormat = "50";
        }

        public string Name
        {
            get => GetField(4, 10);
            set => SetField(4, 10, value);
        }

        public string FileFormat
        {
            get => GetField(11, 13);
            set => SetField(11, 13, value);
        }

        public string BatchId
        {
            get => GetField(14, 25);
            set => SetField(14, 25, value);
        }

        public DateTime? Date
        {
            // A null slice gives a null date, and setting null passes null straight to SetField.
            get => GetField(26, 33)?.TryParseDateExact(DateFormat);
            set => SetField(26, 33, value?.ToInvariantCultureString(DateFormat));
        }

        public string User
        {
            get => GetField(34, 39);
            set => SetField(34, 39, value);
        }

        public override string ToString() => $"[{nameof(AgressoA01FileStartRecord)}] {nameof(BatchId)}={BatchId},{nameof(Date)}={Date:yyyy-MM-dd},{nameof(User)}={User}";
    }
}
