namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// A reader whose vouchers are orders.
    /// </summary>
    public interface IOrderFileReader : IInvoiceFileReader
    {
    }
}
