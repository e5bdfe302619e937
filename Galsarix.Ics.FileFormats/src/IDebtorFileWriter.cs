/*
 * Writes a sequence of debtors to a stream the caller supplies.
 */
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public interface IDebtorFileWriter
    {
        void WriteDebtors(Stream stream, IEnumerable<IDebtor> debtors);
    }
}
