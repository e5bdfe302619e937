/*
 * Order head states; New is -1, so zero means Unknown and not New.
 */
namespace Galsarix.Ics.FileFormats.VismaBusiness.OrderRecords
{
    public enum VismaBusinessOrderHeadStatus
    {
        New = -1,
        Unknown = 0,
        Cancelled = 1,
        Update = 4
    }
}
