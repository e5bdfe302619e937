/*
 * Holds the layout settings shared by Excel readers and finds a column from header cell texts. A
 * column is found by comparing header cells against candidate names, ignoring case and spaces,
 * either exactly or by prefix.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Galsarix.Ics.FileFormats
{
    public abstract class GenericExcelFileReaderBase
    {
        protected readonly AddressExtractor AddressExtractor;

        /// <summary>
        /// With these defaults the header is in row 0, data starts at row 1, and there are no empty
        /// leading rows; callers can overwrite any of them.
        /// </summary>
        protected GenericExcelFileReaderBase(AddressExtractor addressExtractor)
        {
            AddressExtractor = addressExtractor;

            HasHeaders = true;
            HeaderRowIndex = 0;
            StartRowIndex = 1;
            Offset = 0;
        }

        public bool? HasHeaders { get; set; }

        [Description(@"Amount of empty lines on top of file; needed because rows collection returns first non-empty line")]
        public int Offset { get; set; }

        public int HeaderRowIndex { get; set; }

        public int StartRowIndex { get; set; }

        public string DefaultCountryCode { get; set; }

        public string DefaultCountry { get; set; }

        public string DateFormat { get; set; }

        /// <summary>
        /// Tries each header name in the given order and returns the index of the first cell that
        /// matches it, so earlier names win over later ones; returns null when nothing matches.
        /// </summary>
        protected static int? GetColumnIndex(IReadOnlyCollection<(int index, string text)> cells, bool startsWith, params string[] headerNames)
        {
            if (cells == null)
            {
                throw new ArgumentNullException(nameof(cells));
            }

            if (headerNames == null)
            {
                throw new ArgumentNullException(nameof(headerNames));
            }

            foreach (string headerName in headerNames)
            {
                var cell = cells.FirstOrDefault(c => Matches(c.text, headerName, startsWith));

                // Matches rejects null text, so a matched cell never equals the default tuple;
                // this tells a hit at index 0 apart from a miss.
                if (!cell.Equals(default))
                {
                    return cell.index;
                }
            }

            return null;
        }

        protected static bool Matches(string value1, string value2, bool? startsWith = false)
        {
            if (value1 == null)
            {
                return false;
            }

            if (value2 == null)
            {
                return false;
            }

            // Removing spaces on both sides makes "Due Date" equal "duedate", and lets the prefix
            // "Voucher N" match "VoucherNo".
            value1 = value1.ToLower().Replace(" ", "");
            value2 = value2.ToLower().Replace(" ", "");

            // Only an explicit true selects prefix matching; false and null both use EqualText.
            return startsWith == true
                ? value1.StartsWith(value2)
                : value1.EqualText(value2);
        }
    }
}
