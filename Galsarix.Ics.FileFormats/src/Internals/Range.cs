namespace Galsarix.Ics.FileFormats.Internals
{
    using System;
    using Galsarix.Ics.Contracts;
    using Galsarix.Ics.Library;

    /// <summary>
    /// An instance of Range is used to represent a positive integer range, as well as a Infragistics.wse WorksheetCellRange (via extension methods in ExcelTag.cs).
    /// This one is used by ExcelTag in Galsarix.Ics.Excel, the other in Galsarix.Ics.FileFormats.
    /// </summary>
    internal class Range : IFormattedRange
    {
        /// <summary>
        /// Both ends stay null until set, so an unset range means no bounds rather than zero.
        /// </summary>
        public Range()
        {
        }

        public Range(long? first, long? last)
        {
            this.First = first;
            this.Last = last;
        }

        /// <summary>
        /// First is inclusive. With First 2 and Last 5 the range covers 2, 3 and 4.
        /// </summary>
        public long? First { get; set; }

        /// <summary>
        /// Last is exclusive (this is so HTML like text can be safely index: array[(int)first:(int)last].
        /// </summary>
        public long? Last { get; set; }

        /// <inheritdoc/>
        public string NumberFormat { get; set; }
    }
}
