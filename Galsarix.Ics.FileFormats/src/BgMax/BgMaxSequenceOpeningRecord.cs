/*
 * Reads and writes a BgMax sequence opening record: transaction code 05, the payee bankgiro and
 * plusgiro numbers, and the currency. The number setters pad with a fill character and fail on
 * values too long for the field, while the getters strip that padding again.
 */
using System;
using static Galsarix.Ics.FileFormats.RecordBase;
using static Galsarix.Ics.Library.StringExtensions;

namespace Galsarix.Ics.FileFormats.BgMax
{
    /// <summary>
    /// Element 04 B - 05-post           Sekvensinledning
    /// Inledningspost för varje sekvens.               
    /// </summary>
    public class BgMaxSequenceOpeningRecord : BgMaxRecord
    {
        public BgMaxSequenceOpeningRecord(String record, int lineNumber) : base(record, lineNumber)
        {
        }

        public BgMaxSequenceOpeningRecord()
        {
            TransactionCode = "05";
        }

        /// <summary>
        /// Position 3 - 12.
        /// </summary>
        public String PayeeBankgiroNumber
        {
            // Leading zeros and spaces are stripped, so a stored 0000123456 reads as 123456, and
            // an all-zero field reads as empty.
            get => GetField(3, 12).TrimStart(new char[] { '0', ' ' });
            set => SetField(3, 12, value, true, FieldSizeExceededBehavior.Fail, '0');
        }
        
        /// <summary>
        /// Position 13 - 22.
        /// </summary>
        public String PayeePlusgiroNumber
        {
            get => GetField(13, 22).TrimStart(new char[] { '0', ' ' });
            // A null or empty plusgiro is filled with spaces instead of zeros, so the field stays
            // blank rather than reading as a zero number.
            set => SetField(13, 22, value, true, FieldSizeExceededBehavior.Fail, value.IsNullOrEmpty() ? ' ' : '0');
        }

        /// <summary>
        /// Position 23 - 25.
        /// </summary>
        public String Currency
        {
            get => GetField(23, 25); 
            set => SetField(23, 25, value);
        }
    }
}
