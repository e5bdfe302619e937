/*
 * Turns fixed-position fields into values. GetDate parses a ddMMyy span with the current culture,
 * and GetAmount divides GetDecimal's result by 100, so 12345 becomes 123.45.
 */
using System;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice
{
    static class DanishPaymentFileExtensions
    {
        public static DateTime GetDate(this IDanishPaymentFileRecord record, int start, int end)
        {
            var dateString = record.GetValue(start, end);
            return DateTime.ParseExact(dateString, "ddMMyy", null);
        }

        public static decimal GetAmount(this IDanishPaymentFileRecord record, int start, int end)
        {
            var integerValue = record.GetDecimal(start, end);
            return integerValue / 100;
        }
    }
}
