/*
 * Base for CSV output. Subclasses supply Lines, and WriteTo writes each line's text separated by
 * Newline in Encoding, which defaults to Windows-1252. It adds a trailing Newline when
 * EndWithBlankLine is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.FileFormats
{
    public abstract class CsvFile
    {
        public abstract IEnumerable<CsvLine> Lines { get; }

        public void WriteTo(Stream stream)
        {
            var lines = Lines.ToList();
            // Disposing the StreamWriter also closes the caller's stream.
            using (var sw = new StreamWriter(stream, Encoding))
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    if (i != 0)
                        sw.Write(Newline);
                    sw.Write(lines[i].GetText());
                }
                if (EndWithBlankLine)
                    sw.Write(Newline);
            }
        }

        public virtual string Newline { get; set; } = Environment.NewLine;
        public virtual Encoding Encoding { get; set; } = Encoding.GetEncoding(1252);
        public virtual bool EndWithBlankLine { get; set; } = true;
    }
}
