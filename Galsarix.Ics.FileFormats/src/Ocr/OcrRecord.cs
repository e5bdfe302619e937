/*
 * Stores one fixed-width OCR line of 80 characters and reads or writes its header columns through
 * the Get and Set extension helpers. The parameterless constructor gives an all-'0' line for
 * building new records, while the string constructor accepts only exactly 80 characters. Wrapper
 * classes share one instance and address their own field columns in the same Raw text.
 */
using System;
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrRecord : IOcrRecord
    {
        public OcrRecord()
        {
            Raw = new string('0', 80);
        }

        public OcrRecord(string raw)
        {
            if (raw.Length != 80)
            {
                throw new ArgumentException("Length of record " + raw + " is not 80 characters", nameof(raw));
            }

            Raw = raw;
        }

        /// <summary>
        /// Raw can be replaced after construction without the 80-character check.
        /// </summary>
        public string Raw { get; set; }

        /// <summary>
        /// Header layout: columns 1–2 hold the format code, 3–4 the service, 5–6 the type number
        /// and 7–8 the record type.
        /// </summary>
        public string FormatCode
        {
            get {return this.GetString(1, 2); }
            set {this.SetValue(1, 2, value); }
        }

        public int Service
        {
            get { return this.GetInt32(3, 4); }
            set { this.SetValue(3, 4, value); }
        }
        
        public int TypeNumber 
        {
            get { return this.GetInt32(5, 6); }
            set { this.SetValue(5, 6, value); }
        }

        public int RecordType
        {
            get { return this.GetInt32(7, 8); }
            set { this.SetValue(7, 8, value); }
        }

        public override string ToString()
        {
            return Raw;
        }
    }
}
