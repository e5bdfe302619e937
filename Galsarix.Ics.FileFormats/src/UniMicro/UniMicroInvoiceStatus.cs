/*
 * Invoice states numbered 0 to 4, with Registered as the zero default.
 */
namespace Galsarix.Ics.FileFormats.UniMicro
{
    public enum UniMicroInvoiceStatus
    {
        Registered = 0,
        Printed = 1,
        PartiallyPaid = 2,
        Paid = 3,
        InterestCalculated = 4
    }
}
