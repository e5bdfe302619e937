/*
 * Base for semicolon-delimited CDK layout 308 CSV rows whose first three columns hold a row type,
 * a batch number and an account number, with dates written as yyyyMMdd. Subclasses pick one of
 * three constructors: parse a raw text line, start an empty row of a given capacity with its row
 * type set, or wrap fields that are already split.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Galsarix.Ics.Library;
using System.Diagnostics.CodeAnalysis;

namespace Galsarix.Ics.FileFormats.Cdk
{
    public abstract class CdkLayout308CsvLineBase : CsvLine
    {
        protected CdkLayout308CsvLineBase(int number, string line, string regexColumnDelimiter = ";", char columnDelimiter = ';', string qualifier = null)
            : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// Only this constructor writes RowType; the other two read column 0 from the text or
        /// fields they are given.
        /// </summary>
        protected CdkLayout308CsvLineBase(short rowType, int number, int capacity, char columnDelimiter = ';', string qualifier = null)
            : base(number, capacity, columnDelimiter, qualifier)
        {
            RowType = rowType;
        }

        protected CdkLayout308CsvLineBase(int number, IEnumerable<string> csv, char columnDelimiter = ';', string qualifier = null)
            : base(number, csv, columnDelimiter, qualifier)
        {
        }

        protected override string DateFormat => "yyyyMMdd";

        [Required]
        protected short RowType
        {
            get => this[0].ToInt16();
            set => this[0] = value.ToString();
        }

        [MaybeNull]
        public string BatchNumber => this[1];

        [Required]
        [NotNull]
        public string AccountNumber
        {
            get => this[2];
            // A value for which IfNotNullOrWhiteSpace yields null throws ArgumentNullException
            // instead of being stored.
            set => this[2] = value.IfNotNullOrWhiteSpace() ?? throw new System.ArgumentNullException(nameof(value));
        }
    }
}
