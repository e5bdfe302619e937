/*
 * Models the code-62 sender address line. The parsing constructor rejects any other code, and the
 * line holds two address fields of 35 positions each.
 */
using System;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInSenderAddressRecord : TotalInRecord
    {
        public TotalInSenderAddressRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "62") throw new Exception("Invalid transaction code" + TransactionCode);
        }
        /// <summary>
        /// Creates an empty sender address line with transaction code 62.
        /// </summary>
        public TotalInSenderAddressRecord()
        {
            SetField(1, 2, "62");
        }

        /// <summary>
        /// Fields 3 to 37 and 38 to 72 split the line into two equal address parts.
        /// </summary>
        public string Address1 { get { return GetField(3, 37); } set { SetField(3, 37, value); } }

        public string Address2 { get { return GetField(38, 72); } set { SetField(38, 72, value); } }
    }
}
