/*
 * Holds the three parts of a ZiZl movement-information group, and any of them may be null.
 */
namespace Galsarix.Ics.FileFormats.Cbi
{
    public class MovementInformationZiZlGroup
    {
        public MovementInformationZiZlPt1 Part1 { get; set; }

        public MovementInformationZiZlPt2 Part2 { get; set; }

        public MovementInformationZiZlPt3 Part3 { get; set; }
    }
}
