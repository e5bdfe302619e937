namespace Galsarix.Ics.Library
{
    // Because a Range can be fully or partially unbounded ("00501-?") we need something to fill in for when the last
    // number is not specified.
    public enum RangeLastNumberMode
    {
        /// <summary>
        /// An open-ended range then covers only its first number.
        /// </summary>
        FallbackToFirstNumber,
        /// <summary>
        /// An open-ended range then runs up to the largest possible number.
        /// </summary>
        FallbackToMaxValue
    }
}
