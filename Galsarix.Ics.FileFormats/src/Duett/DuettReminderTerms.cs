namespace Galsarix.Ics.FileFormats.Duett
{
    /// <summary>
    /// Values are explicit codes; zero defers to the job setting instead of a term count.
    /// </summary>
    public enum DuettReminderTerms
    {
        /// <summary>
        /// Value should not be used - use setting in the SynchronisationJob instead.
        /// </summary>
        UseDefault = 0,
        DebtCollectionOnFirstReminder = 1,
        OneReminder = 2,
        TwoReminders = 3
    }
}
