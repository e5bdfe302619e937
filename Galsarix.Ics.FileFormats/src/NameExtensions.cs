/*
 * Name helpers for debtors and contact persons. The first- and last-name getters return the
 * explicit field when it has non-whitespace text. Otherwise they split the full name: with ", "
 * the name is read as last name first, and without it the final space-separated word is taken as
 * the last name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class NameExtensions
    {
        public static string? GetFirstName([NotNull] this IDebtor d)
        {
            if (d == null)
            {
                throw new System.ArgumentNullException(nameof(d));
            }
            return d.FirstName.IfNotNullOrWhiteSpace() ?? d.SplitFullNameIntoFirstNameAndLastName().first;
        }

        public static string? GetLastName([NotNull] this IDebtor d)
        {
            if (d == null)
            {
                throw new System.ArgumentNullException(nameof(d));
            }
            return d.LastName.IfNotNullOrWhiteSpace() ?? d.SplitFullNameIntoFirstNameAndLastName().last;
        }

        public static string? GetFirstName([NotNull] this ContactPerson c)
        {
            if (c == null)
            {
                throw new System.ArgumentNullException(nameof(c));
            }
            // Falls back to splitting Name, which throws ArgumentNullException when Name is null.
            return c.FirstName.IfNotNullOrWhiteSpace() ?? SplitFullNameIntoFirstNameAndLastName(c.Name).first;
        }

        public static string? GetLastName([NotNull] this ContactPerson c)
        {
            if (c == null)
            {
                throw new System.ArgumentNullException(nameof(c));
            }
            return c.LastName.IfNotNullOrWhiteSpace() ?? SplitFullNameIntoFirstNameAndLastName(c.Name).last;
        }

        /// <summary>
        /// Throws when either the debtor or its Name is null, and reports the parameter as
        /// "Debtor.Name".
        /// </summary>
        public static (string? first, string? last) SplitFullNameIntoFirstNameAndLastName([NotNull] this IDebtor debtor)
        {
            var name = debtor?.Name;
            if (name == null)
            {
                throw new System.ArgumentNullException("Debtor.Name");
            }
            return SplitFullNameIntoFirstNameAndLastName(name);
        }

        public static (string? first, string? last) SplitFullNameIntoFirstNameAndLastName([NotNull] string fullName)
        {
            if (fullName == null)
            {
                throw new System.ArgumentNullException(nameof(fullName));
            }

            // An empty or whitespace-only name gives null for both parts.
            if (fullName.IsNullOrWhiteSpace())
            {
                return (null, null);
            }

            // For example, "Gamma, Alpha Beta" gives first "Alpha Beta" and last "Gamma". "A, B,
            // C" gives first "B, C" and last "A".
            if (fullName.Contains(", "))
            {
                var split = fullName.Split(", ");
                return (string.Join(", ", split.Skip(1)), split.First());
            }
            else
            {
                // The split is on single spaces and nothing is trimmed, so doubled spaces leave
                // empty parts. For example, "Alpha Beta Gamma" gives ("Alpha Beta", "Gamma"), and
                // a single word "Gamma" gives (null, "Gamma").
                var p = fullName.Split(' ').ToList();
                if (p.Count == 1)
                {
                    return (null, p.Single());
                }
                else
                {
                    return (string.Join(" ", p.Take(p.Count - 1)), p.Last());
                }
            }
        }
    }
}
