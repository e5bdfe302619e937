/*
 * An invoice reader whose start date, possibly null, is set separately through SetStartDate.
 */
using System;

namespace Galsarix.Ics.FileFormats
{
    public interface IStartDateInvoiceFileReader : IInvoiceFileReader
    {
        void SetStartDate(DateTime? startDate);
    }
}
