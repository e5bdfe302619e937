/*
 * Gives each kind of DATEV data its own fixed numeric code, and keeps zero for an unknown
 * category.
 */
namespace Galsarix.Ics.FileFormats.Datev
{
    internal enum DatevDataCategory
    {
        /// <summary>
        /// Default value indicating that the category is unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Each member has an explicit number and the list is not in numeric order, so only the
        /// numbers matter.
        /// </summary>
        EntryBatch = 21,
        RecurringEntries = 65,
        EntryTextConstants = 67,
        LedgerAccountLabels = 20,
        AccountNotes = 47,
        CustomersAndVendors = 16,
        TextCodes = 44,
        PaymentConditions = 46,
        MiscellaneousAddresses = 48,
        AssetAccountingEntryRecords = 63,
        AssetAccountingBranches = 62
    }
}
