/*
 * Models the code-00 file start line. It holds identification, creation timestamp, sending number,
 * file type and file type name. Created converts between DateTime and the 20-character timestamp
 * text, so either can be set; the writer uses whichever applies.
 */
using Galsarix.Ics.Library;
using System;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInStartRecord : TotalInRecord
    {
        public TotalInStartRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "00") throw new Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInStartRecord()
        {
            TransactionCode = "00";
        }

        public string Identification { get { return GetField(3, 14); } set { SetField(3, 14, value); } }

        /// <summary>
        /// The format yyyyMMddHHmmssffffff is 20 characters, exactly filling the timestamp field at
        /// positions 15 to 34.
        /// </summary>
        public DateTime Created { get { return CreatedTimestamp.ParseDateExact("yyyyMMddHHmmssffffff"); } set { CreatedTimestamp = value.ToString("yyyyMMddHHmmssffffff"); } }

        public string CreatedTimestamp { get { return GetField(15, 34); } set { SetField(15, 34, value); } }

        /// <summary>
        /// Positions 35 to 36 leave room for a two-digit sending number only.
        /// </summary>
        public int SendingNumber { get { return GetInt32(35, 36); } set { SetInt32(35, 36, value); } }

        public string FileType { get { return GetField(37, 39); } set { SetField(37, 39, value); } }

        public string FileTypeName { get { return GetField(40, 49); } set { SetField(40, 49, value); } }
    }
}
