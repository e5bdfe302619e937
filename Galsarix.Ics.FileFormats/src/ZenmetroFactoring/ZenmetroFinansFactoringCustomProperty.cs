namespace Galsarix.Ics.FileFormats.ZenmetroFactoring
{
    /// <summary>
    /// Keys are built as namespace name, a dot, then member name, for example
    /// "ZenmetroFactoring.DeliveryType".
    /// </summary>
    public static class ZenmetroFinansFactoringCustomProperty
    {
        /// <summary>
        /// Renaming this constant changes the stored key text, so existing stored properties would
        /// no longer match.
        /// </summary>
        public const string DebtorProcessCode = nameof (ZenmetroFactoring) + "." +  nameof(DebtorProcessCode);

        public const string DeliveryType = nameof (ZenmetroFactoring) + "." + nameof(DeliveryType);

        public const string DeliveryReference = nameof(ZenmetroFactoring) + "." + nameof(DeliveryReference);
    }
}
