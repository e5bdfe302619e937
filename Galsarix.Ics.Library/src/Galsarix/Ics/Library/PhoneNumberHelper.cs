using System.Linq;
using PhoneNumbers;

namespace Galsarix.Ics.Library
{
    public static class PhoneNumberHelper
    {
        /// <summary>
        /// Keeps the digits and a leading plus: "+47 (22) 12-34-56" gives "+4722123456".
        /// </summary>
        public static string RemoveInvalidCharacters(string phoneNumber)
        {
            if (string.IsNullOrEmpty(phoneNumber))
                return phoneNumber;

            var trimmed = phoneNumber.Trim();
            var digits = new string(trimmed.Where(char.IsDigit).ToArray());
            return trimmed.StartsWith("+") ? "+" + digits : digits;
        }

        /// <summary>
        /// True when the number, read in the country given by its two-letter code, is a mobile
        /// number. Numbers that cannot be read are not.
        /// </summary>
        public static bool IsCellPhoneNumber(string phoneNumber, string countryCode)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return false;

            try
            {
                var util = PhoneNumberUtil.GetInstance();
                var parsed = util.Parse(phoneNumber, string.IsNullOrWhiteSpace(countryCode) ? null : countryCode.Trim().ToUpperInvariant());
                return util.GetNumberType(parsed) == PhoneNumberType.MOBILE;
            }
            catch (NumberParseException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sorts up to three numbers: the first mobile number is the cell phone, the others fill
        /// phone and then private phone in the order given. Empty numbers are skipped.
        /// </summary>
        public static (string phone, string cellPhone, string privatePhone) TryDeterminePhoneTypes(string countryCode, params string[] phoneNumbers)
        {
            string phone = null, cellPhone = null, privatePhone = null;

            foreach (var number in phoneNumbers.Where(n => !string.IsNullOrWhiteSpace(n)))
            {
                if (cellPhone == null && IsCellPhoneNumber(number, countryCode))
                    cellPhone = number;
                else if (phone == null)
                    phone = number;
                else if (privatePhone == null)
                    privatePhone = number;
            }

            return (phone, cellPhone, privatePhone);
        }
    }
}
