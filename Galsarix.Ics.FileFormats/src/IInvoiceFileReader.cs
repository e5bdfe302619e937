/*
 * Reads vouchers from a stream; NotNull declares to nullable analysis that the returned sequence
 * is not null.
 */
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace Galsarix.Ics.FileFormats
{
    public interface IInvoiceFileReader
    {
        [return: NotNull]
        IEnumerable<IVoucher> Read(Stream stream);
    }
}
