/*
 * Reads a whole text file into sections, each opened by a line starting with @, and turns each
 * data line into a record for a handler chosen by the caller. The delegate given to the
 * constructor takes the method name and column names of each header and returns a handler for that
 * section, or null to skip it. The handler first receives a header record flagged true, then one
 * record per data line flagged false. Each data line is split on spaces, commas or semicolons,
 * depending on its content, and paired with the columns of the current header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    internal class VismaBusinessFileSectionParser
    {
        public delegate Action<VismaBusinessFileRecord, bool> SetRecordHandlerDelegate(string methodName, string[] headerValues);
        private readonly SetRecordHandlerDelegate _headerFunc;        
        internal VismaBusinessFileSectionParser(SetRecordHandlerDelegate headerFunc, bool requireCarriageReturnAndLineFeed)
        {
            _headerFunc = headerFunc;
            RequireCarriageReturnAndLineFeed = requireCarriageReturnAndLineFeed;
        }
        public void Parse(MemoryStream stream, Encoding encoding, string sourceFileIdentification)
        {
            // Rewinds first, so a stream that was just written is read from its start.
            stream.Position = 0;
            Parse(new StreamReader(stream, encoding), sourceFileIdentification);
        }
        public bool RequireCarriageReturnAndLineFeed { get; private set; }

        public void Parse(StreamReader reader, string sourceFileIdentification)
        {            
            Action <VismaBusinessFileRecord, bool> headerHandler = null;
            string[] headerValues = null;
            string methodName = null;
            var content = reader.ReadToEnd();
            var lines = (RequireCarriageReturnAndLineFeed ? content.Split(new[] { "\r\n" }, StringSplitOptions.None) : content.Replace("\r\n", "\n").Split('\r', '\n')) // Must split with \r\n because e.g. rows can contain \r\n
                .Select((l, i) => new Line(i + 1, l.RemoveControlCharacters(" ")))
                .Where(l => !l.Text.IsNullOrWhiteSpace())
                .ToArray();

            for (var lineIndex = 0; lineIndex < lines.Length; lineIndex++)
            {
                var line = lines[lineIndex].Text;
                try
                {
                    // A trailing backslash continues the line: the next entry is appended and the
                    // index moves past it, so that entry is not parsed again.
                    while (line.EndsWith("\\") && lineIndex + 1 < lines.Length)
                    {
                        line = line.TrimEnd("\\") + lines[++lineIndex]?.ToString();
                    }

                    // When the number of quotes is odd, a closing quote is appended so the last
                    // field is closed before splitting.
                    if (line.Count(c => c == '"') % 2 == 1)
                    {
                        line = line + "\"";
                    }

                    if (line[0] == '@')
                    {
                        // Spaces are removed, so "@M (A, B)" becomes "@M(A,B)". That gives method
                        // "M", taken between @ and "(", and columns ["A","B"], taken between "("
                        // and the first ")".
                        line = line.Replace(" ", "");

                        int headerColumnsBeginsAt;
                        if (line.IndexOf('(').IfNotNegative() == null)
                        {
                            throw new Exception("Could not find this character: (");
                        }

                        headerColumnsBeginsAt = line.IndexOf('(').IfNotNegative().GetValueOrDefault();
                        int headerColumnsEndsAt;
                        if (line.IndexOf(')').IfNotNegative() == null)
                        {
                            throw new Exception("Could not find this character: )");
                        }

                        headerColumnsEndsAt = line.IndexOf(')').IfNotNegative().GetValueOrDefault();
                        methodName = line.Substring(1, headerColumnsBeginsAt - 1);
                        headerValues = line.Substring(headerColumnsBeginsAt + 1, (headerColumnsEndsAt - headerColumnsBeginsAt) - 1).Split(',').ToArray();
                        // This handler stays in effect until the next header. Data lines before
                        // any header, or under a null handler, are ignored.
                        headerHandler = _headerFunc(methodName, headerValues);
                        headerHandler?.Invoke(new VismaBusinessFileRecord(methodName, headerValues), true);
                    }
                    else if (headerHandler != null)
                    {
                        // Splitting on whitespace is the default. A line that starts with a quote,
                        // contains "," between quotes and has no quote-space-quote is split on
                        // commas. A line with more semicolons than spaces, such as "1;2;3", is
                        // split on semicolons.
                        var values = line.SplitCsv(@"\s", ' ');
                        if (line.TrimStart().StartsWith("\"") && line.Contains("\",\"") && !line.Contains("\" \""))
                        {
                            values = line.SplitCsv(",", ',');
                        }
                        else if (line.Count(c => c == ';') > line.Count(c => c == ' '))
                        {
                            values = line.SplitCsv(";", ';');
                        }
                        // Pairs the column names of the section with the split values to form the
                        // key/value input of the record.
                        var valueSet = new SynchronousEnumerable<string, object>(headerValues, values);
                        headerHandler?.Invoke(new VismaBusinessFileRecord(methodName, valueSet, lineIndex + 1, sourceFileIdentification), false);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one thrown by the handler, is rethrown with the line
                    // position and its text.
                    throw new Exception("Failed to parse line " + (lineIndex + 1) + Environment.NewLine + line, ex);
                }
            }            
        }
    }
}
