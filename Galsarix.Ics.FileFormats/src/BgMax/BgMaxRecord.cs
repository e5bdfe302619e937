/*
 * Common base for BgMax lines: it wraps a parsed line with its line number or starts a new record
 * by passing 80 to the base, and it gets and sets the two-character transaction code at positions
 * 1 to 2.
 */
using System;

namespace Galsarix.Ics.FileFormats.BgMax
{
    public class BgMaxRecord : RecordBase
    {
        public BgMaxRecord(String record, int lineNumber) : base(record, lineNumber)
        {
        }

        public BgMaxRecord() : base(80)
        {
        }
        
        /// <summary>
        /// Position 1.
        /// </summary>
        public String TransactionCode
        {
            get => GetField(1, 2);
            set => SetField(1, 2, value);
        }
    }

}
