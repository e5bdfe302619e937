/*
 * Wraps the closing record of the whole file, code "99", whose only field is a line count in
 * columns 3 to 17; TotalInFile yields it last.
 */
namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInEndRecord: TotalInRecord
    {
        public TotalInEndRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "99")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInEndRecord()
        {
            TransactionCode = "99";
        }

        public int LineCount { get => GetInt32(3, 17); set => SetInt32(3, 17, value); }
    }
}
