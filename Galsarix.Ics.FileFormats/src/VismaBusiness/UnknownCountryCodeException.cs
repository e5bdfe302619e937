/*
 * An Exception subclass with a parameterless constructor and one that passes a message to the
 * base.
 */
using System;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class UnknownCountryCodeException : Exception
    {
        public UnknownCountryCodeException()
        {
        }

        public UnknownCountryCodeException(string message) : base(message)
        {
        }
    }
}
