namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    /// <summary>
    /// Base of the collection records. The record type code stands in positions 1-2, zero padded;
    /// a code of 100 or more does not fit there, so its positions stay blank and the record's own
    /// class gives its type.
    /// </summary>
    public abstract class RenlabexCollectionRecord : RecordBase
    {
        private RenlabexCollectionRecordType _recordType;

        protected RenlabexCollectionRecord(int length) : base(length)
        {
        }

        protected RenlabexCollectionRecord(string record, int lineNumber) : base(record, lineNumber)
        {
            // A blank or non-numeric type field reads as NotSet.
            _recordType = int.TryParse(GetField(1, 2), out var code) ? (RenlabexCollectionRecordType)code : RenlabexCollectionRecordType.NotSet;
        }

        public RenlabexCollectionRecordType RecordType
        {
            get => _recordType;
            set
            {
                _recordType = value;
                if ((int)value < 100 && Record.Length >= 2)
                    SetInt32(1, 2, (int)value, padWithZeros: true);
            }
        }

        /// <summary>
        /// The voucher that a read record stands for; a record that holds none gives null.
        /// </summary>
        public virtual IVoucher AsVoucher() => null;
    }
}
