/*
 * Wraps an OcrRecord as amount record 2 of an OCR transaction, exposing a read-only transaction
 * type and writable transaction number, form number, optional reference, posting date and debit
 * account.
 */
using System;
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrAmount2RecordWrapper : OcrRecordWrapperBase, IOcrAmount2Record
    {
        public OcrAmount2RecordWrapper(OcrRecord record) : base(record)
        {
        }

        public int TransactionType => Record.GetInt32(5, 6);

        public int TransactionNumber
        {
            get { return Record.GetInt32(9, 15); }
            set { Record.SetValue(9, 15, value); }
        }

        /// <summary>
        /// Ten positions need a long, since ten-digit values can exceed the int range.
        /// </summary>
        public long FormNumber
        {
            get { return Record.GetInt64(16, 25); }
            set { Record.SetValue(16, 25, value); }
        }

        public int? Reference
        {
            get { return Record.GetInt32Nullable(26, 34); }
            set { Record.SetValue(26, 34, value); }
        }

        public DateTime? PostingDate
        {
            get { return Record.GetDateNullable(42, 47); }
            set
            {
                // The getter can return null for an empty field, but the setter rejects null with
                // ArgumentNullException.
                Record.SetValue(42, 47, value ?? throw new ArgumentNullException("value"));
            }
        }

        public string DebetAccount
        {
            get { return Record.GetString(48, 58); }
            set { Record.SetValue(48, 58, value, false); }
        }
    }
}
