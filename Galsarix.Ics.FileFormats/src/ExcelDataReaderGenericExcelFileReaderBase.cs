using System;
using ExcelDataReader;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Base of the readers that go through ExcelDataReader row by row; headers are matched on the
    /// current row.
    /// </summary>
    public abstract class ExcelDataReaderGenericExcelFileReaderBase : GenericExcelFileReaderBase
    {
        protected ExcelDataReaderGenericExcelFileReaderBase(AddressExtractor addressExtractor) : base(addressExtractor)
        {
        }

        protected static int? GetColumnIndex(IExcelDataReader reader, bool startsWith, params string[] headerNames) =>
            GetColumnIndex(reader.GetCells().ToReadOnlyCollection(), startsWith, headerNames);

        /// <summary>
        /// Runs the function; an exception from it is replaced by the one the handler makes.
        /// </summary>
        protected static T TryCatch<T>(Func<T> func, Func<Exception, Exception> onException)
        {
            try
            {
                return func();
            }
            catch (Exception exception)
            {
                throw onException(exception);
            }
        }
    }
}
