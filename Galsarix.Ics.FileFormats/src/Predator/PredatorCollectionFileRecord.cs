/*
 * Base for Predator collection records: it keeps a one-character record type at position 1, set
 * when a new record is built and read back from a parsed line.
 */
using System;

namespace Galsarix.Ics.FileFormats.Predator
{
    public abstract class PredatorCollectionFileRecord : PredatorFileRecord
    {
        protected PredatorCollectionFileRecord(int length, char recordType)
            : base(length)
        {
            RecordType = recordType;
        }

        protected PredatorCollectionFileRecord(Line line)
            : base(line)
        {
        }

        public char RecordType
        {
            // Reading throws when position 1 holds no character.
            get { return GetChar(1) ?? throw new Exception("RecordType is not specified"); }
            private set { SetChar(1, value); }
        }
    }
}
