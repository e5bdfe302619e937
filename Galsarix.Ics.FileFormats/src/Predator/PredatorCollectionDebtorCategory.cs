/*
 * Single-character debtor category codes: consumer, business, or blank when unspecified.
 */
namespace Galsarix.Ics.FileFormats.Predator
{
    public class PredatorCollectionDebtorCategory
    {
        public const char Consumer = 'P';
        public const char Business = 'N';
        /// <summary>
        /// Category getter falls back to this when no character is read.
        /// </summary>
        public const char Unspecified = ' ';
    }
}
