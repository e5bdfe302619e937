/*
 * Converts between two-letter language codes, language names and three-letter codes using two
 * static tables. Name lookups search the case-insensitive dictionary. Three-letter lookups try the
 * fixed code pairs first and then every culture known to .NET. The reverse lookup uses only the
 * fixed pairs, and Validate accepts only the dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    ///     Allows to convert language codes and names
    /// </summary>
    /// <remarks>
    ///     In order to support any additional MFC languages just search this file for "DANISH" and add the entries here.
    /// </remarks>
    public class LanguageCodes
    {
        // ok for now as long as everything is single threaded
        #pragma warning disable SA1514
        private static readonly Dictionary<string, string[]> LanguageCodesDictionary =
            new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase)
            {
                {"NO", new[] {"Norwegian", "Norsk"}},
                {"SV", new[] {"Swedish", "Svenska", "Svensk"}},
                {"EN", new[] {"English", "Engelsk"}},
                {"FR", new[] {"French", "Français", "Fransk"}},
                {"ES", new[] {"Spanish", "Español", "Spansk"}},
                {"NL", new[] {"Dutch", "Nederlands", "Nederlandsk", "Hollandsk"}},
                {"DA", new[] {"Danish", "Dansk"}},
                {"IT", new[] {"Italian", "Italiano", "Italiensk"}},
                {"FI", new[] {"Finnish", "Suomi", "Finsk"}},
                {"RU", new[] {"Russian", "Русский", "Russisk"}},
                {"PL", new[] {"Polish", "polszczyzna", "język polski", "Polsk"}},
                {"CN", new[] {"Chinese", "Kinesisk"}},
                #pragma warning restore SA1514
            };

        // ok for now as long as everything is single threaded
        #pragma warning disable SA1514
        private static readonly string[][] MfcLanguageCodes =
            {
                #pragma warning restore SA1514
                new[] {"DEU", "DE"},
                new[] {"ENU", "EN"},
                new[] {"NOR", "NO"}, // doc-review
                new[] {"NON", "NO"}, // doc-review
                new[] {"SVE", "SV"}, // doc-review
                new[] {"BGR", "BG"},
                new[] {"DAN", "DA"}, // doc-review
                new[] {"DNK", "DA"}, // doc-review
            };

        /// <summary>
        /// Returns null for null or empty input and throws for a name found under no key. The
        /// lookup scans each key's name list, so "Dansk" gives "DA".
        /// </summary>
        public string GetTwoLetterLanguageCodeByName(string languageName)
        {
            if (string.IsNullOrEmpty(languageName))
                return null;

            foreach (var kvp in LanguageCodesDictionary)
            {
                if (kvp.Value.Any(v => v.EqualText(languageName)))
                    return kvp.Key;
            }

            throw new Exception("Language " + languageName + " is unknown");
        }

        /// <summary>
        /// Any failure becomes null, so unknown and empty names both give null.
        /// </summary>
        public string TryGetTwoLetterLanguageCodeByName(string languageName)
        {
            try
            {
                return GetTwoLetterLanguageCodeByName(languageName);
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Input must be exactly three characters. The fixed pairs answer in upper case ("ENU"
        /// gives "EN"). A code missing from them falls back to the first culture with the same
        /// three-letter name, which gives the culture's own form, such as "fr" for "fra".
        /// </summary>
        public static string GetTwoLetterLanguageCode(string threeLetterLanguageCode)
        {
            if (threeLetterLanguageCode.Length != 3)
                throw new Exception(threeLetterLanguageCode + " is no 3-letter language code");

            foreach (var codes in MfcLanguageCodes)
            {
                if (codes[0].EqualText(threeLetterLanguageCode))
                    return codes[1];
            }

            foreach (var c in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                if (c.ThreeLetterISOLanguageName.ToLower().Equals(threeLetterLanguageCode.ToLower()))
                {
                    return c.TwoLetterISOLanguageName;
                }
            }

            throw new Exception("Failed to find two-letter language code for " + threeLetterLanguageCode);
        }

        /// <summary>
        /// Returns the argument unchanged, in its original casing, only when it is a dictionary
        /// key. "DE" gives null even though the pairs map to it.
        /// </summary>
        public static string Validate(string twoLetterLanguageCode)
        {
            if (twoLetterLanguageCode != null && LanguageCodesDictionary.ContainsKey(twoLetterLanguageCode.ToUpperInvariant()))
                return twoLetterLanguageCode;

            return null;
        }

        /// <summary>
        /// Several pairs share a two-letter code, so the first listed wins: "NO" gives "NOR" and
        /// "DA" gives "DAN". Codes not in the pairs throw NotSupportedException.
        /// </summary>
        public static string TwoLetterToMfcLanuageCode(string twoLetterLanguageCode)
        {
            foreach (var codes in MfcLanguageCodes)
            {
                if (codes[1].EqualText(twoLetterLanguageCode))
                    return codes[0];
            }

            throw new NotSupportedException("Language code '" + twoLetterLanguageCode + "' is not supported");
        }
    }
}
