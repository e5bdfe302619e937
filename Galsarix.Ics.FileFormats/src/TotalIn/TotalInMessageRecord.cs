/*
 * Wraps a message record whose two text lines sit in columns 3 to 37 and 38 to 72.
 */
namespace Galsarix.Ics.FileFormats.TotalIn
{
    /// <summary>
    /// Free-text message record, code "40", with two 35-character lines.
    /// </summary>
    public class TotalInMessageRecord : TotalInRecord
    {
        public TotalInMessageRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            // Parsing throws for any code other than "40", while the parameterless constructor
            // writes "40" so that new records need no code set by hand.
            if (TransactionCode != "40")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInMessageRecord()
        {
            TransactionCode = "40";
        }

        public string Message1 { get => GetField(3, 37); set => SetField(3, 37, value); }
        public string Message2 { get => GetField(38, 72); set => SetField(38, 72, value); }
    }
}
