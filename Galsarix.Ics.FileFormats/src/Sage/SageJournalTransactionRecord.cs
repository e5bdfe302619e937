/*
 * Represents one comma-separated row of a Sage journal transaction file, exposing typed properties
 * over fixed column positions. Dates use dd/MM/yyyy, amounts use invariant-culture decimals, and
 * flags are stored as Y or N. Some properties go through the column-number accessors and others
 * through the indexer, Set and GetDate. Reference and Amount both use the numeral 3, TaxAccount
 * and TaxAmount both use 7, and Account and IsDebit both use 10, so when columns move, each
 * property must keep the accessor it uses now.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Sage
{
    public class SageJournalTransactionRecord : CsvLine
    {
        protected override string DateFormat { get; set; } = "dd/MM/yyyy";

        /// <summary>
        /// Parses an existing text line using a comma as the separator.
        /// </summary>
        public SageJournalTransactionRecord(int number, string line)
            : base(number, line, ",", ',', "")
        {
        }

        /// <summary>
        /// Creates an empty record of the given number of columns for writing; the journal writer
        /// uses 11.
        /// </summary>
        public SageJournalTransactionRecord(int number, int capacity)
            : base(number, capacity, ',', "")
        {
        }

        public SageJournalTransactionRecord(int number, IEnumerable<string> csv)
            : base(number, csv, ',', "")
        {
        }

        public DateTime TransactionDate
        {
            get { return GetDate(0); }
            set { SetDate(0, value); }
        }

        public string Description
        {
            get { return GetByColumnNumber(2); }
            set { SetStringByColumnNumber(2, value); }
        }

        public string Reference
        {
            get { return GetByColumnNumber(3); }
            set { SetStringByColumnNumber(3, value); }
        }

        public decimal Amount
        {
            // Invariant culture keeps '.' as the decimal separator in both directions, so 12.5 is
            // written as "12.5" whatever the machine's culture.
            get { return this[3].ToDecimal(CultureInfo.InvariantCulture); }
            set { this[3] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool UseTax
        {
            // Only an exact "Y" reads as true; empty, "y" or any other value reads as false.
            get { return this[4] == "Y"; }
            set { Set(4, value ? "Y" : "N"); }
        }

        public string TaxType
        {
            get { return GetByColumnNumber(6); }
            set { SetStringByColumnNumber(6, value); }
        }

        public string TaxAccount
        {
            get { return GetByColumnNumber(7); }
            set { SetStringByColumnNumber(7, value); }
        }

        public decimal TaxAmount
        {
            get { return this[7].ToDecimal(CultureInfo.InvariantCulture); }
            set { this[7] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public string Project
        {
            get { return GetByColumnNumber(9); }
            set { SetStringByColumnNumber(9, value); }
        }

        public string Account
        {
            get { return GetByColumnNumber(10); }
            set { SetStringByColumnNumber(10, value); }
        }

        public bool IsDebit
        {
            // The same Y/N rule applies, so a record whose amount was never set reads as not
            // debit.
            get { return this[10] == "Y"; }
            set { Set(10, value ? "Y" : "N"); }
        }
    }
}
