namespace Galsarix.Ics.FileFormats.TotalIn
{
    public class TotalInExtraReferenceNumberRecord : TotalInRecord
    {
        public TotalInExtraReferenceNumberRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            if (TransactionCode != "30")
                throw new System.Exception("Invalid transaction code" + TransactionCode);
        }

        /// <summary>
        /// This constructor leaves TransactionCode unset, unlike most other record types, so a
        /// record built this way lacks code "30".
        /// </summary>
        public TotalInExtraReferenceNumberRecord()
        {
        }

        public string ReferenceNumber1 { get => GetField(3, 37); set => SetField(3, 37, value); }
        public string ReferenceNumber2 { get => GetField(38, 72); set => SetField(38, 72, value); }
    }
}
