/*
 * Holds the UniMicro records of one file in a list and exposes that same list as the base CSV
 * file's lines.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    public class UniMicroFile : CsvFile
    {
        public UniMicroFile()
        {
            Records = new List<UniMicroFileRecord>();
        }

        public List<UniMicroFileRecord> Records { get; set; }

        public override IEnumerable<CsvLine> Lines { get => Records; }
    }
}
