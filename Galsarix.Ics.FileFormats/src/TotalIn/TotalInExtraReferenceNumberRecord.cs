/*
 * Wraps a record with code "30" that holds two extra reference numbers, each in a 35-column span.
 * TotalInFile emits these records directly after their payment record and before any message
 * records.
 */
namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInExtraReferenceNumberRecord : TotalInRecord
    {
        public TotalInExtraReferenceNumberRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            // A parsed line with any other code throws here instead of being read with this
            // layout.
            if (TransactionCode != "30")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        /// <summary>
        /// This constructor sets TransactionCode to "30", like most other record types.
        /// </summary>
        public TotalInExtraReferenceNumberRecord()
        {
            TransactionCode = "30";
        }

        public string ReferenceNumber1 { get => GetField(3, 37); set => SetField(3, 37, value); }
        public string ReferenceNumber2 { get => GetField(38, 72); set => SetField(38, 72, value); }
    }
}
