/*
 * Unspecified is 0, the default; other members carry fixed non-sequential codes.
 */
namespace Galsarix.Ics.FileFormats
{
    public enum NordeaFinansFciCode
    {
        Unspecified = 0,
        Domestic = 530,
        Foreign = 527
    }
}
