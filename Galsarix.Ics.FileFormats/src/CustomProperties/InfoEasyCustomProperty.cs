/*
 * Defines four dimension keys, A through D, each a literal under "InfoEasy.".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class InfoEasyCustomProperty
{
    public const string DimensionA = "InfoEasy.DimensionA";
    public const string DimensionB = "InfoEasy.DimensionB";
    public const string DimensionC = "InfoEasy.DimensionC";
    public const string DimensionD = "InfoEasy.DimensionD";
}
