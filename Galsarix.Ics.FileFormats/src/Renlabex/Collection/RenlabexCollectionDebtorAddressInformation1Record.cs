/*
 * Models the first debtor address record, with three address lines at positions 3–32, 33–62 and
 * 63–92. The case-transfer writer puts the debtor's two address lines in the first two fields. For
 * addresses outside Scandinavia it uses the third for the zip code and city.
 */
using System;

namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    /// <summary>
    ///     Record type 40
    /// </summary>
    public class RenlabexCollectionDebtorAddressInformation1Record : RenlabexCollectionRecord
    {
        public RenlabexCollectionDebtorAddressInformation1Record()
            : base(130) => RecordType = RenlabexCollectionRecordType.DebtorAddressInformation1;

        /// <summary>
        /// If the base parse leaves the type NotSet, the line is taken as address record 1; any
        /// other parsed type throws NotSupportedException.
        /// </summary>
        public RenlabexCollectionDebtorAddressInformation1Record(string record, int lineNumber)
            : base(record, lineNumber)
        {
            if (RecordType == RenlabexCollectionRecordType.NotSet)
                RecordType = RenlabexCollectionRecordType.DebtorAddressInformation1;
            if (RecordType != RenlabexCollectionRecordType.DebtorAddressInformation1)
                throw new NotSupportedException("RenlabexCollectionDebtorAddressInformation1Record requires RecordType == " + RenlabexCollectionRecordType.DebtorAddressInformation1);
        }

        /// <summary>
        /// Trimmed when longer than the field.
        /// </summary>
        public string Address1
        {
            get => GetField(3, 32);
            set => SetField(3, 32, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Trimmed when longer than the field.
        /// </summary>
        public string Address2
        {
            get => GetField(33, 62);
            set => SetField(33, 62, value, FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Trimmed when longer than the field.
        /// </summary>
        public string Address3
        {
            // For addresses outside Scandinavia this holds the zip code and city joined by a
            // space, so a long city name is cut at the field end.
            get => GetField(63, 92);
            set => SetField(63, 92, value, FieldSizeExceededBehavior.Trim);
        }
    }
}
