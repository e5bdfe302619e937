/*
 * Wraps an address record with code "51", holding two 35-column address lines in columns 3 to 37
 * and 38 to 72.
 */
namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInAddressRecord : TotalInRecord
    {
        public TotalInAddressRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            // Parsing a line that carries any other code throws, so this layout is never applied
            // to other record types.
            if (TransactionCode != "51")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        public TotalInAddressRecord()
        {
            TransactionCode = "51";
        }

        public string Address1 { get => GetField(3, 37); set => SetField(3, 37, value); }
        public string Address2 { get => GetField(38, 72); set => SetField(38, 72, value); }
    }
}
