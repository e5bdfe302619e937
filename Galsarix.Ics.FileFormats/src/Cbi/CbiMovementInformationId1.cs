/*
 * Movement identification record built straight on RecordBase rather than CbiFileRecord, so it has
 * no RecordType or date helpers. Each property slices raw text from the line on every access, with
 * the message and end-to-end identifiers covering positions 17–51 and 52–86.
 */
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Cbi
{
    public class CbiMovementInformationId1 : RecordBase
    {
        public CbiMovementInformationId1(string record) : base(record)
        {
        }

        public CbiMovementInformationId1(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public CbiMovementInformationId1(int length) : base(length)
        {
        }

        public string ProgressiveNumber => GetField(4, 10);

        public string ProgressiveMovement => GetField(11, 13);

        public string StructureFlag => GetField(14, 16);

        public string UnivocalMessage => GetField(17, 51);

        public string EndToEndIdentification => GetField(52, 86);
    }
}
