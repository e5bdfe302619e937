using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.FileFormats;

namespace Galsarix.Ics.Library
{
    /// <summary>
    /// The VAT rates in force per country and date, as fractions (0.25 for 25 %), and the VAT
    /// classes and rate levels they belong to. Free is 0 in every country.
    /// </summary>
    public static class VatRateMapping
    {
        /// <summary>
        /// A row is in force from its date until the next row of the same country and level; the
        /// first row of each level also covers all earlier dates.
        /// </summary>
        private static readonly (string CountryCode, VatRate VatRate, DateTime From, decimal Rate)[] Rates =
        {
            ("NO", VatRate.High, DateTime.MinValue, 0.25m),
            ("NO", VatRate.Mid, DateTime.MinValue, 0.14m),
            ("NO", VatRate.Mid, new DateTime(2012, 1, 1), 0.15m),
            ("NO", VatRate.Low, DateTime.MinValue, 0.08m),
            ("NO", VatRate.Low, new DateTime(2016, 1, 1), 0.10m),
            ("NO", VatRate.Low, new DateTime(2018, 1, 1), 0.12m),
            ("NO", VatRate.Low, new DateTime(2020, 4, 1), 0.06m),
            ("NO", VatRate.Low, new DateTime(2021, 10, 1), 0.12m),
            ("SE", VatRate.High, DateTime.MinValue, 0.25m),
            ("SE", VatRate.Mid, DateTime.MinValue, 0.12m),
            ("SE", VatRate.Low, DateTime.MinValue, 0.06m),
            ("DK", VatRate.High, DateTime.MinValue, 0.25m),
            ("FI", VatRate.High, DateTime.MinValue, 0.24m),
            ("FI", VatRate.High, new DateTime(2024, 9, 1), 0.255m),
            ("FI", VatRate.Mid, DateTime.MinValue, 0.14m),
            ("FI", VatRate.Low, DateTime.MinValue, 0.10m)
        };

        /// <summary>
        /// Classes whose name gives the rate, whatever the country.
        /// </summary>
        private static readonly Dictionary<VatClass, decimal> FixedRates = new Dictionary<VatClass, decimal>
        {
            { VatClass.TwentyFive, 0.25m },
            { VatClass.Outgoing25, 0.25m },
            { VatClass.Incoming25, 0.25m },
            { VatClass.Twelve, 0.12m },
            { VatClass.Six, 0.06m }
        };

        /// <summary>
        /// Classes that stand for a rate level. Classes in neither table have no rate.
        /// </summary>
        private static readonly Dictionary<VatClass, VatRate> ClassRates = new Dictionary<VatClass, VatRate>
        {
            { VatClass.High, VatRate.High },
            { VatClass.HighRate, VatRate.High },
            { VatClass.HighVat, VatRate.High },
            { VatClass.VatHigh, VatRate.High },
            { VatClass.Norm, VatRate.High },
            { VatClass.Normal, VatRate.High },
            { VatClass.NormalExcluded, VatRate.High },
            { VatClass.Norway, VatRate.High },
            { VatClass.Standard, VatRate.High },
            { VatClass.Vat, VatRate.High },
            { VatClass.Revenue, VatRate.High },
            { VatClass.Outgoing, VatRate.High },
            { VatClass.Intgoing, VatRate.High },
            { VatClass.OutgoingHigh, VatRate.High },
            { VatClass.OutboundTaxHigh, VatRate.High },
            { VatClass.FullHighIncoming, VatRate.High },
            { VatClass.FullHighOutgoing, VatRate.High },
            { VatClass.Medium, VatRate.Mid },
            { VatClass.MediumVat, VatRate.Mid },
            { VatClass.Mid, VatRate.Mid },
            { VatClass.MidVat, VatRate.Mid },
            { VatClass.Middle, VatRate.Mid },
            { VatClass.MiddleBracket, VatRate.Mid },
            { VatClass.VatMiddle, VatRate.Mid },
            { VatClass.OutgoingMid, VatRate.Mid },
            { VatClass.OutboundTaxMid, VatRate.Mid },
            { VatClass.FullMediumOutgoing, VatRate.Mid },
            { VatClass.FullMediumFoodIncoming, VatRate.Mid },
            { VatClass.Low, VatRate.Low },
            { VatClass.LowVat, VatRate.Low },
            { VatClass.LowRate, VatRate.Low },
            { VatClass.LowExcluded, VatRate.Low },
            { VatClass.Reduced, VatRate.Low },
            { VatClass.OutgoingLow, VatRate.Low },
            { VatClass.OutboundTaxLow, VatRate.Low },
            { VatClass.FullLowIncome, VatRate.Low },
            { VatClass.None, VatRate.Free },
            { VatClass.Exempt, VatRate.Free },
            { VatClass.ExemptFromAccounting, VatRate.Free },
            { VatClass.SalesExempt, VatRate.Free },
            { VatClass.ZeroExempt, VatRate.Free },
            { VatClass.ZeroFree, VatRate.Free },
            { VatClass.Free, VatRate.Free },
            { VatClass.VatFree, VatRate.Free },
            { VatClass.Tax0, VatRate.Free },
            { VatClass.NoVat, VatRate.Free },
            { VatClass.NoVatLine, VatRate.Free },
            { VatClass.NoTax, VatRate.Free },
            { VatClass.NoSales, VatRate.Free },
            { VatClass.NoBasis, VatRate.Free },
            { VatClass.NoHandling, VatRate.Free },
            { VatClass.NS, VatRate.Free },
            { VatClass.OutboundNoVat, VatRate.Free },
            { VatClass.Export, VatRate.Free },
            { VatClass.Foreign, VatRate.Free },
            { VatClass.Outside, VatRate.Free },
            { VatClass.OutsideArea, VatRate.Free },
            { VatClass.OutsideEU, VatRate.Free },
            { VatClass.OutsideVatArea, VatRate.Free },
            { VatClass.ReverseCharge, VatRate.Free },
            { VatClass.DomesticReverseFee, VatRate.Free },
            { VatClass.VatReversed, VatRate.Free },
            { VatClass.IncomingWithoutVatNotVatRelatedArticle, VatRate.Free },
            { VatClass.NotVatRelatedButRelevantForReports, VatRate.Free },
            { VatClass.NotVatRelatedNorNoChangesInDecimalFormat, VatRate.Free },
            { VatClass.NotVatRelatedOrZeroPercent, VatRate.Free }
        };

        public static decimal GetVatRate(VatClass vatClass, DateTime date, string countryCode)
        {
            if (FixedRates.TryGetValue(vatClass, out var rate))
                return rate;
            if (ClassRates.TryGetValue(vatClass, out var vatRate))
                return GetVatRate(vatRate, date, countryCode);
            throw new UnknownVatRateException($"VAT class {vatClass} has no VAT rate");
        }

        public static decimal GetVatRate(VatRate vatRate, DateTime date, string countryCode)
        {
            var rates = GetRatesInForce(date, countryCode).Where(r => r.VatRate == vatRate).ToList();
            if (rates.Count == 0)
                throw new UnknownVatRateException($"There is no {vatRate} VAT rate in country '{countryCode}' on {date:yyyy-MM-dd}");
            return rates[0].Rate;
        }

        /// <summary>
        /// The level of a rate given as a fraction: 0.25 in Norway is High.
        /// </summary>
        public static VatRate GetVatRate(decimal rate, DateTime date, string countryCode)
        {
            foreach (var r in GetRatesInForce(date, countryCode))
                if (Math.Abs(r.Rate - rate) < 0.0005m)
                    return r.VatRate;
            throw new UnknownVatRateException($"The VAT rate {rate} is not in force in country '{countryCode}' on {date:yyyy-MM-dd}");
        }

        /// <summary>
        /// The level whose rate on the net amount gives the VAT amount, allowing for the rounding
        /// of the amounts: within 0.01 of the VAT amount or a tenth of a percentage point of the rate;
        /// the nearest one wins. Zero net and zero VAT is Free.
        /// </summary>
        public static VatRate GetVatRate(decimal netAmount, decimal vatAmount, DateTime date, string countryCode) =>
            FindVatRate(netAmount, vatAmount, date, countryCode)
            ?? throw new UnknownVatRateException($"VAT amount {vatAmount} on net amount {netAmount} matches no VAT rate in country '{countryCode}' on {date:yyyy-MM-dd}");

        /// <summary>
        /// The rate in force that the amounts were computed with, as a fraction; nulls count as 0.
        /// </summary>
        public static decimal GetRoundedRate(decimal? netAmount, decimal? vatAmount, DateTime date, string countryCode) =>
            GetVatRate(GetVatRate(netAmount ?? 0, vatAmount ?? 0, date, countryCode), date, countryCode);

        /// <summary>
        /// The VAT class of the rate the amounts were computed with, or null when no rate fits.
        /// </summary>
        public static VatClass? TryGetVatClass(decimal netAmount, decimal vatAmount, DateTime date, string countryCode) =>
            FindVatRate(netAmount, vatAmount, date, countryCode)?.ToVatClass();

        public static VatClass ToVatClass(this VatRate vatRate) => vatRate switch
        {
            VatRate.Free => VatClass.Exempt,
            VatRate.Low => VatClass.Low,
            VatRate.Mid => VatClass.Medium,
            VatRate.High => VatClass.High,
            _ => VatClass.Unknown
        };

        private static VatRate? FindVatRate(decimal netAmount, decimal vatAmount, DateTime date, string countryCode)
        {
            if (netAmount == 0)
                return vatAmount == 0 ? VatRate.Free : (VatRate?)null;

            var actualRate = vatAmount / netAmount;
            return GetRatesInForce(date, countryCode)
                .Where(r => Math.Abs(vatAmount - netAmount * r.Rate) <= 0.01m || Math.Abs(actualRate - r.Rate) <= 0.001m)
                .OrderBy(r => Math.Abs(actualRate - r.Rate))
                .Select(r => (VatRate?)r.VatRate)
                .FirstOrDefault();
        }

        /// <summary>
        /// Free and the latest row of each level whose date has come.
        /// </summary>
        private static IEnumerable<(VatRate VatRate, decimal Rate)> GetRatesInForce(DateTime date, string countryCode) =>
            new[] { (VatRate.Free, 0m) }.Concat(Rates
                .Where(r => string.Equals(r.CountryCode, countryCode?.Trim(), StringComparison.OrdinalIgnoreCase) && r.From <= date)
                .GroupBy(r => r.VatRate)
                .Select(g => (g.Key, g.OrderBy(r => r.From).Last().Rate)));
    }
}
