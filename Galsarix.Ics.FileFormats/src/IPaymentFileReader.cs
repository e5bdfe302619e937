namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// A reader whose vouchers are payments.
    /// </summary>
    public interface IPaymentFileReader : IInvoiceFileReader
    {
    }
}
