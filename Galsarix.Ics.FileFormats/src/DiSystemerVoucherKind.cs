namespace Galsarix.Ics.FileFormats
{
    using Galsarix.Ics.Contracts;
    using Galsarix.Ics.Library;

    /// <summary>
    /// Voucher kind for database "DiSystemer"
    /// </summary>
    /// <remarks>
    /// This is the "DiSystemer" equivalent to Ics.Library.VoucherType.
    /// </remarks>
    public enum DiSystemerVoucherKind
    {
        /// <summary>
        /// Values are fixed numeric codes with gaps at 3 to 5. Never renumber, and note that
        /// casting an unlisted code does not yield Unknown.
        /// </summary>
        Unknown = 0,
        Invoice = 1,
        CreditNote = 2,
        Payment = 6,
        InterestNote = 7
    }
}
