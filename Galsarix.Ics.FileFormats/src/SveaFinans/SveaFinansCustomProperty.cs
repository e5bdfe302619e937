/*
 * Custom property key for the distribution code, prefixed "SveaFinans.".
 */
namespace Galsarix.Ics.FileFormats.SveaFinans
{
    public static class SveaFinansCustomProperty
    {
        public const string DistributionCode = "SveaFinans.DistributionCode";
    }
}
