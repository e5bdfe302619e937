/*
 * Lists invoice delivery channels; zero means no channel was specified.
 */
namespace Galsarix.Ics.FileFormats.PowerOffice
{
    public enum PowerOfficeInvoiceDelivery
    {
        Unspecified = 0,
        Email = 1,
        Print = 2,
        Ehf = 3,
    }
}
