/*
 * Opening record of a CBI file; it adds no fields and reads sender, receiver, creation date and
 * support name through its base class.
 */
namespace Galsarix.Ics.FileFormats.Cbi
{
    public class CbiFileRecordHeader : CbiFileRunningSections
    {
        public CbiFileRecordHeader(string record) : base(record)
        {
        }

        public CbiFileRecordHeader(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public CbiFileRecordHeader(int length) : base(length)
        {
        }
    }
}
