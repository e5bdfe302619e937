/*
 * Makes the Xledger semicolon the default delimiter for the three CsvLine constructors that the
 * record types build on.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Xledger
{
    public abstract class XledgerCsvLine : CsvLine
    {
        /// <summary>
        /// Parses a raw line with a double-quote qualifier; the other two constructors default to
        /// no qualifier.
        /// </summary>
        protected XledgerCsvLine(int number, string line, string regexColumnDelimiter = @";", char columnDelimiter = ';', string qualifier = "\"")
            : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        protected XledgerCsvLine(int number, int capacity, char columnDelimiter = ';', string qualifier = null)
            : base(number, capacity, columnDelimiter, qualifier)
        {
        }

        protected XledgerCsvLine(int number, IEnumerable<string> csv, char columnDelimiter = ';', string qualifier = null)
            : base(number, csv, columnDelimiter, qualifier)
        {
        }
    }
}
