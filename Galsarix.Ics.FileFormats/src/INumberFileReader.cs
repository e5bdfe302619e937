/*
 * Reads a sequence of INumberedFormatted items from one stream.
 */
using System.Collections.Generic;
using System.IO;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public interface INumberFileReader
    {
        IEnumerable<INumberedFormatted> ReadNumbers(Stream stream);
    }
}
