namespace Galsarix.Ics.FileFormats.Duett
{
    /// <summary>
    /// Values are explicit codes; zero falls back to the job setting rather than a customer kind.
    /// </summary>
    public enum DuettInterestCode
    {
        /// <summary>
        /// Value should not be used - use setting in the SynchronisationJob instead.
        /// </summary>
        UseDefault = 0,

        CorporateCustomer = 1,
        PrivateCustomer = 2
    }
}
