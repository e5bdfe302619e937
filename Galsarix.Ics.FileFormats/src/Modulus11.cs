/*
 * Computes a modulus 11 control character for a digit string and appends it to the string.
 */
using System;

namespace Galsarix.Ics.FileFormats
{
    public static class Modulus11
    {
        public static string AddModulus11ControlDigit(this string digits)
        {
            return digits + GetControlDigit(digits);
        }

        public static string GetControlDigit(string digits)
        {
            int sum = 0;
            int factor = 2;

            var input = digits.ToCharArray();

            // Weights run from 2 through 7 starting at the rightmost digit and then repeat. For
            // "1234" the sum is 4x2+3x3+2x4+1x5=30, 30 mod 11 is 8, and the control is 11-8=3.
            for (int i = input.Length - 1; i >= 0; i--)
            {
                sum += (int)Char.GetNumericValue(input[i]) * factor;
                factor++;
                if (factor > 7)
                {
                    factor = 2;
                }
            }

            int control = 11 - (sum % 11);

            // Control will be either between 10 and 1, where
            // 10 is represented by "-", and 11 by "0".
            if (control == 10)
                return "-";

            if (control == 11)
                return "0";

            return control.ToString();
        }
    }
}
