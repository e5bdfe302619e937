namespace Galsarix.Ics.FileFormats.VoucherValidation
{
    public enum ValidationMessageType
    {
        /// <summary>
        /// Informational message.
        /// </summary>
        Info,

        /// <summary>
        /// Warning message.
        /// </summary>
        Warning,

        /// <summary>
        /// Error message.
        /// </summary>
        Error,

        /// <summary>
        /// Fatal error that should terminate processing.
        /// </summary>
        Fatal
    }
}
