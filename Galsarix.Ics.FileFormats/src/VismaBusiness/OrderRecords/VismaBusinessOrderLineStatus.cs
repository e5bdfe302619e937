/*
 * Line states; NewOrderNew is -1, Unknown is zero, and Unchanged jumps to 11.
 */
namespace Galsarix.Ics.FileFormats.VismaBusiness.OrderRecords
{
    public enum VismaBusinessOrderLineStatus
    {
        NewOrderNew = -1,
        Unknown = 0,
        New = 1,
        Cancelled = 2,
        Updated = 3,
        Unchanged = 11
    }
}
