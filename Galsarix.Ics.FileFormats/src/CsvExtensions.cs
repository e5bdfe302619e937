/*
 * Turns CSV text into rows and fields. SplitToCsvLines splits a document on newlines and rejoins
 * physical lines whose qualifiers leave a quoted field open, then drops blank rows and skips
 * leading rows. SplitCsv breaks one such row into fields with a regex that keeps qualified fields
 * whole. GetValue reads a CsvLine column by an optional index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    #region CSV

    public static class CsvExtensions
    {
        /// <summary>
        /// If qualifier is null, every physical line is a row. startRowIndex defaults to 1, so the
        /// first non-blank row is dropped; pass 0 to keep it. Splitting on '\n' leaves any '\r' at
        /// line ends, which trim removes.
        /// </summary>
        public static IReadOnlyList<string> SplitToCsvLines(this string document, char? qualifier = '"', bool trim = true, int? startRowIndex = null)
        {
            if(document.IsNullOrEmpty())
                return new string[0];
            var result = new List<string>();
            string thisLine = "";
            foreach (string currentLine in document.Split('\n'))
            {
                if (qualifier.HasValue == false)
                    result.Add(trim ? currentLine.Trim() : currentLine);
                else
                {
                    int qualifierCount = currentLine.Count(c => c == qualifier);
                    // A line with an even number of qualifiers stands alone, but one without any
                    // joins a quoted field left open in thisLine. An odd count is buffered.
                    if (qualifierCount % 2 == 0 && (qualifierCount > 0 || thisLine.Count(c => c == qualifier) % 2 == 0))
                    {
                        if (thisLine.IsNotNullOrEmpty())
                        {
                            // Buffered text begins with the '\n' added when it was buffered, and
                            // Trim('\n') removes it. For example, a;"x and y";b each have one
                            // qualifier, so both are buffered, and the next line with an even
                            // count flushes "a;\"x\ny\";b" as one row.
                            result.Add(thisLine.Trim('\n'));
                            thisLine = "";
                        }

                        result.Add(trim ? currentLine.Trim() : currentLine);
                    }
                    else
                    {
                        thisLine = thisLine + '\n' + currentLine;
                    }
                }
            }
            if(thisLine.IsNotNullOrEmpty())
                result.Add(thisLine);
            return result.WhereNotNullOrWhiteSpace().Skip(startRowIndex ?? 1).ToReadOnlyList();
        }

        /// <summary>
        /// Splits a csv line.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="regexColumnDelimiter">The column delimiter.</param>
        /// <param name="columnDelimiter">The column delimiter.</param>
        /// <param name="trim">if set to <c>true</c> [trim].</param>
        /// <param name="qualifier">The qualifier.</param>
        /// <returns></returns>
        public static string[] SplitCsv(
            this string line, string regexColumnDelimiter = ";", char columnDelimiter = ';',
            bool trim = true, char? qualifier = '"', bool multiLine = false)
        {
            if (line == null)
                return new string[0];
            // An odd qualifier count throws, so multi-line fields must already be joined, as
            // SplitToCsvLines does.
            if ( qualifier.HasValue && line.Count(c => c == qualifier.Value)%2 == 1 )
                throw new ArgumentException(string.Format("The line has odd number of {0}qualifiers{1} on line: {2}", qualifier, qualifier, line));

			string qualifierPart = null;

            if ( qualifier != null )
            {
                string escapedQualifier = Regex.Escape ( qualifier.ToString() );
                // Matches a qualifier, then runs of other characters or doubled qualifiers, then a
                // closing qualifier. Because this alternative comes before [^delimiter]*,
                // a;"b;c";d yields a, "b;c" and d rather than splitting inside the quotes.
                qualifierPart = escapedQualifier + "(?:[^" + escapedQualifier + "]+|" + escapedQualifier + escapedQualifier + ")*" + escapedQualifier + "|";
            }

            Regex regex = new Regex("(?:^|" + regexColumnDelimiter + ")(" + qualifierPart + "[^" + regexColumnDelimiter + 
                "]*)", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.Multiline);

            var matchCollection = regex.Matches(line);
            
            var result = new string[matchCollection.Count];
            
            int arrayIndex = 0;
            foreach (Match match in matchCollection)
            {
                // Group 1 is the field without its leading delimiter.
                string content = match.Groups[1].Value;
                if (trim)
                {
                    // Strips spaces and the delimiter, then the qualifiers; with trim false,
                    // qualified fields keep their surrounding qualifiers.
                    content = content.Trim(' ', columnDelimiter);
                    if ( qualifier.HasValue )
                        content = content.Trim ( qualifier.Value );
                 }

                // Doubled qualifiers become single ones, so "a""b" ends as a"b.
                if ( qualifier.HasValue )
                    content = content.Replace ( qualifier.Value.ToString() + qualifier.Value, qualifier.Value.ToString() );

                result[arrayIndex++] = content;
            }
            return result;
        }

        public static string GetValue(this CsvLine csv, int? index)
        {
            // A null index gives null without reading a column.
            return index == null ? null : csv[index.Value];
        }
    }

    #endregion
}
