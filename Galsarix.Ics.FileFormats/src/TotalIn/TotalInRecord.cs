/*
 * Base for fixed-width TotalIn records that adds typed access over RecordBase's inclusive
 * start/end field positions: dates as eight-character yyyyMMdd text, amounts as unsigned digit
 * strings scaled by a power of ten, and a transaction code in positions 1-2.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.TotalIn
{
    public abstract class TotalInRecord : RecordBase
    {
        private const string DateFormat = "yyyyMMdd";

        protected TotalInRecord(string record, int lineNumber)
            : base(record, lineNumber)
        {
        }

        /// <summary>
        /// Builds an empty record of length 80 for writing.
        /// </summary>
        protected TotalInRecord()
            : base(80)
        {
        }

        /// <summary>
        ///     Transaktionskode (2 siffor) (1-2)
        ///     Bestämmer vilken typ posten har
        /// </summary>
        public string TransactionCode
        {
            get => GetField(start: 1, end: 2);
            protected set => SetField(start: 1, end: 2, value: value);
        }

        public void SetInt32(int start, int end, int? value)
        {
            base.SetInt32(start, end, value, true, true);
        }

        public DateTime? GetDateNullable(int start)
        {
            // The range start to start+7 spans eight characters, e.g. start 3 covers positions
            // 3-10.
            return GetField(start, start + 7).ParseDateExactNullable(DateFormat);
        }

        public DateTime GetDate(int start)
        {
            return GetField(start, start + 7).ParseDateExact(DateFormat);
        }

        public void SetDate(int start, DateTime? value)
        {
            SetField(start, start + 7, value?.ToString(DateFormat));
        }

        public decimal GetAmount(int start, int end, int numberOfDecimals = 2)
        {
            // Digits "12345" with two decimals give 123.45.
            return GetField(start, end).ToDecimal() / 10m.Pow(numberOfDecimals);
        }

        public void SetAmount(int start, int end, decimal value, int numberOfDecimals = 2)
        {
            // Abs drops the sign, so -1.5 with two decimals is written as "150", padded with '0',
            // and an over-long value fails.
            SetField(start, end, (System.Math.Abs(value) * 10m.Pow(numberOfDecimals)).ToString("0"), true, FieldSizeExceededBehavior.Fail, '0');
        }
    }
}
