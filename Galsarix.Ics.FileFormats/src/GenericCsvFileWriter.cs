/*
 * Builds a semicolon-separated CSV from rows of key/value pairs and writes it to a stream. The
 * columns are the union of every key found in any row, so rows with different keys still line up.
 * An optional header line comes first, and a cell is null where a row lacks that column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class GenericCsvFileWriter
    {
        public GenericCsvFileWriter()
        {
            this.WriteHeaders = true;
        }

        /// <summary>
        /// Defaults to true in the constructor; when false, only data lines are written and the
        /// first data line gets line number 1.
        /// </summary>
        public bool WriteHeaders { get; set; }

        public void Write(Stream stream,
            IEnumerable<IEnumerable<KeyValuePair<string, string>>> rows)
        {
            var file = new GenericCsvFile();

            var lineCounter = 0;

            // The rows are read twice below, once to collect column names and once for values, so
            // they are collected once here.
            var rowList = rows.ToReadOnlyCollection();

            // Keys are merged ignoring case and keep the order in which they are first seen; e.g.
            // rows {A,B} and {b,C} give columns A, B, C.
            var columnNamesDistinct = rowList.SelectMany(c => c.Select(d => d.Key))
                .Distinct(StringComparer.CurrentCultureIgnoreCase).ToArray();

            if (WriteHeaders)
                file.Add(new CsvLine(++lineCounter, columnNamesDistinct, ';'));

            foreach (var row in rowList)
            {
                var rowDictionary = row.ToDictionary(false);
                {
                    var columns = columnNamesDistinct
                        .Select(
                            c => rowDictionary.ContainsKey(c) ? rowDictionary[c] : null
                        );

                    var values = new CsvLine(++lineCounter, columns, ';');
                    file.Add(values);
                }
            }

            file.WriteTo(stream);
        }
    }
}
