/*
 * Maps each collection-file record type code to a name. The codes skip 6 and then jump to 99, 100,
 * 200 and 300.
 */
namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    public enum RenlabexCollectionRecordType
    {
        /// <summary>
        /// NotSet, below, has this same value 0, so a blank type field and an empty record compare
        /// equal.
        /// </summary>
        EmptyRecord = 0,
        StartRecord_CustomerInformation = 1,
        DebtorInformation = 2,
        DebtorNameInformation = 3,
        DebtorAddressInformation1 = 4,
        DebtorEmailAddress = 5,
        DebtorAddressInformation2 = 7,
        Invoice = 8,
        Comment = 9,
        EndRecord_SumRecord = 99,
        BatchEndRecord = 100,
        DirectPayment = 200,
        PrincipalAmountCorrection = 300,
        /// <summary>
        /// A record whose type field is blank.
        /// </summary>
        NotSet = EmptyRecord
    }
}
