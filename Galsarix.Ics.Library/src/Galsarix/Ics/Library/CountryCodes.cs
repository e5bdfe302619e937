using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// ISO 3166-1 countries: two- and three-letter codes, numeric codes and names. The names are
    /// the English ones, with the Norwegian, Swedish and Danish names accepted on lookup. Lookups
    /// ignore case; the Try methods give null where nothing is found, the Get methods throw.
    /// </summary>
    public static class CountryCodes
    {
        private sealed class Country
        {
            public string TwoLetters;
            public string ThreeLetters;
            public string Number;
            public string[] Names;
        }

        private static readonly Lazy<Country[]> Countries = new Lazy<Country[]>(Load);

        // International vehicle registration codes of one letter.
        private static readonly Dictionary<string, string> OneLetterCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "A", "AT" }, { "B", "BE" }, { "D", "DE" }, { "E", "ES" }, { "F", "FR" }, { "H", "HU" }, { "I", "IT" },
            { "J", "JP" }, { "L", "LU" }, { "M", "MT" }, { "N", "NO" }, { "P", "PT" }, { "S", "SE" }, { "V", "VA" }
        };

        private static readonly string[] Scandinavia = { "NO", "SE", "DK" };

        private static Country[] Load()
        {
            using (var stream = typeof(CountryCodes).Assembly.GetManifestResourceStream("Galsarix.Ics.Library.CountryCodes.txt"))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                var countries = new List<Country>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0) continue;
                    var fields = line.Split(';');
                    countries.Add(new Country { TwoLetters = fields[0], ThreeLetters = fields[1], Number = fields[2], Names = fields.Skip(3).ToArray() });
                }

                return countries.ToArray();
            }
        }

        private static Country ByCode(string code)
        {
            code = code?.Trim();
            if (string.IsNullOrEmpty(code)) return null;
            return Countries.Value.FirstOrDefault(c => string.Equals(c.TwoLetters, code, StringComparison.OrdinalIgnoreCase));
        }

        private static Country ByName(string name)
        {
            name = name?.Trim();
            if (string.IsNullOrEmpty(name)) return null;
            return Countries.Value.FirstOrDefault(c => c.Names.Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The English name of a two-letter code, or null.
        /// </summary>
        public static string TryGetCountryName(string countryCode) => ByCode(countryCode)?.Names[0];

        public static string GetCountryName(string countryCode)
            => string.IsNullOrWhiteSpace(countryCode) ? null : TryGetCountryName(countryCode) ?? throw new ArgumentException($"Unknown country code '{countryCode}'", nameof(countryCode));

        /// <summary>
        /// The two-letter code of a country name, or null.
        /// </summary>
        public static string TryGetCountryCode(string countryName) => ByName(countryName)?.TwoLetters;

        public static string GetCountryCode(string countryName)
            => string.IsNullOrWhiteSpace(countryName) ? null : TryGetCountryCode(countryName) ?? throw new ArgumentException($"Unknown country '{countryName}'", nameof(countryName));

        /// <summary>
        /// The ISO numeric code of a two-letter code, three digits ("578" for NO).
        /// </summary>
        public static string GetCountryNumber(string countryCode)
            => string.IsNullOrWhiteSpace(countryCode) ? null : ByCode(countryCode)?.Number ?? throw new ArgumentException($"Unknown country code '{countryCode}'", nameof(countryCode));

        public static string TryGetTwoLetterCodeFromThreeLetterCode(string threeLetterCode)
        {
            threeLetterCode = threeLetterCode?.Trim();
            if (string.IsNullOrEmpty(threeLetterCode)) return null;
            return Countries.Value.FirstOrDefault(c => string.Equals(c.ThreeLetters, threeLetterCode, StringComparison.OrdinalIgnoreCase))?.TwoLetters;
        }

        public static string ThreeLettersToTwoLetters(string threeLetterCode)
            => string.IsNullOrWhiteSpace(threeLetterCode) ? null : TryGetTwoLetterCodeFromThreeLetterCode(threeLetterCode) ?? throw new ArgumentException($"Unknown country code '{threeLetterCode}'", nameof(threeLetterCode));

        /// <summary>
        /// A one-letter (vehicle registration) code as a two-letter code; other codes come back as
        /// they were.
        /// </summary>
        public static string OneLetterToTwoLetters(string countryCode)
            => countryCode != null && OneLetterCodes.TryGetValue(countryCode.Trim(), out var twoLetters) ? twoLetters : countryCode;

        /// <summary>
        /// True for Norway, Sweden and Denmark.
        /// </summary>
        public static bool WithinScandinavia(string countryCode)
            => countryCode != null && Scandinavia.Contains(countryCode.Trim(), StringComparer.OrdinalIgnoreCase);
    }
}
