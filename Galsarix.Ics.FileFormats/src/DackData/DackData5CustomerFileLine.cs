using System.Globalization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.DackData
{
    /// <summary>
    /// Represents a line in the Customer file of the DackData 5 file format: number, name, address
    /// lines, zip code, city, country code, organisation number, phone, email and payment method
    /// code.
    /// </summary>
    /// <seealso cref="CsvLine" />
    public class DackData5CustomerFileLine : CsvLine
    {
        private const int ColumnCount = 11;

        /// <param name="defaultCountryCode">Used when the debtor's address has no country code.</param>
        /// <param name="twoLetterCountryCodes">Writes the ISO 3166 two-letter code instead of the three-letter one.</param>
        public DackData5CustomerFileLine(int number, IDebtor debtor, string paymentMethodCode, string defaultCountryCode, bool twoLetterCountryCodes)
            : base(number, ColumnCount, ';')
        {
            var countryCode = debtor.Address?.CountryCode.GetValueOrDefault(defaultCountryCode);
            this[0] = debtor.Number.MaxLength(13);
            this[1] = debtor.Name;
            this[2] = debtor.Address?.Address1;
            this[3] = debtor.Address?.Address2;
            this[4] = debtor.Address?.ZipCode;
            this[5] = debtor.Address?.City;
            this[6] = string.IsNullOrEmpty(countryCode) || twoLetterCountryCodes ? countryCode : new RegionInfo(countryCode).ThreeLetterISORegionName;
            this[7] = debtor.OrganisationNumber;
            this[8] = debtor.Phone.GetValueOrDefault(debtor.CellPhone);
            this[9] = debtor.Email;
            this[10] = paymentMethodCode;
        }
    }
}
