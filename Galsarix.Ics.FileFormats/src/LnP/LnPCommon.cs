namespace Galsarix.Ics.FileFormats.LnP
{
    /// <summary>
    /// Common for LnP readers (Inkasso i Norge).
    /// </summary>
    public static class LnPCommon
    {
        /// <summary>
        /// Prefix used for invoice line description.
        /// </summary>
        public const string LnPInvoiceLineDescriptionPrefix = "[L&P]";
    }
}
