/*
 * Holds one CSV field's text, with an optional column index and a UseQualifier flag that starts
 * true; ToString returns the bare text.
 */
using System;

namespace Galsarix.Ics.FileFormats
{
    [Serializable()]
    public class CsvColumn
    {
        public CsvColumn(string content)
            : this(null, content)
        {
        }

        public CsvColumn(int? index, string content)
        {
            Index = index;
            Content = content;
            UseQualifier = true;
        }

        public int? Index { get; private set; }
        public string Content { get; set; }
        public bool UseQualifier { get; set; }

        public override string ToString()
        {
            return Content;
        }
    }
}
