using System;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// Thrown when a VAT rate (or the rate of a VAT amount to its net amount) matches no rate in
    /// force in the country on the date.
    /// </summary>
    public class UnknownVatRateException : Exception
    {
        public UnknownVatRateException(string message) : base(message)
        {
        }
    }
}
