namespace Galsarix.Ics.FileFormats
{
    public enum FileFormatType
    {
        /// <summary>
        /// Unspecified is first, so it gets 0 and is the default value.
        /// </summary>
        Unspecified,
        FixedFieldLength,
        CommaSeparatedValues,
        Excel,
        Xml,
        Report,
        Test,
        Json,
        Edi,
        IcsInvoiceBatch_JSON,
        /// <summary>
        /// Other names for Unspecified, used by the reader factories.
        /// </summary>
        NotSpecified = Unspecified,
        Undefined = Unspecified
    }
}
