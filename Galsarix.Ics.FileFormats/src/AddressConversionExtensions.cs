using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public static class AddressConversionExtensions
    {
        /// <summary>
        /// Returns the same instance when it already is an Address; otherwise a copy. Null stays
        /// null.
        /// </summary>
        public static Address AsAddress(this IAddress address) => address == null ? null : address as Address ?? address.AsAddressClone();

        public static Address AsAddressClone(this IAddress address) => address == null ? null : new Address
        {
            Name = address.Name,
            Address1 = address.Address1,
            Address2 = address.Address2,
            ZipCode = address.ZipCode,
            City = address.City,
            Country = address.Country,
            CountryCode = address.CountryCode
        };
    }
}
