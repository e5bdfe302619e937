/*
 * Fields shared by the header and footer records, sliced from the line on every access and
 * returned as raw strings; the four fields sit back to back from position 4 to 39.
 */
namespace Galsarix.Ics.FileFormats.Cbi
{
    public class CbiFileRunningSections : CbiFileRecord
    {
        public CbiFileRunningSections(string record) : base(record)
        {
        }

        public CbiFileRunningSections(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public CbiFileRunningSections(int length) : base(length)
        {
        }

        public string Sender => GetField(4, 8);
        public string Receiver => GetField(9, 13);
        /// <summary>
        /// Kept as text; the inherited date helpers can convert it.
        /// </summary>
        public string CreationDate => GetField(14, 19);
        public string SupportName => GetField(20, 39);
    }
}
