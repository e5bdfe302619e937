// Stand-in for a currency rate service: the program has no rate service to ask here, so the rates
// are read from a plain text file named in the service's settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// Currency rates from a file of lines "DATE;FROM;TO;RATE", for example "2024-01-02;EUR;NOK;11.2345"
    /// (one EUR costs 11.2345 NOK from that date). Empty lines and lines starting with # are skipped.
    /// A rate holds from its date until the next rate of the pair; a pair's rate also serves the
    /// other way round, inverted. The same currency converts at 1. The file is read again when it
    /// changes.
    /// </summary>
    public class FileCurrencyRateProvider : ICurrencyRateProvider
    {
        private readonly string _ratesFilePath;
        private readonly object _lock = new object();
        private DateTime _readTime;
        private List<(DateTime date, string from, string to, decimal rate)> _rates;

        public FileCurrencyRateProvider(string ratesFilePath)
        {
            _ratesFilePath = ratesFilePath;
        }

        public decimal Convert(decimal amount, string fromCurrency, string toCurrency, DateTime date)
            => amount * GetCurrencyRate(date, fromCurrency, toCurrency);

        public decimal GetCurrencyRate(DateTime date, string fromCurrency, string toCurrency)
        {
            if (string.IsNullOrWhiteSpace(fromCurrency)) throw new ArgumentNullException(nameof(fromCurrency));
            if (string.IsNullOrWhiteSpace(toCurrency)) throw new ArgumentNullException(nameof(toCurrency));

            fromCurrency = fromCurrency.Trim();
            toCurrency = toCurrency.Trim();
            if (string.Equals(fromCurrency, toCurrency, StringComparison.OrdinalIgnoreCase))
                return 1m;

            var found = GetRates()
                .Where(r => r.date <= date.Date)
                .Select(r => string.Equals(r.from, fromCurrency, StringComparison.OrdinalIgnoreCase) && string.Equals(r.to, toCurrency, StringComparison.OrdinalIgnoreCase)
                    ? (r.date, rate: (decimal?)r.rate)
                    : string.Equals(r.from, toCurrency, StringComparison.OrdinalIgnoreCase) && string.Equals(r.to, fromCurrency, StringComparison.OrdinalIgnoreCase)
                        ? (r.date, rate: 1m / r.rate)
                        : (r.date, rate: null))
                .Where(r => r.rate.HasValue)
                .OrderByDescending(r => r.date)
                .Select(r => r.rate)
                .FirstOrDefault();

            return found ?? throw new Exception($"No currency rate from {fromCurrency} to {toCurrency} on or before {date:yyyy-MM-dd} in {_ratesFilePath}");
        }

        private List<(DateTime date, string from, string to, decimal rate)> GetRates()
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(_ratesFilePath) || !File.Exists(_ratesFilePath))
                    throw new FileNotFoundException("The currency rates file is missing", _ratesFilePath);

                var writeTime = File.GetLastWriteTimeUtc(_ratesFilePath);
                if (_rates == null || writeTime != _readTime)
                {
                    _rates = File.ReadAllLines(_ratesFilePath)
                        .Select(l => l.Trim())
                        .Where(l => l.Length > 0 && !l.StartsWith("#"))
                        .Select(l => l.Split(';'))
                        .Select(f => (DateTime.ParseExact(f[0].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture), f[1].Trim(), f[2].Trim(), decimal.Parse(f[3].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture)))
                        .ToList();
                    _readTime = writeTime;
                }

                return _rates;
            }
        }
    }
}
