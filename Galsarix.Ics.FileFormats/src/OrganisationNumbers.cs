/*
 * Normalises organisation numbers to bare digits and checks their length against a per-country
 * digit count. It can also detect a two-letter country prefix in a raw number. Only Norway,
 * Svalbard, Denmark and Sweden have a known length, and any other country code throws.
 */
using System;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats {
    public class OrganisationNumbers {
        /// <summary>
        /// Every non-digit is removed before the length check, so "987 654 321" with "NO" returns
        /// "987654321". When required is false, a wrong length returns null, but an unsupported
        /// country still throws, because the length is looked up first.
        /// </summary>
        public string ParseOrganisationNumber(string countryCode, string number, bool required) {
            number = new string((number ?? "").Where(char.IsNumber).ToArray());
            var length =  OrganisationNumberLength(countryCode);
            if (number.Length != length || !number.IsNumber()) {
                if (required) {
                    throw new Exception(string.Format("'{0}' is not a valid {1} digit organisation number", number, length));
                } else {
                    return null;
                }
            }

            return number;
        }

        /// <summary>
        /// The comparison ignores case: NO and SJ need 9 digits, DK 8 and SE 10. A null country
        /// code matches none of these and throws.
        /// </summary>
        int OrganisationNumberLength(string countryCode) {
            if (string.Equals("NO", countryCode, StringComparison.InvariantCultureIgnoreCase) || string.Equals("SJ", countryCode, StringComparison.InvariantCultureIgnoreCase)) {
                return 9;
            }
            else if (string.Equals("DK", countryCode, StringComparison.InvariantCultureIgnoreCase)) {
                return 8;
            }
            else if (string.Equals("SE", countryCode, StringComparison.InvariantCultureIgnoreCase)) {
                return 10;
            }

            throw new NotSupportedException("Country " + countryCode + " not supported");
        }

        /// <summary>
        /// Spaces, dashes and dots are removed first, so "SE556677-8899" becomes "SE5566778899".
        /// That value has 12 characters and 10 digits, and its leading "SE" is returned. A number
        /// without a letter prefix, or one shorter than 10 characters, yields null.
        /// </summary>
        public string TryGetCountryCode(string organisationNumber) {
            if (organisationNumber.IsNullOrWhiteSpace()) {
                return null;
            }

            var value = organisationNumber.Trim().Replace(" ", "").Replace("-", "").Replace(".", "");
            if (value.Length >= 10 && value.Count(char.IsNumber) >= 8) {
                var prefix = value.Substring(0, 2);
                if (prefix.All(char.IsLetter)) {
                    return prefix.ToUpper();
                }
            }
            
            return null;
        }
    }
}
