namespace Galsarix.Ics.FileFormats.DanskBetalingsservice
{
    /// <summary>
    /// Value - Field limitations - Notes
    /// 0 - No amount - Specifies that no amount must be zero.
    /// 1 - Payment to creditor- Specifies that the debt has to be paid.
    /// </summary>
    public enum PaymentSlipSignCode
    {
        /// <summary>
        /// Specifies that no amount must be zero.
        /// </summary>
        NoAmount = 0,

        /// <summary>
        /// Specifies that the debt has to be paid.
        /// </summary>
        PaymentToCreditor = 1,
    }
}
