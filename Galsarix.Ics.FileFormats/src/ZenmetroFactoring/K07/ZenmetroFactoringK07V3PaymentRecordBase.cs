/*
 * Base for K07 payment records. It reads the fields that every record type shares from fixed
 * positions in the line. The file-type field must hold 2, so a line of another file type is
 * rejected when it is constructed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.ZenmetroFactoring.K07
{
    public class ZenmetroFactoringK07V3PaymentRecordBase : ZenmetroFactoringRecordBase
    {
        private const string K07FileType = "2";
        /// <summary>
        /// A parsed line whose first field is not 2 throws NotSupportedException here.
        /// </summary>
        protected ZenmetroFactoringK07V3PaymentRecordBase([NotNull] string record, int lineNumber) : base(record, lineNumber)
        {
            if (FileType != K07FileType)
            {
                throw new NotSupportedException($"Record must start with {K07FileType}");
            }
        }

        /// <summary>
        /// Builds an empty record and stamps the file type, so it passes the same check as a parsed
        /// line.
        /// </summary>
        protected ZenmetroFactoringK07V3PaymentRecordBase() : base((2 * 55) + 1)
        {
            FileType = K07FileType; // Always the same for this version
        }

        public string FileType
        {
            get
            {
                return GetField(1, 1, true);
            }
            set
            {
                SetField(1, 1, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        /// <summary>
        /// The K07 reader compares this field with 1 to 4 to decide how a line is handled.
        /// </summary>
        public string RecordType
        {
            get
            {
                return GetField(2, 2, true);
            }
            set
            {
                SetField(2, 2, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string ZenmetroFactoringDebitorNummer
        {
            get
            {
                return GetField(3, 10, true);
            }
            set
            {
                SetField(3, 10, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        /// <summary>
        /// When IsNumber accepts the trimmed text, blanks and leading zeros are removed, so 0001234
        /// becomes 1234. Other values are returned as read.
        /// </summary>
        public string KundensDebitorNummer
        {
            get
            {
                var result = GetField(11, 27, true);
                return result != null && result.Trim().IsNumber() ? result.Trim().TrimStart(new[] { '0' }) : result;
            }
            set
            {
                SetField(11, 27, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        /// <summary>
        /// Normalised the same way. The K07 reader uses it as the voucher number.
        /// </summary>
        public string Innbetalingsnummer
        {
            get
            {
                var result = GetField(28, 34, true);
                return result != null && result.Trim().IsNumber() ? result.Trim().TrimStart(new[] { '0' }) : result;
            }
        }
    }
}
