/*
 * Writes vouchers to several outputs, obtaining each stream by calling getFileStream with a
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    public interface IMultipleInvoiceFilesWriter
    {
        void WriteInvoices(IEnumerable<IVoucher> vouchers, Func<string, Stream> getFileStream);
    }
}
