/*
 * Holds one raw line and reads its header fields from fixed positions on every access. The typed
 * record classes wrap an instance of it.
 */
using Galsarix.Ics.FileFormats.DanskBetalingsservice;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice.Records
{
    public class DanishPaymentFileRecord : IDanishPaymentFileRecord
    {

        public DanishPaymentFileRecord(string line)
        {
            this.Raw = line;

        }

        public string Raw { get; private set; }

        public string FormatCode
        {
            get
            {
                return this.GetValue(1, 2);
            }
        }
        public int RecordType
        {
            get
            {
                return this.GetInt32(3, 5);
            }
        }

        public int RecordOrSectionNumber
        {
            get
            {
                return this.GetInt32(14, 17);
            }
        }

        /// <summary>
        /// Reads the same 14–17 span as RecordOrSectionNumber. The iterator uses this name only for
        /// record type 42.
        /// </summary>
        public int TransactionCode
        {
            get
            {
                return this.GetInt32(14, 17);
            }
        }


    }
}
