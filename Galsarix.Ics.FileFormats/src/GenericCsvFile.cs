using System.Collections.Generic;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// CSV file whose lines are built up in memory, in insertion order.
    /// </summary>
    public class GenericCsvFile : CsvFile
    {
        private readonly List<CsvLine> _lines = new List<CsvLine>();

        /// <summary>
        /// A collection of lines in the file. Can only be modified by calling <see cref="Add" />
        /// </summary>
        public override IEnumerable<CsvLine> Lines => _lines;

        /// <summary>
        /// The only way to add lines; duplicates are kept.
        /// </summary>
        public void Add(CsvLine line)
        {
            _lines.Add(line);
        }
    }
}
