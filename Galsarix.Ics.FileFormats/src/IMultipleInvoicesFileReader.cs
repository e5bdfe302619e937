/*
 * Adds a Read overload over several streams to the single-stream reader.
 */
using System.Collections.Generic;
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    public interface IMultipleInvoicesFileReader : IInvoiceFileReader
    {
        IEnumerable<IVoucher> Read(IEnumerable<Stream> streams);
    }
}
