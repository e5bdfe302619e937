/*
 * Normalises a phone number to international form with a leading plus sign after removing spaces.
 */
using System;
using System.Runtime.Remoting.Contexts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats {
    public class PhoneNumber {
        public static string EnsurePrefixWithPlusSign(string phoneNumber, string defaultPrefix) {
            if (string.IsNullOrEmpty(phoneNumber)) {
                return null;
            }
            var number = phoneNumber.Replace(" ", "");

        
            // A number already starting with "+" is returned without spaces. Input made only of
            // spaces comes back as an empty string.
            if (string.IsNullOrWhiteSpace(phoneNumber) || number.StartsWith("+")) {
                return number;
            } else if (number.StartsWith("00")) {
                // The "00" international prefix is replaced, so "0047 123" becomes "+47123".
                return "+" + number.Substring(2);
            }

            // ensure there is a default prefix, if not, then throw
            if (string.IsNullOrEmpty(defaultPrefix)) {
                throw new Exception("Default prefix must be specified");
            }
            // The default prefix must omit the plus sign, so "12345678" with "47" gives
            // "+4712345678".
            return "+" + defaultPrefix + number;
        }
    }
}
