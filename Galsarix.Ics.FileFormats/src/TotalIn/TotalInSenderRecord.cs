/*
 * Models the code-60 sender line, holding an account number, a one-position origin code and an
 * organisation number. The parsing constructor rejects any other code, and the empty constructor
 * stamps 60.
 */
using System;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInSenderRecord : TotalInRecord
    {
        public TotalInSenderRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "60") throw new Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInSenderRecord()
        {
            TransactionCode = "60";
        }

        public string AccountNumber { get { return GetField(3, 38); } set { SetField(3, 38, value); } }

        /// <summary>
        /// The origin code occupies a single position, 39.
        /// </summary>
        public string OriginCode { get { return GetField(39, 39); } set { SetField(39, 39, value); } }
        public string OrganisationNumber { get { return GetField(40, 59); } set { SetField(40, 59, value); } }
    }
}
