/*
 * Closing record of a CBI file: it inherits sender, receiver, creation date and support name and
 * adds the report and record counts, both returned as raw text.
 */
namespace Galsarix.Ics.FileFormats.Cbi
{
    public class CbiFileRecordFooter : CbiFileRunningSections
    {
        public CbiFileRecordFooter(string record) : base(record)
        {
        }

        public CbiFileRecordFooter(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public CbiFileRecordFooter(int length) : base(length)
        {
        }

        public string NumberOfReports => GetField(46, 52);

        public string NumberOfRecords => GetField(83, 89);
    }
}
