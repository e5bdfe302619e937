/*
 * Maps currency codes to strings and tells whether a code is the default currency.
 */
namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public interface IVismaBusinessCurrencyResolver
    {
        string DefaultCurrencyCode { get; }

        string Get(string currencyCode);

        bool IsDefaultCurrency(string currencyCode);
    }
}
