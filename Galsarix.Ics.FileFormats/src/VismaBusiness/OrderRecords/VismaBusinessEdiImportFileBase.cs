/*
 * Loads an EDI import specification embedded in the assembly as comma-separated text, and uses it
 * to place values into CSV order lines. Each specification row names a field, its column, length,
 * decimal count, date format and type. Set looks a field up by name, converts the value to that
 * type and writes the formatted text into the matching column.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Galsarix.Ics.FileFormats.VismaBusiness.OrderRecords
{
    public class VismaBusinessEdiImportFileBase
    {
	public VismaBusinessEdiImportFileBase(string filename)
        {
            const string resourceNamePath = ".VismaBusiness.OrderRecords.";
            string text;
            string resourceName = Assembly.GetExecutingAssembly().GetName().Name + resourceNamePath + filename;

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    // The message lists all embedded resource names, so a wrong file name can be
                    // compared against them.
                    throw new FileNotFoundException("Could not find embedded resource: " + resourceName + " " + Environment.NewLine + "Available resources: " + string.Join(", ", Assembly.GetExecutingAssembly().GetManifestResourceNames()) + ")");
                }
                using (StreamReader reader = new StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }

                if (string.IsNullOrEmpty(text))
                {
                    throw new Exception("No contents found in the embedded resource: " + resourceName);
                }
            }

            IEnumerable<string> lines = text.Trim().SplitToLines();

            int index = 0;
            // Pre-increment numbers the specification records from 1 in file order.
            Records = lines.Select(line => new VismaBusinessEdiImportSpecificationRecord(++index, line)).ToReadOnlyCollection();
        }

        public IReadOnlyCollection<VismaBusinessEdiImportSpecificationRecord> Records { get; }

        public void Set([NotNull] CsvLine csvLine, [NotNull] string fieldName, object value)
        {
            if (csvLine == null)
            {
                throw new ArgumentNullException(nameof(csvLine));
            }
            if (fieldName == null)
            {
                throw new ArgumentNullException(nameof(fieldName));
            }
            VismaBusinessEdiImportSpecificationRecord field = Records.TrySingle((VismaBusinessEdiImportSpecificationRecord r) => r.FieldName == fieldName);
            if (field == null)
            {
                throw new Exception(fieldName + " is not a valid name");
            }

            Type type = field.FieldType;

            // A null value leaves the column as it was, which for a freshly built line is empty;
            // the field name is still validated first.
            if (value == null)
            {
                // value field already is empty.
                return;
            }

            // Converts with invariant culture to the specification's type, so a value that cannot
            // be converted, such as text for an "I" field, throws here.
            var v = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

            string text;
            if (v is DateTime)
            {
                text = ((DateTime)v).ToString(field.ValueDateFormat, CultureInfo.InvariantCulture);
            }
            else if (v is decimal)
            {
                // Builds a format with MaxDecimals zeros after the point: 2 gives "0.00", so 12.5
                // is written as "12.50".
                text = ((decimal)v).ToString("0.".PadRight(2 + field.MaxDecimals.GetValueOrDefault(2), '0'), CultureInfo.InvariantCulture);
            }
            else
            {
                text = value.ToString();
            }
            // ColumnNumber in the specification is 1-based, so column 3 is stored at index 2; the
            // text is passed through MaxLength with the field's limit.
            csvLine[field.ColumnNumber - 1] = text.MaxLength(field.MaxLength);
        }
    }
}
