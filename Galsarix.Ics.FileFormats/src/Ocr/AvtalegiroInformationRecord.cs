/*
 * Reads the fields of an Avtalegiro information record from fixed columns of the wrapped line. It
 * also wraps such a record as a zero-amount transaction so that it can sit in a job's transaction
 * list.
 */
using Galsarix.Ics.FileFormats.Ocr.Internals;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroInformationRecord : OcrRecordWrapperBase, IAvtalegiroInformationRecord
    {
        public AvtalegiroInformationRecord(OcrRecord record) : base(record)
        {
        }

        public int Number => Record.GetInt32(9, 15);

        public AvtalegiroRegistrationType RegistrationType
        {
            // The single character at column 16 is cast straight to the enum, so a digit with no
            // matching member still yields that numeric value.
            get => (AvtalegiroRegistrationType)Record.GetInt32(16);
            set => Record.SetValue(16, 16, (int)value);
        }

        /// <summary>
        /// Leading spaces in columns 17–41 are trimmed, so '   12345' reads as '12345'.
        /// </summary>
        public string Kid => Record.GetValue(17, 41).TrimStart(' ');

        public bool WrittenNotice
        {
            get
            {
                // Column 42 must be 'J' or 'N'; any other character, a blank included, throws.
                switch (Record.GetValue(42))
                {
                    case "J":
                        return true;
                    case "N":
                        return false;
                    default:
                        throw new System.Exception("Invalid value: '" + Record.GetValue(42) + "'");
                }
            }
        }
    }

    public class AvtalegiroInformationTransaction : IOcrTransaction
    {
        public IAvtalegiroInformationRecord Record { get; }

        public AvtalegiroInformationTransaction(IAvtalegiroInformationRecord record)
        {
            if (record == null)
            {
                throw new System.ArgumentNullException(nameof(record));
            }

            Record = record;
        }

        /// <summary>
        /// Information transactions always report 0.
        /// </summary>
        public decimal Amount => 0;
    }
}
