/*
 * Shared base for the Agresso collection records: it exposes the three-character record type at
 * positions 1 to 3 and the raw line. The reader builds plain instances to sort lines by type
 * before parsing each line as its specific record.
 */
using System.Diagnostics.CodeAnalysis;

namespace Galsarix.Ics.FileFormats.Agresso
{
    public class AgressoCollectionFileRecordBase : RecordBase
    {
        public string DateFormat => "yyyyMMdd";

        public AgressoCollectionFileRecordBase(string record, int lineNumber = 0)
           : this(new Line(lineNumber, record))
        {
        }

        public AgressoCollectionFileRecordBase([NotNull] Line line)
            : base(line)
        {
        }

        protected AgressoCollectionFileRecordBase(int length)
             : base(length)
        {
        }

        public string RecordType
        {
            get { return GetField(1, 3); }
            set { SetField(1, 3, value); }
        }

        public string GetRecordAsString()
        {
            return Record;
        }
    }
}
