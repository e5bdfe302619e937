/*
 * Models the code-61 sender name line. The parsing constructor rejects any other code, the empty
 * constructor stamps 61, and two name fields cover positions 3 to 72.
 */
using System;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInSenderNameRecord : TotalInRecord
    {
        public TotalInSenderNameRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "61") throw new Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInSenderNameRecord()
        {
            TransactionCode = "61";
        }

        public string Name1 { get { return GetField(3, 37); } set { SetField(3, 37, value); } }

        public string Name2 { get { return GetField(38, 72); } set { SetField(38, 72, value); } }
    }
}
