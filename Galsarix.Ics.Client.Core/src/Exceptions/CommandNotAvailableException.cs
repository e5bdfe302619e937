/*
 * Exception type that adds no data of its own, only the usual constructors passing message and
 * inner exception through to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.Client.Core.Exceptions
{
    [Serializable]
    public class CommandNotAvailableException : Exception
    {
        public CommandNotAvailableException()
        {
        }

        public CommandNotAvailableException(string message) : base(message)
        {
        }

        public CommandNotAvailableException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores the exception's state from SerializationInfo during deserialization;
        /// [Serializable] relies on it.
        /// </summary>
        protected CommandNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
