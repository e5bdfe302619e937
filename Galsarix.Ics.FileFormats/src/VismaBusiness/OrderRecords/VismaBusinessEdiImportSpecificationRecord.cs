/*
 * Gives named, typed access to one row of the EDI import specification, read as a comma-separated
 * CSV line. Each property maps to a fixed column index. The getters parse numbers with invariant
 * culture and supply defaults for blank optional columns. FieldType turns the one-letter type code
 * into the .NET type that values are converted to when written.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.VismaBusiness.OrderRecords
{
    public class VismaBusinessEdiImportSpecificationRecord : CsvLine
    {
        /// <summary>
        /// The defaults suit the specification file: a comma delimiter and no qualifier, with the
        /// regex delimiter passed on to CsvLine.
        /// </summary>
        public VismaBusinessEdiImportSpecificationRecord(int number, string line, string regexColumnDelimiter = ",", char columnDelimiter = ',', string qualifier = null)
            : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        public VismaBusinessEdiImportSpecificationRecord(int number, int capacity, char columnDelimiter = ',', string qualifier = null)
            : base(number, capacity, columnDelimiter, qualifier)
        {
        }

        public VismaBusinessEdiImportSpecificationRecord(int number, IEnumerable<string> csv, char columnDelimiter = ',', string qualifier = null)
            : base(number, csv, columnDelimiter, qualifier)
        {
        }

        public string RecordType
        {
            get
            {
                return this[0];
            }
            set
            {
                this[0] = value;
            }
        }


        public string FieldName
        {
            get
            {
                return this[1];
            }
            set
            {
                this[1] = value;
            }
        }

        /// <summary>
        /// The getter returns the 1-based column number as written in the specification; Set
        /// subtracts one to get the line index.
        /// </summary>
        public int ColumnNumber
        {
            get
            {
                return this[2].ToInt32(CultureInfo.InvariantCulture);
            }
            set
            {
                this[2] = (value - 1).ToString(CultureInfo.InvariantCulture);
            }
        }

        public int MaxLength
        {
            get
            {
                return this[3].ToInt32(CultureInfo.InvariantCulture);
            }
            set
            {
                this[3] = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A blank or whitespace cell yields 2, so rows that leave it unset format decimals with
        /// two places.
        /// </summary>
        public int MaxDecimals
        {
            get
            {
                return this[4].IfNotNullOrWhiteSpace().GetValueOrDefault("2").ToInt32(CultureInfo.InvariantCulture);
            }
            set
            {
                this[4] = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// A blank cell falls back to "yyyyMMdd": year, month and day with no separators.
        /// </summary>
        public string ValueDateFormat
        {
            get
            {
                return this[5].IfNotNullOrWhiteSpace().GetValueOrDefault("yyyyMMdd");
            }

            set
            {
                this[5] = value;
            }
        }

        public string XmlTag
        {
            get
            {
                return this[6];
            }
            set
            {
                this[6] = value;
            }
        }

        /// <summary>
        /// Column 13 holds the type code; columns 7 to 12 are not mapped to properties here.
        /// </summary>
        public string FieldTypeLetter
        {
            get
            {
                return this[13];
            }
            set
            {
                this[13] = value;
            }
        }

        /// <summary>
        /// Only the exact strings S, B, I, D and F are accepted, case-sensitively; any other code,
        /// including an empty cell, throws, and this makes Set fail for that field.
        /// </summary>
        public Type FieldType
        {
            get
            {
                switch (this[13])
                {
                    case "S":
                        return typeof(string);
                    case "B":
                        return typeof(bool);
                    case "I":
                        return typeof(int);
                    case "D":
                        return typeof(DateTime);
                    case "F":
                        return typeof(decimal);
                    default:
                        throw new Exception("Unsupported type " + this[13]);
                }
            }
        }
    }
}
