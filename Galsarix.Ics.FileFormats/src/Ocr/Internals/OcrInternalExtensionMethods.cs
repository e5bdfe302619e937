using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ocr.Internals
{
    internal static class OcrInternalExtensionMethods
    {
        public static IOcrRecord AsDirekteRemitteringRecord(this OcrRecord record)
        {
            return new DirekteRemitteringTransactionRecordWrapper(record);
        }

        public static IOcrDirekteRemitteringAmount1Record AsDirekteRemitteringAmount1Record(this OcrRecord record)
        {
            return new OcrDirekteRemitteringAmount1RecordWrapper(record);
        }

        public static IOcrAmount1Record AsAmount1Record(this OcrRecord record)
        {
            return new OcrAmount1RecordWrapper(record);
        }

        public static IAutogiroAmount1Record AsAutogiroAmount1Record(this OcrRecord record)
        {
            return new AutogiroAmount1RecordWrapper(record);
        }

        public static IAutogiroAmount2Record AsAutogiroAmount2Record(this OcrRecord record)
        {
            return new OcrAutogiroAmount2RecordWrapper(record);
        }

        public static IOcrAmount2Record AsAmount2Record(this OcrRecord record)
        {
            return new OcrAmount2RecordWrapper(record);
        }

        public static IOcrStartJobRecord AsStartJobRecord(this OcrRecord record)
        {
            return new OcrStartJobRecordWrapper(record);
        }

        public static IOcrStartDirekteRemitteringJobRecord AsDirekteRemitteringStartJobRecord(this OcrRecord record)
        {
            return new OcrStartDirekteRemitteringJobRecordWrapper(record);
        }

        public static IOcrStartAutogiroJobRecord AsStartAutogiroJobRecord(this OcrRecord record)
        {
            return new OcrStartAutogiroJobRecordWrapper(record);
        }

        public static IOcrStopAutogiroJobRecord AsStopAutogiroJobRecord(this OcrRecord record)
        {
            return new OcrStopAutogiroJobRecordWrapper(record);
        }

        public static IOcrStopDirekteRemitteringJobRecord AsStopDirekteRemitteringJobRecord(this OcrRecord record)
        {
            return new OcrStopDirekteRemitteringJobRecordWrapper(record);
        }

        public static IOcrStopJobRecord AsStopJobRecord(this OcrRecord record)
        {
            return new OcrStopJobRecordWrapper(record);
        }

        public static IOcrStartSendingRecord AsStartSendingRecord(this OcrRecord record)
        {
            return new OcrStartSendingRecord(record);
        }

        public static IOcrStopSendingRecord AsStopSendingRecord(this OcrRecord record)
        {
            return new OcrStopSendingRecord(record);
        }

        /// <summary>
        /// Positions are 1-based and inclusive; the value must fill the field exactly or an
        /// exception is thrown, so no write can shift later fields.
        /// </summary>
        private static void SetValueInner(this OcrRecord record, int start, int end, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            if (value.Length != end - start + 1)
            {
                throw new InvalidOperationException("Length of value does not match");
            }
            var raw = record.Raw;
            // Substring(end) keeps everything after the field, because the 1-based end equals the
            // 0-based index of the next character.
            record.Raw = raw.Substring(0, start - 1) + value + raw.Substring(end);
        }
        /// <summary>
        /// Sets a string value on a 1-based index of the record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="start">1st index of value. 1-based.</param>
        /// <param name="end">Inclusive 2nd index of value. 1-based.</param>
        /// <param name="value">The string value set.</param>
        public static void SetValue(this OcrRecord record, int start, int end, string value, bool leftAligned = false)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            var len = end - start + 1;
            // Text is space-padded to the field width, right-aligned by default; a value longer
            // than the field still throws.
            SetValueInner(record, start, end, leftAligned ? value.PadRight(len) : value.PadLeft(len));
        }

        public static decimal GetAmount(this IOcrRecord record, int start, int end)
        {
            // Fields hold øre, so a stored 12345 reads as 123.45.
            return record.GetDecimal(start, end) / 100m;
        }

        public static DateTime GetDate(this IOcrRecord record, int start, int end)
        {
            try
            {
                return record.GetValue(start, end).ParseDateExact("ddMMyy");
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to read date from position " + start + "-" + end + " in record " + record, ex);
            }
        }

        public static DateTime? GetDateNullable(this IOcrRecord record, int start, int end)
        {
            // An all-zero or blank field means no date, so 000000 returns null instead of failing
            // to parse.
            if (((record.GetValue(start, end) ?? "").TrimStart('0')).IsNullOrEmpty())
            {
                return null;
            }
            return record.GetDate(start, end);
        }

        /// <summary>
        /// Sets an integer value on a 1-based index of the record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="start">1st index of value. 1-based.</param>
        /// <param name="end">Inclusive 2nd index of value. 1-based.</param>
        /// <param name="value">The integer value set.</param>
        public static void SetValue(this OcrRecord record, int start, int end, int value)
        {
            record.SetValue(start, end, (long)value);
        }

        /// <summary>
        /// Sets a nullable integer value on a 1-based index of the record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="start">1st index of value. 1-based.</param>
        /// <param name="end">Inclusive 2nd index of value. 1-based.</param>
        /// <param name="value">The nullable integer value set.</param>
        public static void SetValue(this OcrRecord record, int start, int end, int? value)
        {
            // A null value is written as zeros, so it cannot be told apart from 0 when read back.
            record.SetValue(start, end, value ?? 0);
        }

        /// <summary>
        /// Sets an long value on a 1-based index of the record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="start">1st index of value. 1-based.</param>
        /// <param name="end">Inclusive 2nd index of value. 1-based.</param>
        /// <param name="value">The long value set.</param>
        public static void SetValue(this OcrRecord record, int start, int end, long value)
        {
            // The format string of zeros pads to the field width, e.g. 42 in an 8-wide field
            // becomes 00000042; wider numbers throw in SetValueInner.
            record.SetValueInner(start, end, value.ToString(new string('0', end - start + 1)));
        }

        /// <summary>
        /// Sets an decimal value on a 1-based index of the record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="start">1st index of value. 1-based.</param>
        /// <param name="end">Inclusive 2nd index of value. 1-based.</param>
        /// <param name="value">The decimal value set.</param>
        public static void SetValue(this OcrRecord record, int start, int end, decimal value)
        {
            // Digits after the decimal point are rounded away, so an amount must already be whole
            // øre.
            record.SetValueInner(start, end, value.ToString(new string('0', end - start + 1)));
        }

        public static void SetAmount(this OcrRecord record, int start, int end, decimal amount)
        {
            // Converts to øre, e.g. 99.95 becomes 9995, before zero-padding.
            record.SetValue(start, end, amount * 100m);
        }

        public static void SetValue(this OcrRecord record, int start, int end, DateTime value)
        {
            record.SetValueInner(start, end, value.ToString("ddMMyy"));
        }
    }
}
