/*
 * Shorthand overloads let a list of Warning objects take a message, an exception or both; the
 * message-only form passes a null exception to the two-argument overload.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats
{
    public static class WarningExtensions
    {
        public static void Add(this IList<Warning> warnings, string message, Exception ex)
        {
            warnings.Add(new Warning(message, ex));
        }
        public static void Add(this IList<Warning> warnings, string message)
        {
            warnings.Add(message, null);
        }
        public static void Add(this IList<Warning> warnings, Exception ex)
        {
            warnings.Add(new Warning(ex));
        }
    }
}
