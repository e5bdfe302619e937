using System;
using System.Collections.Generic;

namespace Galsarix.Ics.Contracts
{
    /// <summary>
    /// A person or company with the contact details that vouchers and registers carry.
    /// </summary>
    public interface IActor
    {
        string Name { get; }
        string Email { get; }
        string Phone { get; }
        string CellPhone { get; }
        string PrivatePhone { get; }
        string OrganisationNumber { get; }
        string PersonNumber { get; }
    }

    public interface INumbered
    {
        string Number { get; }
    }

    public interface IIntegerNumbered
    {
        long Number { get; }
    }

    /// <summary>
    /// A number together with the text it was written as (leading zeros, prefixes).
    /// </summary>
    public interface INumberedFormatted : IIntegerNumbered
    {
        string NumberFormatted { get; }
    }

    public interface IDated
    {
        DateTime Date { get; }
    }

    /// <summary>
    /// Marks what a validation message can point at: a voucher or a debtor.
    /// </summary>
    public interface ICodeMessage
    {
    }

    public interface INumberedFormattedAndDated : INumberedFormatted, IDated, ICodeMessage
    {
    }

    public interface IAddress
    {
        string Name { get; }
        string Address1 { get; }
        string Address2 { get; }
        string ZipCode { get; }
        string City { get; }
        string Country { get; }
        string CountryCode { get; }
    }

    public interface IDebtor : IActor, INumbered, ICodeMessage
    {
        IAddress Address { get; }
        string Title { get; }
        string FirstName { get; }
        string LastName { get; }
        string CustomerGroup { get; }
        bool? NoMonitoring { get; }
        string DebtorReference { get; }
        IReadOnlyDictionary<string, string> Properties { get; }
    }

    /// <summary>
    /// A number range; First and Last may be null for an open end, NumberFormat gives the text form
    /// of its numbers.
    /// </summary>
    public interface IFormattedRange
    {
        long? First { get; }
        long? Last { get; }
        string NumberFormat { get; }
    }

    public interface IFormattedDatedRange
    {
    }

    public interface INumberFormattedRange
    {
    }

    public interface IRangeCollection
    {
    }

    public interface ICurrencyRateProvider
    {
        /// <summary>
        /// The amount in fromCurrency converted to toCurrency at the rate of the date.
        /// </summary>
        decimal Convert(decimal amount, string fromCurrency, string toCurrency, DateTime date);

        /// <summary>
        /// What one unit of fromCurrency costs in toCurrency on the date.
        /// </summary>
        decimal GetCurrencyRate(DateTime date, string fromCurrency, string toCurrency);
    }

    public interface IPublicHolidayProvider
    {
        bool IsPublicHoliday(DateTime date, string countryCode);
    }
}
