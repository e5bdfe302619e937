/*
 * Computes Luhn (modulus 10) check digits for a digit string and appends them to it.
 */
using System;
namespace Galsarix.Ics.FileFormats
{
    public static class Modulus10
    {
        public static string AddLuhnCheckDigit(this string digits)
        {
            return digits + GetLuhnCheckDigit(digits).ToString();
        }

        /// <summary>
        /// Walks from the rightmost character, doubling every second digit starting with the
        /// rightmost one and adding digit sums; non-digit characters are skipped without changing
        /// the alternation. For "18", the 8 doubles to 16, which adds 1+6=7, then the 1 adds 1, for
        /// a total of 8, so the check digit is 2.
        /// </summary>
        public static int GetLuhnCheckDigit(string digits)
        {
            int total = 0;
            bool even = true;
            for (int i = digits.Length - 1; i >= 0; i--)
            {
                char c = digits[i];
                if (char.IsNumber(c))
                {
                    if (even)
                    {
                        total += BreakNumberAndAdd(Convert.ToInt32(c.ToString()) * 2);
                    }
                    else
                    {
                        total += Convert.ToInt32(c.ToString());
                    }
                    even = !even;
                }
            }

            // A total already divisible by 10 gives check digit 0 instead of 10; for example "123"
            // sums 6+2+2=10.
            if (total % 10 != 0)
            {
                return GetLuhnCheckDigitFromTotal(total);
            }

            return 0;
        }

        private static int GetLuhnCheckDigitFromTotal(int total)
        {
            return Convert.ToInt32(10 - (total % 10));
        }

        /// <summary>
        /// A doubled digit is at most 18, so splitting a two-digit result into its digits, as 16
        /// into 1+6, is enough.
        /// </summary>
        private static int BreakNumberAndAdd(int number)
        {
            var str = number.ToString();
            if (str.Length != 2)
            {
                return number;
            }

            return int.Parse(str[0].ToString()) + int.Parse(str[1].ToString());
        }
    }
}
