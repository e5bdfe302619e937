/*
 * Models the debtor e-mail record, which holds one e-mail address at positions 3–62.
 */
using System;

namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    /// <summary>
    /// Record type 42
    /// </summary>
    public class RenlabexCollectionDebtorEmailAddressInformationRecord : RenlabexCollectionRecord
    {
        public RenlabexCollectionDebtorEmailAddressInformationRecord()
            : base(130) => RecordType = RenlabexCollectionRecordType.DebtorEmailAddress;

        /// <summary>
        /// If the base parse leaves the type NotSet, the line is accepted as an e-mail record; any
        /// other parsed type throws NotSupportedException.
        /// </summary>
        public RenlabexCollectionDebtorEmailAddressInformationRecord(string record, int lineNumber)
            : base(record, lineNumber)
        {
            if (RecordType == RenlabexCollectionRecordType.NotSet)
                RecordType = RenlabexCollectionRecordType.DebtorEmailAddress;
            if (RecordType != RenlabexCollectionRecordType.DebtorEmailAddress)
                throw new NotSupportedException("RenlabexCollectionDebtorEmailAddressInformationRecord requires RecordType == " + RenlabexCollectionRecordType.DebtorEmailAddress);
        }

        public string EmailAddress
        {
            get => GetField(3, 62);
            // No overflow behavior is passed here, unlike the trimmed address fields, so an
            // overlong address gets SetField's default handling.
            set => SetField(3, 62, value);
        }
    }
}
