/*
 * Six ordered levels, from Zero as 0 through Always as 5.
 */
namespace Galsarix.Ics.FileFormats
{
    public enum TestDataGeneratorProbability
    {
        Zero = 0,
        VeryLow = 1,
        Low = 2,
        Some = 3,
        High = 4,
        Always = 5
    }
}
