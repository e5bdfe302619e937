/*
 * Reads and writes the start record of a BgMax file as fixed-position text fields stored by the
 * BgMaxRecord base class. One constructor wraps an existing line for parsing, and the
 * parameterless one fills in the values for a new record.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.BgMax
{
    public class BgMaxStartRecord : BgMaxRecord
    {
        public BgMaxStartRecord(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public BgMaxStartRecord() : base()
        {
            TransactionCode = "01";
            LayoutName = "BGMAX";
            LayoutVersion = "01";
            IsTestFile = false;
        }

        public string LayoutName
        {
            get { return GetField(3, 22); }
            // Private setter, so in this class layout name and version are set only by the
            // parameterless constructor.
            private set { SetField(3, 22, value); }
        }

        public string LayoutVersion
        {
            get { return GetField(23, 24); }
            private set { SetField(23, 24, value); }
        }


        public DateTime Created
        {
            // The 20-character format, from year down to millionths of a second, fills the 25–44
            // field.
            get { return CreatedTimestamp.ParseDateExact("yyyyMMddHHmmssffffff");  }
            set { CreatedTimestamp = value.ToString("yyyyMMddHHmmssffffff"); }
        }

        public string CreatedTimestamp
        {
            get { return GetField(25, 44); }
            set { SetField(25, 44, value); }
        }

        public bool IsTestFile
        {
            get
            {
                // Any character other than 'T' or 'P', including a missing one, throws instead of
                // defaulting.
                var code = GetChar(45);
                if ((int?)code == (int)'T')
                    return true;
                if ((int?)code == (int)'P')
                    return false;

                throw new Exception("Unexpected value " + code);
            }
            set { SetChar(45, value ? (char?)'T' : (char?)'P'); } 
        }
    }
}
