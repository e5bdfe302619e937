/*
 * Names the collection product: zero is the unset default, and 1 to 3 are the actual products.
 */
namespace Galsarix.Ics.FileFormats.Predator
{
    public enum PredatorCollectionProduct
    {
        Unspecified = 0,

        // Inkasso
        Collection = 1,

        // Forinkasso
        Precollection = 2,

        // Oppsamlingstjeneste
        Monitoring = 3
    }
}
