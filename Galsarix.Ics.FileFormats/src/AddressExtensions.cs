/*
 * Decides whether an address holds any content and falls back to a default address when it does
 * not.
 */
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class AddressExtensions
    {
        public static bool IsNotNullOrEmpty([NotNullWhen(true)] this IAddress? address, bool considerCountry = true)
        {
            return !address.IsNullOrEmpty(considerCountry);
        }

        /// <summary>
        /// True for null, or when both street lines, city and zip code are blank, with
        /// AddressWhiteSpaceCharacters passed to each blank test; Name is never checked. With
        /// considerCountry false, an address holding only a country still counts as empty.
        /// </summary>
        public static bool IsNullOrEmpty([NotNullWhen(false)] this IAddress? address, bool considerCountry = true)
        {
            return address is null || ((address.Address1.IsNullOrWhiteSpace(AddressWhiteSpaceCharacters)
                               && address.Address2.IsNullOrWhiteSpace(AddressWhiteSpaceCharacters)
                               && address.City.IsNullOrWhiteSpace(AddressWhiteSpaceCharacters)
                               && address.ZipCode.IsNullOrWhiteSpace(AddressWhiteSpaceCharacters))
                               && (!considerCountry || (address.CountryCode.IsNullOrWhiteSpace(AddressWhiteSpaceCharacters)
                               && address.Country.IsNullOrWhiteSpace(AddressWhiteSpaceCharacters))));
        }

        [return: NotNullIfNotNull(nameof(defaultAddress))]
        public static IAddress? GetVaueOrDefault([MaybeNull] this IAddress address, IAddress? defaultAddress)
        {
            // Uses the country-aware check, so an address holding only a country is kept.
            return address.IsNullOrEmpty() ? defaultAddress : address;
        }

        private static readonly string[] AddressWhiteSpaceCharacters = { "'", ",", ".", ":", ";" };
    }
}
