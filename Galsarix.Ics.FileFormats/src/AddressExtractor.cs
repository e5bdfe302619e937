/*
 * Turns free-text address blocks into Address objects. Line endings are normalised and the text is
 * split into trimmed lines. RegexExtract then searches from the bottom for a line of the form
 * "code-zip city". GetCountryInformationFromLastLine tries to take a country name or a two-letter
 * code off the last line, and the regex runs again when no zip has been found yet. The lines that
 * are left become the name, Address1 and Address2, and FillCountryInformation completes whichever
 * of country and country code is missing. GetAddress merges separate fields into one block for
 * Extract and then applies an explicit country or the configured defaults.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galsarix.Ics.FileFormats
{
    public class AddressExtractor
    {
        public AddressExtractor()
        {
            // The pattern is an optional 1–3 letter code followed by a hyphen or whitespace, then
            // 4–6 digits that may be split by spaces or hyphens, then whitespace and the rest of
            // the line as the city. For example, "NO-0150 Oslo" gives countrycode NO, zip 0150 and
            // city Oslo, while "0150 Oslo" leaves countrycode unmatched.
            CountryZipCityRegEx = new Regex(@"^\s*((?<countrycode>[a-zA-Z]{1,3})(-|\s))?\s*(?<zip>(\d\s*?\-*?){4,6})\s+(?<city>.+)$", RegexOptions.Compiled);
        }
        /// <summary>
        /// Used by GetAddress only when no country argument is given and extraction found neither a
        /// country nor a code.
        /// </summary>
        public string? DefaultCountry { get; set; }
        public string? DefaultCountryCode { get; set; }
        public Regex CountryZipCityRegEx { get; }
        /// <summary>
        /// Returns null for null or empty input. The name line is the first line only when
        /// hasNameLine is set.
        /// </summary>
        [return: MaybeNull]
        public IAddress Extract([MaybeNull] string adr, bool hasNameLine = false)
        {
            // Extract address from a string containg address lines
            // Support extraction of ZipCode and City if on the last line
            // Support extraction of CountryCode if on the last line
            // Support extraction of Country if on the last line and present in CountryCodes
            if (adr.IsNullOrEmpty())
                return null;

            // Normalize line endings before splitting, as there can be mixed line endings when mixed creation methods are used.
            adr = (adr ?? string.Empty).Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");

            var address = new Address();
            // Splitting on both characters with RemoveEmptyEntries turns each CRLF into a single
            // boundary. Trim runs after the split, so a line holding only spaces stays in the list
            // as an empty string.
            var lines = adr.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();

            // A matched zip/city line is removed from lines, so it never ends up in Address1 or
            // Address2.
            RegexExtract(address, lines);

            var hasNameCount = hasNameLine ? 1 : 0;
            // The country step is skipped when the only line is the name line. The regex runs
            // again only if no zip was found, because removing a leading code can expose a zip
            // line: "NO0150 Oslo" fails the first pass, the country step reduces it to "0150
            // Oslo", and the second pass then gets zip 0150.
            if (lines.Count > hasNameCount &&
                    GetCountryInformationFromLastLine(ref address, ref lines) &&
                    string.IsNullOrEmpty(address.ZipCode))
                RegexExtract(address, lines);

            if (hasNameLine)
                address.Name = lines.TryGet(0);

            // Address1 is the first line after the optional name line. All later lines are joined
            // with newlines into Address2.
            address.Address1 = lines.TryGet(hasNameCount);
            address.Address2 = string.Join(Environment.NewLine, lines.Skip(hasNameCount + 1).ToArray()).IfNotNullOrWhiteSpace();

            // A CultureNotFoundException from the country lookup still returns the address as
            // extracted, just without the missing country data filled in.
            try
            {
                return FillCountryInformation(address);
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                return address;
            }
        }

        /// <summary>
        /// Address, address2 and "zip city" are joined with newlines so that zip and city end up on
        /// the last line, where RegexExtract finds them.
        /// </summary>
        [return: MaybeNull]
        public IAddress GetAddress([MaybeNull] string address, [MaybeNull] string address2, [MaybeNull] string zip, [MaybeNull] string city, [MaybeNull] string? countryOrCountryCode)
        {
            var resultAddress = Extract((address + Environment.NewLine + address2 + Environment.NewLine + zip + " " + city).Trim()).AsAddress();

            if (!string.IsNullOrEmpty(countryOrCountryCode))
            {
                if (resultAddress == null)
                    resultAddress = new Address();

                // A two-character value is taken as an ISO code. A three-character value is
                // converted only if CountryCodes knows it. Anything else, including an unknown
                // three-letter code, is stored as a country name and its code is looked up.
                if (countryOrCountryCode.Length == 2)
                {
                    resultAddress.CountryCode = countryOrCountryCode;
                    resultAddress.Country = CountryCodes.TryGetCountryName(countryOrCountryCode);
                }
                else if (countryOrCountryCode.Length == 3 && CountryCodes.TryGetTwoLetterCodeFromThreeLetterCode(countryOrCountryCode) is string twoLetterCode)
                {
                    resultAddress.CountryCode = twoLetterCode;
                    resultAddress.Country = CountryCodes.TryGetCountryName(twoLetterCode);
                }
                else
                {
                    resultAddress.Country = countryOrCountryCode;
                    resultAddress.CountryCode = CountryCodes.TryGetCountryCode(countryOrCountryCode);
                }
            }
            else if (resultAddress != null && resultAddress.Country.IsNullOrEmpty() && resultAddress.CountryCode.IsNullOrEmpty())
            {
                resultAddress.Country = DefaultCountry;
                resultAddress.CountryCode = DefaultCountryCode;
            }

            return resultAddress;
        }

        /// <summary>
        /// Scans from the last line upwards and stops at the first line that matches and whose
        /// country code is absent or known. It fills zip, city and code into result and removes
        /// that line from lines.
        /// </summary>
        private Address RegexExtract(Address result, IList<string> lines)
        {
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                Match match = CountryZipCityRegEx.Match(lines[i]);
                if (match.Success)
                {
                    Group countryCode = match.Groups["countrycode"];
                    if (IsCountryCodeSuccess(countryCode))
                    {
                        result.ZipCode = match.Groups["zip"].Value.Trim();
                        result.City = match.Groups["city"].Value.Trim();
                        result.CountryCode = countryCode.Value;

                        lines.RemoveAt(i);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True when the code group did not match, or when the code resolves to a country name. So
        /// "XX-1234 City" with an unknown XX is passed over.
        /// </summary>
        private bool IsCountryCodeSuccess(Group countryCode)
        {
            return !countryCode.Success || !string.IsNullOrEmpty(CountryCodes.TryGetCountryName(countryCode.Value));
        }

        /// <summary>
        /// First tries the whole last line as a country name and drops that line on success.
        /// Otherwise it tries the first two letters as a country code. Returns true only if country
        /// data was taken from the line, and lines shorter than two characters are never used.
        /// </summary>
        private bool GetCountryInformationFromLastLine(ref Address result, ref List<string> lines)
        {
            if (lines.Any())
            {
                var lastLine = lines.Last();
                if (lastLine.Length < 2)
                    return false;

                if (string.IsNullOrEmpty(result.Country))
                {
                    var tryGetCountryCode = CountryCodes.TryGetCountryCode(lastLine);
                    if (tryGetCountryCode != null)
                    {
                        result.Country = lastLine;
                        result.CountryCode = tryGetCountryCode;
                        lines = lines.Take(lines.Count - 1).ToList();
                        return true;
                    }
                }

                if (string.IsNullOrEmpty(result.CountryCode))
                {
                    // sjekker først om de 2 første tegnene er en landskode
                    var countryCode = lastLine.Substring(0, 2);
                    // Null when the line is just the two letters.
                    var trailing = lastLine.Length > 2 ? lastLine.Substring(2) : null;
                    // The third character must not be a letter, so a name such as "Norway" is not
                    // read as the code "NO".
                    if (lastLine.Length >= 2 && char.IsLetter(lastLine[0]) && char.IsLetter(lastLine[1]) && (lastLine.Length == 2 || !char.IsLetter(lastLine[2])))
                    {
                        // hvis man har noe etter landskode sjekker vi om det er postnummer, i så fall må det være ekstra whitespace
                        if (trailing == null || trailing.TrimStart(' ', '-').Take(4).All(c => c != ' '))
                        {
                            // Holds a country name; null means the two letters are not a known
                            // code.
                            var tryGetCountryCode = CountryCodes.TryGetCountryName(countryCode);
                            if (tryGetCountryCode != null)
                            {
                                result.Country = tryGetCountryCode;
                                result.CountryCode = countryCode;

                                // Leftover text replaces the last line with the leading hyphens
                                // removed. For example, "NO-0150 Oslo" becomes "0150 Oslo" for the
                                // second regex pass.
                                if (!trailing.IsNullOrWhiteSpace())
                                    lines = lines.Take(lines.Count - 1).Concat(new[] { string.Concat(lastLine.Skip(2)).TrimStart('-') }).ToList();
                                else
                                    lines = lines.Take(lines.Count - 1).ToList();

                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Throws on null and returns the input unchanged when both fields are empty or both are
        /// set. With only a code, it looks up the name and then derives the code again from that
        /// name. With only a name, it derives the code.
        /// </summary>
        [return: NotNull]
        public IAddress FillCountryInformation([NotNull] IAddress address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            if (string.IsNullOrEmpty(address.Country) && string.IsNullOrEmpty(address.CountryCode))
                return address;

            if (string.IsNullOrEmpty(address.Country))
            {
                var adr = address.AsAddress() ?? throw new Exception("AsAddress returned null");

                adr.Country = CountryCodes.GetCountryName(address.CountryCode!);
                if (!string.IsNullOrEmpty(adr.Country))
                    adr.CountryCode = CountryCodes.GetCountryCode(adr.Country);

                return adr;
            }

            if (string.IsNullOrEmpty(address.CountryCode))
            {
                var adr = address.AsAddress();
                if (adr == null)
                    throw new Exception("AsAddress returned null");

                adr.CountryCode = CountryCodes.GetCountryCode(address.Country!);
                return adr;
            }

            return address;
        }
    }
}
