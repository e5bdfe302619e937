/*
 * None is -1 and Unknown 0, so an unset value reads as Unknown.
 */
namespace Galsarix.Ics.FileFormats
{
    public enum ShipmentStatus
    {
        None = -1,
        Unknown = 0,
        New = 1,
        PickedUp = 10,
        Packed = 30,
        Shipped = 50,
        Cancelled = 90
    }
}
