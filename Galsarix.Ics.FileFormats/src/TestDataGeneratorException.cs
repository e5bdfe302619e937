/*
 * Wraps a failure in an exception whose message is a fixed internal-error heading line followed by
 * either the given text or the inner exception's own message.
 */
using System;

namespace Galsarix.Ics.FileFormats
{
    public class TestDataGeneratorException : Exception
    {
        public TestDataGeneratorException(string message, Exception innerException)
            : base("Internal Error (Test Data Generator)" + Environment.NewLine + message, innerException) { }

        public TestDataGeneratorException(Exception innerException)
            : base("Internal Error (Test Data Generator)" + Environment.NewLine + innerException.Message, innerException) { }
    }
}
