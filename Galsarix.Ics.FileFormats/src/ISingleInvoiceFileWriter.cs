/*
 * Writes a single voucher, passed as vouchers, to the given stream.
 */
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    public interface ISingleInvoiceFileWriter
    {
        void WriteInvoice(Stream stream, IVoucher vouchers);
    }
}
