/*
 * Lets callers append a warning by passing only a message, or a message and an exception; the
 * validator collects its findings this way.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public static class OcrValidationWarningExtensions
    {
        public static void Add(this IList<OcrValidationWarning> list, string message)
        {
            list.Add(new OcrValidationWarning(message));
        }

        public static void Add(this IList<OcrValidationWarning> list, string message, Exception ex)
        {
            list.Add(new OcrValidationWarning(message, ex));
        }
    }
}
