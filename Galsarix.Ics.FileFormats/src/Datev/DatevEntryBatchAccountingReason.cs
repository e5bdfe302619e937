namespace Galsarix.Ics.FileFormats.Datev
{
    /// <summary>
    /// Numbers are explicit codes, not ordinals; reordering members is harmless but changing a
    /// value changes what is written.
    /// </summary>
    internal enum DatevEntryBatchAccountingReason
    {
        /// <summary>
        /// Unknown or unspecified reason.
        /// </summary>
        NoSpecificReason = 0,

        /// <summary>
        /// Accounting reason _based on_ business law.
        /// </summary>
        BusinessLaw = 50,

        /// <summary>
        /// Accounting reason _based on_ tax law.
        /// </summary>
        TaxLaw = 30,

        /// <summary>
        /// Accounting reason _based on_ IFRS.
        /// </summary>
        IFRS = 64,

        /// <summary>
        /// Accounting reason _for_ "calculation".
        /// </summary>
        ForCalculation = 40
    }
}
