/*
 * Models the closing line of a collection case-transfer file, holding a line count and the batch's
 * total amount. It is either built empty for writing or parsed back from a line of text.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    public class RenlabexCollectionBatchEndRecord : RenlabexCollectionRecord
    {
        public RenlabexCollectionBatchEndRecord()
            : base(130) => RecordType = RenlabexCollectionRecordType.BatchEndRecord;



        /// <summary>
        /// If the base parse leaves the type NotSet, the line is taken as a batch end; any other
        /// parsed type throws NotSupportedException.
        /// </summary>
        public RenlabexCollectionBatchEndRecord(string record, int lineNumber)
            : base(record, lineNumber)
        {
            if (RecordType == RenlabexCollectionRecordType.NotSet)
                RecordType = RenlabexCollectionRecordType.BatchEndRecord;
            if (RecordType != RenlabexCollectionRecordType.BatchEndRecord)
                throw new NotSupportedException("RenlabexCollectionBatchEndRecord requires RecordType == " + RenlabexCollectionRecordType.BatchEndRecord);
        }

        public int NumberOfLines
        {
            get => GetInt32(3, 8);
            set => SetInt32(3, 8, value);
        }

        public decimal SumAmountsInBatch
        {
            // The amount is stored as whole hundredths: setting 1234.567 rounds to 1234.57, writes
            // 123457, and reads back as 1234.57.
            get => GetInt32(9, 18) / 100m;
            set => SetInt32(9, 18, (value.RoundAmount(2) * 100).ToInt32());
        }

        public override IVoucher AsVoucher() => null;
    }
}
