/*
 * Holds string constants; being const, their values are copied into each calling assembly at
 * compile time, so changing one needs those callers rebuilt.
 */
namespace Galsarix.Ics.FileFormats
{
    public static class AgressoCustomProperty
    {
        /// <summary>
        /// Fax alone carries a Debtor. prefix; Dimension1 to Dimension7 share the Agresso. prefix.
        /// </summary>
        public const string Fax          = "Debtor.Agresso.Fax";
        public const string Dimension1   = "Agresso.Dimension1";
        public const string Dimension2   = "Agresso.Dimension2";
        public const string Dimension3   = "Agresso.Dimension3";
        public const string Dimension4   = "Agresso.Dimension4";
        public const string Dimension5   = "Agresso.Dimension5";
        public const string Dimension6   = "Agresso.Dimension6";
        public const string Dimension7   = "Agresso.Dimension7";
    }
}
