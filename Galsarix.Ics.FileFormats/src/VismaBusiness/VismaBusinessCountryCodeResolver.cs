/*
 * Converts country identifiers both ways between two-letter letter codes and the numeric codes in
 * the switches below, and the UseVismaBusinessCodes flag picks the direction. With the flag set,
 * Get forwards to GetVismaBusinessCode and returns numeric codes. Otherwise Get normalizes the
 * input and returns an upper-case letter code. TryGet wraps Get and turns its lookup and format
 * failures into null. The two tables mirror each other, except that both "GB" and "UK" map to 44,
 * and 44 maps back only to "GB".
 */
using System;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class VismaBusinessCountryCodeResolver : IVismaBusinessCountryCodeResolver
    {
        public bool UseVismaBusinessCodes { get; set; }

        public string GetVismaBusinessCode(string countryCode)
        {
            // Input that IsNullOrDefault matches against "0" means no country, so null is returned
            // instead of a code.
            if (countryCode.IsNullOrDefault("0"))
            {
                return null;
            }

            // Input that is already numeric passes through unchecked, so "999" comes back as "999"
            // although the table below has no such entry.
            if (countryCode.IsNumber())
            {
                return countryCode;
            }

            // Matching is case-sensitive: "no" is not found and throws, whereas Get upper-cases
            // letter codes before returning them.
            switch (countryCode)
            {
                case "US":
                    return "1";
                case "CA":
                    return "2";
                case "NO":
                    return "47";
                case "GB":
                case "UK":
                    return "44";
                case "DK":
                    return "45";
                case "SE":
                    return "46";
                case "DE":
                    return "49";
                case "JP":
                    return "81";
                case "LT":
                    return "370";
                case "LV":
                    return "371";
                case "SG":
                    return "65";
                case "AE":
                    return "971";
                case "ZA":
                    return "27";
                case "GR":
                    return "30";
                case "IN":
                    return "91";
                case "AL":
                    return "355";
                default:
                    throw new Exception("Unknown country code " + countryCode);
            }
        }

        public string Get(string countryCode)
        {
            if (UseVismaBusinessCodes)
            {
                return GetVismaBusinessCode(countryCode);
            }

            // Spaces are removed and leading zeros trimmed, so " 0047" becomes "47", while "00"
            // becomes empty and returns null below.
            countryCode = (countryCode ?? "").Replace(" ", "").TrimStart('0');
            if (string.IsNullOrEmpty(countryCode))
            {
                return null;
            }

            // Any two letters pass through upper-cased without a table check, so "xx" gives "XX";
            // char.IsLetter also accepts non-ASCII letters.
            if (countryCode.Length == 2 && countryCode.All(char.IsLetter))
            {
                return countryCode.ToUpper();
            }

            if (!countryCode.IsNumber())
            {
                throw new ArgumentException("Unexpected country code: " + countryCode);
            }

            // Example: "47" parses to 47 and yields "NO"; a number that is not listed, such as 48,
            // throws UnknownCountryCodeException.
            var number = countryCode.ToInt64();
            switch (number)
            {
                case 1:
                    return "US";
                case 2:
                    return "CA";
                case 27:
                    return "ZA";
                case 30:
                    return "GR";
                case 47:
                    return "NO";
                case 44:
                    return "GB";
                case 45:
                    return "DK";
                case 46:
                    return "SE";
                case 49:
                    return "DE";
                case 81:
                    return "JP";
                case 91:
                    return "IN";
                case 355:
                    return "AL";
                case 370:
                    return "LT";
                case 371:
                    return "LV";
                case 65:
                    return "SG";
                case 971:
                    return "AE";
                default:
                    throw new UnknownCountryCodeException("Unknown country number " + number);
            }
        }

        /// <summary>
        /// Only the two exception types that Get throws when the flag is off are caught. With
        /// UseVismaBusinessCodes set, an unknown letter code throws a plain Exception from
        /// GetVismaBusinessCode, and that exception propagates out of TryGet.
        /// </summary>
        public string TryGet(string countryCode)
        {
            try
            {
                return Get(countryCode);
            }
            catch (UnknownCountryCodeException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
