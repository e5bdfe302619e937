/*
 * Holds single-letter record type codes and custom property keys; each key is prefixed "Predator."
 * so it stays distinct from other formats' keys.
 */
namespace Galsarix.Ics.FileFormats.Predator
{
    public static class PredatorRecordType
    {
        public const char Debtor = 'A';
        public const char Invoice = 'F';
        public const char CollectionInvoice = 'S';
    }

    public static class PredatorCustomProperty
    {
        public const string Profile = "Predator.Profile";

        public const string Reference2 = "Predator.Reference2";
    }
}
