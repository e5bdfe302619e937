/*
 * Wraps a name record with code "50" and two 35-column name lines. In TotalInFile output, its
 * presence decides whether the payment's address and zip-city-country records are written at all.
 */
namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInNameRecord : TotalInRecord
    {
        public TotalInNameRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "50")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInNameRecord()
        {
            TransactionCode = "50";
        }

        public string Name1 { get => GetField(3, 37); set => SetField(3, 37, value); }
        public string Name2 { get => GetField(38, 72); set => SetField(38, 72, value); }
    }
}
