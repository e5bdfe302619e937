/*
 * Holds the key/value fields parsed from one line, with keys compared case-insensitively in
 * invariant culture, together with the line number and a file identification that ToString
 * returns.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats
{
    public class LineDictionary
        : Dictionary<string, string>
    {
        public LineDictionary(string fileIdentification, int lineNumber, IEnumerable<KeyValuePair<string, string>> keyValuePairs)
            : base(StringComparer.InvariantCultureIgnoreCase)
        {
            _fileIdentification = fileIdentification;
            LineNumber = lineNumber;
            foreach (var item in keyValuePairs)
            {
                // Keys that differ only in case count as duplicates, so Name followed by NAME
                // throws instead of overwriting.
                if (ContainsKey(item.Key))
                    throw new Exception("Key " + item.Key + " was already added");

                this[item.Key] = item.Value;
            }
        }

        public int LineNumber { get; set; }
        private readonly string _fileIdentification;

        public override string ToString()
        {
            // Without a file identification, ToString falls back to the type name.
            var file = _fileIdentification;
            return file ?? base.ToString();
        }
    }
}
