/*
 * Adds a settable date to the formatted number.
 */
using Galsarix.Ics.Contracts;
using System;

namespace Galsarix.Ics.FileFormats
{
    public class FormattedNumberWithDate : FormattedNumber, INumberedFormattedAndDated
    {
        public DateTime Date { get; set; }
    }
}
