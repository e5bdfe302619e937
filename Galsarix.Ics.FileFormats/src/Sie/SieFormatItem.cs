/*
 * Writes the #FORMAT line that names the file's character set, with that name as its single
 * required value.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    /// <summary>
    /// Defines which character set is used in the file.
    /// </summary>
    public class SieFormatItem : SieValuesItem
    {
        public SieFormatItem(string format)
        {
            // Empty strings are rejected too, since the line would otherwise carry only the empty
            // quoted field "".
            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentNullException(nameof(format));
            }

            Format = format;
        }

        public override string Label => "FORMAT";

        public string Format { get; set; }

        protected override IEnumerable<object> Values
        {
            get
            {
                // A format name containing a space would be quoted by WriteValues.
                yield return Format;
            }
        }
    }
}
