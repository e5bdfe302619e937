namespace Galsarix.Ics.FileFormats.Duett
{
    /// <summary>
    /// Values are explicit numeric codes with gaps; zero marks an unknown category.
    /// </summary>
    public enum DuettVatCode
    {
        /// <summary>
        /// Default value indicating that the category is unknown.
        /// </summary>
        Unknown = 0,

        None = 1,
        NoVat = 4,
        Exempt = 10,
        OutgoingHigh = 23,
        OutgoingMid = 26,
        OutgoingLow = 28
    }
}
