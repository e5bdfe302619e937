using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// Picks e-mail addresses out of free text such as "Ola Nordmann &lt;ola@firma.no&gt;; post@firma.no".
    /// </summary>
    public static class EmailAddress
    {
        private static readonly Regex Pattern = new Regex(
            @"[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[A-Za-z0-9](?:[A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// The first address in the text, or null when there is none.
        /// </summary>
        public static string TryParse(string text) => TryParseMultiple(text).FirstOrDefault();

        /// <summary>
        /// Every address in the text, in order, each once.
        /// </summary>
        public static IEnumerable<string> TryParseMultiple(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Enumerable.Empty<string>();

            return Pattern.Matches(text).Cast<Match>().Select(m => m.Value).Distinct(System.StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
