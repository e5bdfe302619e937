/*
 * Lays out the shared columns of the 128-column voucher lines, with concrete subclasses supplying
 * the rest. Client, debtor and voucher numbers are zero-padded on write. Dates and amounts go
 * through the yyMMdd and hundredths conversions of the base class.
 */
using System;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.SgFinans
{
    public abstract class SgFinansVoucherRecord : SgFinansRecordBase
    {
        public static readonly int RecordLength = 128;

        protected SgFinansVoucherRecord() : base(RecordLength)
        {
        }

        protected SgFinansVoucherRecord(string record, int lineNumber) : base(record, lineNumber)
        {
        }

        public string ClientNumber
        {
            get { return GetField(2, 5); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                SetField(2, 5, value.PadLeft(4, '0'));
            }
        }

        public string DebtorNumber
        {
            // Leading zeros are trimmed on read, so "000004711" returns "4711".
            get { return GetField(6, 14).TrimStart('0'); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                SetField(6, 14, value.PadLeft(9, '0'));
            }
        }

        public long VoucherNumber
        {
            get { return GetInt64(15, 22); }
            set
            {
                // Zero is treated as unset and rejected. Other values are zero-padded to 8
                // columns, so 42 becomes "00000042".
                if (value == 0)
                    throw new ArgumentNullException(nameof(value));
                SetField(15, 22, value.ToString("0", CultureInfo.InvariantCulture).PadLeft(8, '0'));
            }
        }

        public DateTime Date
        {
            // Required: an empty or invalid date makes GetDate throw.
            get { return GetDate(23); }
            set { SetDate(23, value); }
        }

        public DateTime? DateDue
        {
            // Returns null when the field is blank or all zeros.
            get { return GetDateNullable(29); }
            set { SetDate(29, value); }
        }

        public virtual decimal Amount
        {
            // The setter accepts only a non-null value, but the getter throws when the field is
            // empty. The sign is not stored.
            get { return GetAmount(35, 45) ?? throw new Exception("Amount was not specified");  }
            set { SetAmount(35, 45, value); }
        }

        public string Text
        {
            get { return GetField(59, 98); }
            set { SetField(59, 98, value, FieldSizeExceededBehavior.Trim); }
        }

        public string SalesPersonNumber
        {
            get { return GetField(99, 102); }
            // SalesPersonNumber and ProjectCode share columns 99-102, so setting one replaces the
            // other, and both getters return the same text.
            set { SetField(99, 102, value, FieldSizeExceededBehavior.Trim); }
        }

        public string ProjectCode
        {
            get { return GetField(99, 102); }
            set { SetField(99, 102, value, FieldSizeExceededBehavior.Trim); }
        }

        public string Currency
        {
            get { return GetField(110, 112); }
            set { SetField(110, 112, value); }
        }

        public decimal? CurrencyAmount
        {
            // Uses the same hundredths encoding as Amount, but returns null instead of throwing
            // when the field is empty.
            get { return GetAmount(113, 123); }
            set { SetAmount(113, 123, value); }
        }
    }
}
