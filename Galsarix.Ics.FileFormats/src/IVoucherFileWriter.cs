/*
 * Writes a sequence of vouchers to one stream.
 */
using System.Collections.Generic;
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    public interface IVoucherFileWriter
    {
        void Write(Stream stream, IEnumerable<IVoucher> vouchers);
    }
}
