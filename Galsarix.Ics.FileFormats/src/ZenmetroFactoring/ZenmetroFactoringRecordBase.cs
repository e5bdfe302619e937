/*
 * Shared base for fixed-width records that adds helpers for reading signed amounts and ddMMyy
 * dates from given character positions.
 */
using System;

using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.ZenmetroFactoring {
    public class ZenmetroFactoringRecordBase : RecordBase {
        protected const string ShortDateFormat = "ddMMyy";

        public ZenmetroFactoringRecordBase(string @record, int lineNumber) : base(@record, lineNumber) { }

        public ZenmetroFactoringRecordBase(int recordLength) : base(recordLength) { }

        /// <summary>
        /// The field's first character is a sign flag, with K meaning negative, and the rest is
        /// read in hundredths, so K000012345 gives -123.45.
        /// </summary>
        protected decimal GetAmount(int start, int end) {
            var asString = GetField(start, end);
            var isCredit = asString.Sub(0, 1).EqualText("K");
            var asDecimal = asString.Substring(1).ToDecimal() / 100;

            return (isCredit ? -1 : 1) * asDecimal;
        }

        /// <summary>
        /// Passes start and start + 5 to GetField, which spans the six characters a ddMMyy date
        /// needs.
        /// </summary>
        protected DateTime? GetDateNullable(int start) => GetField(start, start + 5).ParseDateExactNullable(ShortDateFormat);
    }
}
