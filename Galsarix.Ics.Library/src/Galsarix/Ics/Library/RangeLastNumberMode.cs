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
        FallbackToMaxValue,
        /// <summary>
        /// A range made from one number gets that number as its last number too.
        /// </summary>
        LastForSingle,
        /// <summary>
        /// The last number is set only when it differs from the first.
        /// </summary>
        IfDifferent,
        /// <summary>
        /// The last number is always set.
        /// </summary>
        Always,
        /// <summary>
        /// The last number is left as it was given.
        /// </summary>
        NotDefined,
        /// <summary>
        /// A range with no last number covers every number from its first.
        /// </summary>
        FullRange,
        /// <summary>
        /// The last number belongs to the range.
        /// </summary>
        Inclusive
    }
}
