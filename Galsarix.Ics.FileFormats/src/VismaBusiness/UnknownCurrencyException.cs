/*
 * Exception type with the two usual constructors: one with no arguments and one that passes a
 * message to the base Exception.
 */
using System;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class UnknownCurrencyException : Exception
    {
        public UnknownCurrencyException()
        {
        }

        public UnknownCurrencyException(string message)
          : base(message)
        {
        }
    }
}
