/*
 * Unknown is 0, the default; Free, Low, Mid and High run from 1 to 4.
 */
namespace Galsarix.Ics.FileFormats
{
    public enum VatRate
    {
        Unknown = 0,
        Free = 1,
        Low = 2,
        Mid = 3,
        High = 4
    }
}
