/*
 * Marks a line as an ordinary line or as totals; None is zero.
 */
namespace Galsarix.Ics.FileFormats.SmartEdge
{
    public enum SmartEdgeInvoiceLineType
    {
        None = 0,

        Line = 1,

        Totals = 2
    }
}
