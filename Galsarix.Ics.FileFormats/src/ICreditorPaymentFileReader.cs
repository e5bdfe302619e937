/*
 * Reads creditor payments from a stream; results may be produced lazily during enumeration.
 */
using System.Collections.Generic;
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    public interface ICreditorPaymentFileReader
    {
        IEnumerable<ICreditorPayment> Read(Stream stream);
    }
}
