namespace Galsarix.Ics.FileFormats.Predator
{
    /// <summary>
    /// Single-character category codes for a debtor.
    /// </summary>
    public class PredatorDebtorCategory
    {
        public const char Consumer = 'C';
        public const char Business = 'B';

        // Not clearly specified in Predator specification.
        public const char Unspecified = ' ';
    }
}
