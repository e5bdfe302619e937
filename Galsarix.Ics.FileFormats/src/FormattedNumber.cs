/*
 * Holds a number together with its text form and keeps the two in step. Setting the number
 * rewrites the text, and setting the text derives the number again through GetNumber, so whichever
 * was set last wins.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class FormattedNumber : INumberedFormatted, IIntegerNumbered
    {
        private long _number;
        private string _numberFormatted;

        public FormattedNumber()
        {

        }

        public FormattedNumber(string numberFormatted)
        {
            NumberFormatted = numberFormatted;
        }

        public FormattedNumber(long number)
        {
            Number = number;
        }

        public long Number
        {
            get
            {
                return _number;
            }
            set
            {
                _number = value;
                // Format "0" gives plain digits without separators, so 4567 becomes "4567" and -12
                // becomes "-12".
                _numberFormatted = value.ToString("0");
            }
        }
        public string NumberFormatted
        {
            get
            {
                return _numberFormatted;
            }
            set
            {
                // Always passes true for requireValidNumber; call SetNumberFormatted directly to
                // pass false instead.
                SetNumberFormatted(value, true);
            }
        }

        public void SetNumberFormatted(string value, bool requireValidNumber)
        {
            _numberFormatted = value;
            _number = value.GetNumber(requireValidNumber);
        }
    }
}
