namespace Galsarix.Ics.FileFormats.PowerOffice
{
    /// <summary>
    /// Zero excludes VAT handling; other values are explicit codes with gaps.
    /// </summary>
    public enum PowerOfficeVatCode
    {
        // This value causes VAT to be excluded in PowerOffice.
        NoVatHandling = 0,

        // All aggregated values.
        OutboundTaxHigh = 3,
        OutboundTaxMid = 31,
        OutboundTaxLow = 32,
        NoVatSales = 5,
        Exempt = 6,
    }
}
