/*
 * Exception used for OCR validation warnings, whose text form puts the message, inner exception
 * and stack trace on separate lines.
 */
using System;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrValidationWarning : Exception
    {
        public OcrValidationWarning(string message) : base(message)
        {
        }

        public OcrValidationWarning(string message, Exception ex) : base(message, ex)
        {
        }

        public override string ToString()
        {
            var msg = Message;
            if (InnerException != null)
                msg = msg + Environment.NewLine + InnerException;
            // StackTrace is null until the instance has been thrown, so an unthrown warning prints
            // without it.
            if (StackTrace != null)
                msg = msg + Environment.NewLine + StackTrace;
            return msg;
        }
    }
}
