/*
 * Members start at 1, so a default 0 matches none of them.
 */
namespace Galsarix.Ics.FileFormats
{
    public enum FileRecognitionResult
    {
        Failed = 1,
        Probably = 2,
        ProbablyNot = 3
    }
}
