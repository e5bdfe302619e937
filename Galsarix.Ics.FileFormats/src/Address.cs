/*
 * Holds a postal address and renders it as text: name and street lines, then the upper-cased
 * country code joined to the zip code by a hyphen, then the city, e.g. "no", "1234", "Town" gives
 * "NO-1234 Town".
 */
using System;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Serializable]
    public class Address : IAddress
    {
        public string Name { get; set; } = null!;
        public string Address1 { get; set; } = null!;
        public string Address2 { get; set; } = null!;
        public string ZipCode { get; set; } = null!;
        public string City { get; set; } = null!;
        public string Country { get; set; } = null!;
        public string CountryCode { get; set; } = null!;

        public override string ToString()
        {
            var address = $"{(Name ?? "").Append(Address1, addEmptyLine: true).Append(Address2, addEmptyLine: true)}{Environment.NewLine}{CountryCode?.ToUpper()}";
            if (CountryCode.IsNotNullOrEmpty() && ZipCode.IsNotNullOrEmpty()) address += "-";
            address += $"{ZipCode} {City}";
            // The country name is printed only when no country code is present.
            if (CountryCode.IsNullOrEmpty() && Country.IsNotNullOrEmpty())
                address += $"{Environment.NewLine}{Country}";
            return address.Trim();
        }
    }
}
