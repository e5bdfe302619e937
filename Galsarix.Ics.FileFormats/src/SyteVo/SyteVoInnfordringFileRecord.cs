/*
 * Base for fixed-width records whose first two characters hold the record type, adding yyyyMMdd
 * date and signed-amount helpers over RecordBase's field accessors.
 */
using System;

using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SyteVo
{

    public abstract class SyteVoInnfordringFileRecord : RecordBase
    {
        private const string DateFormat = "yyyyMMdd";

        protected SyteVoInnfordringFileRecord(int length, int recordType) : base(length)
        {
            // Written at construction, so every record starts with its type.
            RecordType = recordType;
        }

        protected int RecordType
        {
            get { return GetInt32(1, 2); }
            private set { SetInt32(1, 2, value, true, true); }
        }

        protected DateTime? GetDate(int start)
        {
            return GetField(start, start + 7).ParseDateExactNullable(DateFormat);
        }

        protected void SetField(int start, DateTime? value)
        {
            SetField(start, start + 7, value.HasValue ? value.Value.ToString(DateFormat) : null);
        }

        protected decimal GetAmount(int start, int end)
        {
            // An amount is a sign character followed by hundredths: sign - with digits 12345 reads
            // as -123.45, and sign 1 also means negative.
            var value = GetField(start + 1, end).ToDecimal() / 100;
            var sign = GetField(start, start);
            return sign == "1" || sign == "-" ? -value : value;
        }

        protected void SetAmount(int start, int end, decimal value, bool absolute = false)
        {
            if (!absolute)
            {
                SetChar(start, value < 0 ? '-' : '0');
            }

            // Absolute mode drops the sign character and writes the magnitude across the whole
            // range; the value is scaled to hundredths and formatted with no decimals.
            SetField(start + (absolute ? 0 : 1), end, (Math.Abs(value) * 100).ToString("0"), true, FieldSizeExceededBehavior.Fail, '0');
        }
        protected void SetAmount(int start, int end, decimal? value, bool absolute = false)
        {
            if (value.HasValue)
            {
                SetAmount(start, end, value.Value, absolute);
            }
            else
            {
                // Null clears the whole range, the sign position included.
                SetField(start, end, null);
            }
        }

    }
}
