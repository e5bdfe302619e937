/*
 * Tests whether a number, given as text or as a long, lies in a range.
 */
namespace Galsarix.Ics.Library
{
    public interface IRange
    {
        bool InRange(string number);
        bool InRange(long number);
    }
}
