/*
 * Expands placeholders in a template string by looking up values through a function the caller
 * supplies. Only {Property:Key} or {Properties:Key} tokens are replaced, optionally with a Word
 * filter that keeps selected words; other braced tokens and plain text stay as they are. The
 * public overloads differ only in where the lookup reads from: a set of vouchers, one voucher with
 * a debtor fallback, or a ledger transaction or invoice line with an optional fallback dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class VoucherPropertyUtility
    {
        /// <summary>
        /// Each match is either a braced token or a run of text with no opening brace. In a token,
        /// part1 is the text before the first colon and part2 is the rest up to the closing brace.
        /// For example, "Ref {Property:Order:Word2}" yields the text "Ref " and a token with part1
        /// Property and part2 Order:Word2.
        /// </summary>
        private static readonly Regex Regex = new Regex(@"(\{(?<part1>([^:]*))(\:(?<part2>([^\}]*)))?\})|([^\{]+)", RegexOptions.Compiled);

        public static string InsertVoucherProperties([MaybeNull] string originalValue, Func<string, string> getValueFunc)
        {
            if (originalValue == null) return null;
            // Without both brace characters there is nothing to expand, so the input is returned
            // unchanged.
            if (!originalValue.Contains("{") || !originalValue.Contains("}")) return originalValue;


            var matchArray = new List<Match>();
            foreach (Match match in Regex.Matches(originalValue))
            {
                matchArray.Add(match);
            }

            var sb = new StringBuilder(originalValue);
            // Working from the last match back to the first keeps the earlier match indexes valid
            // while replacements change the string's length.
            foreach (var match in matchArray.Reverse<Match>())
            {
                var part1 = match.Groups["part1"];
                var part1Value = part1.Value.ToUpperInvariant();
                // Plain-text matches have no part1, so they are skipped.
                if (!part1.Success) continue;
                var part2 = match.Groups["part2"];
                var part2Value = part2.Success ? part2.Value : null;

                if (part1Value == "PROPERTY" || part1Value == "PROPERTIES")
                {
                    // This splits into the key and an optional filter. A third segment is
                    // rejected, but only after the lookup has already run.
                    var properties = part2Value.Split(":");
                    string result = getValueFunc.Invoke(properties.First());
                    if (properties.Length > 2)
                    {
                        throw new System.NotSupportedException("Unsupported format: " + match.Value);
                    }

                    if (properties.Length == 2)
                    {
                        var filter = properties.Last();
                        if (filter.StartsWith("Word", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var wordRanges = FormattedRangeExtensions.ParseRanges(filter.TrimStart("Word"));
                            // Words are numbered from 1 after splitting on single spaces, and
                            // those whose numbers fall in the parsed ranges (with inclusive ends)
                            // are joined back with spaces. For example, "Acme Trading Ltd" is
                            // numbered Acme 1, Trading 2, Ltd 3. A null lookup result stays null.
                            result = result?.Split(" ").Select((v, i) => new { Word = v, Number = i + 1 }).Where(w => wordRanges.InRange(w.Number, RangeLastNumberMode.Inclusive)).Select(v => v.Word).Implode(" ");
                        }
                    }

                    sb.Remove(match.Index, match.Length);
                    // Inserting a null result adds nothing, so the token is simply removed.
                    sb.Insert(match.Index, result);
                }
            }

            return sb.ToString();
        }

        public static string InsertVoucherProperties(string originalValue, IEnumerable<IVoucher> vouchers)
        {
            // Each voucher's value is collected, and values that differ only in case count once.
            // string.Join renders a null value as an empty entry between the commas.
            return InsertVoucherProperties(originalValue,
                key =>
                    string.Join(", ",
                        vouchers
                            .Select(v => v.Properties.TryGet(key))
                            .Distinct(StringComparer.InvariantCultureIgnoreCase)));
        }

        public static string InsertVoucherProperties(string originalValue, [NotNull] IVoucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));

            // Keys starting with "Debtor." fall back to the debtor's properties, under the same
            // full key, only when the voucher itself has no value.
            return InsertVoucherProperties(originalValue,
                key =>
                        voucher.Properties.TryGet(key) ??
                        (key.StartsWith("Debtor.") ? voucher.Debtor?.Properties.TryGet(key) : null));
        }

        public static string InsertVoucherProperties(string originalValue, [NotNull] ILedgerTransaction ledgerTransaction, IReadOnlyDictionary<string, string> fallbackDictionary = null)
        {
            if (ledgerTransaction == null) throw new ArgumentNullException(nameof(ledgerTransaction));

            // A key present in the transaction's own properties wins even if its value is null or
            // empty; only a missing key falls through to fallbackDictionary.
            return InsertVoucherProperties(originalValue,
                key =>
                        ledgerTransaction.Properties != null && ledgerTransaction.Properties.ContainsKey(key)
                            ? ledgerTransaction.Properties[key]
                            : fallbackDictionary?.TryGet(key));
        }

        public static string InsertVoucherProperties(string originalValue, [NotNull] IInvoiceLine invoiceLine, IReadOnlyDictionary<string, string> fallbackDictionary = null)
        {
            if (invoiceLine == null) throw new ArgumentNullException(nameof(invoiceLine));

            // Uses the same lookup rule as the ledger-transaction overload, applied to the line's
            // properties.
            return InsertVoucherProperties(originalValue,
                key =>
                    invoiceLine.Properties != null && invoiceLine.Properties.ContainsKey(key)
                            ? invoiceLine.Properties[key]
                            : fallbackDictionary?.TryGet(key));
        }
    }
}
