/*
 * Abstract base for Excel readers built on Infragistics worksheets. It turns worksheet cells into
 * (column index, text) pairs so the base class's header lookup can find columns.
 */
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;
using PhoneNumbers;

namespace Galsarix.Ics.FileFormats
{
    public abstract class InfragisticsGenericExcelFileReaderBase : GenericExcelFileReaderBase
    {
        /// <summary>
        /// Cell values are turned into text through TryGet before they are matched against
        /// headerNames.
        /// </summary>
        protected static int? GetColumnIndex(IEnumerable<WorksheetCell> cells, bool startsWith, params string[] headerNames) =>
            GetColumnIndex(
                cells.Select(c => (columnIndex: c.ColumnIndex, value: c.Value.TryGet(v => v.ToString()))).ToReadOnlyCollection(),
                startsWith,
                headerNames);

        protected InfragisticsGenericExcelFileReaderBase(AddressExtractor addressExtractor) : base(addressExtractor)
        {
        }
    }
}
