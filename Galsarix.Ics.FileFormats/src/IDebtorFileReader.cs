/*
 * Reads debtors from a stream; an implementation may yield them lazily.
 */
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public interface IDebtorFileReader
    {
        IEnumerable<IDebtor> Read(Stream stream);
    }
}
