/*
 * Keys are built from the "Uniconta." prefix and member names through nameof, so renaming a member
 * changes its key. For example, DebtorDefaults.Currency is "Uniconta.DebtorDefaults.Currency".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties
{
    public static class UnicontaCustomProperty
    {
        private const string Prefix = "Uniconta.";
        public static string PostType = Prefix + nameof(PostType);

        public static class DebtorDefaults
        {
            private const string DebtorDefaultsPrefix = Prefix + nameof(DebtorDefaults) + ".";
            public static string Currency = DebtorDefaultsPrefix + nameof(Currency);
            public static string IsGrossPrice = DebtorDefaultsPrefix + nameof(IsGrossPrice);
        }
    }
}
