/*
 * Converts currency identifiers between three-letter codes and the numeric codes in the switches,
 * with UseVismaBusinessCodes choosing which form Get returns. DefaultCurrencyCode is "NOK" unless
 * the constructor is given another value, and it fills in wherever the input is blank or "0".
 */
using System;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class VismaBusinessCurrencyResolver : IVismaBusinessCurrencyResolver
    {
        public VismaBusinessCurrencyResolver(string defaultCurrencyCode = null)
        {
            // GetValueOrDefault supplies "NOK" when no code is passed; a supplied value is stored
            // as given, neither upper-cased nor checked against the table.
            DefaultCurrencyCode = defaultCurrencyCode.GetValueOrDefault("NOK");
        }

        public string DefaultCurrencyCode { get; }

        public bool UseVismaBusinessCodes { get; set; }

        public bool IsDefaultCurrency(string currencyCode)
        {
            // The default is compared in whatever form Get produces under the current flag. With
            // the flag set and default "NOK" the input must be "47"; without the flag it must be
            // "NOK".
            return currencyCode.IsNullOrDefault("0") || currencyCode.IsNullOrDefault(Get(DefaultCurrencyCode));
        }

        public string GetVismaBusinessCode(string currencyCode)
        {
            if (currencyCode.IsNullOrDefault("0"))
            {
                // Empty or "0" becomes the default currency's numeric code.
                return GetVismaBusinessCode(DefaultCurrencyCode);
            }

            if (currencyCode.IsNumber())
            {
                return currencyCode;
            }

            switch (currencyCode)
            {
                case "USD":
                    return "1";
                case "NOK":
                    return "47";
                case "GBP":
                    return "44";
                case "DKK":
                    return "45";
                case "SEK":
                    return "46";
                case "EUR":
                    return "999";
                case "JPY":
                    return "81";
                default:
                    throw new Exception("Unknown currency " + currencyCode);
            }
        }

        public string Get(string currencyCode)
        {
            if (UseVismaBusinessCodes)
            {
                return GetVismaBusinessCode(currencyCode);
            }

            // Unlike the country resolver, leading zeros are not trimmed here, yet "047" is still
            // numeric, parses to 47 and yields "NOK" below.
            currencyCode = (currencyCode ?? "").Replace(" ", "");
            if (currencyCode.IsNullOrDefault("0"))
            {
                return DefaultCurrencyCode;
            }

            // Any three letters are returned upper-cased without a table check, so "chf" gives
            // "CHF".
            if (currencyCode.Length == 3 && currencyCode.All(char.IsLetter))
            {
                return currencyCode.ToUpper();
            }

            if (!currencyCode.IsNumber())
            {
                throw new Exception("Unexpected currency code: " + currencyCode);
            }

            // Example: "999" parses to 999 and yields "EUR"; a number that is not listed throws.
            var number = currencyCode.ToInt32();
            switch (number)
            {
                case 1:
                    return "USD";
                case 47:
                    return "NOK";
                case 44:
                    return "GBP";
                case 45:
                    return "DKK";
                case 46:
                    return "SEK";
                case 999:
                    return "EUR";
                case 81:
                    return "JPY";
                default:
                    throw new Exception("Unknown currency number " + number);
            }
        }
    }
}
