/*
 * Holds one invoice row of a customer order as an immutable record that Newtonsoft.Json fills by
 * matching each key named in a JsonProperty attribute to the property below it. Init-only setters
 * fix values once set, and the record type gives value equality and copies made with `with`.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5CustomerOrderInvoiceRow : JsonRecord
{
    /// <summary>
    /// Id is the only non-nullable property, so a missing key leaves it at 0 while every other
    /// absent property stays null.
    /// </summary>
    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("CodingId")]
    public long? CodingId { get; init; } 

    [JsonProperty("Discount")]
    public decimal? Discount { get; init; } 

    [JsonProperty("InterestInvoiceBasisId")]
    public long? InterestInvoiceBasisId { get; init; } 

    [JsonProperty("LedgerId")]
    public long? LedgerId { get; init; } 

    [JsonProperty("OverrideStandardPrice")]
    public decimal? OverrideStandardPrice { get; init; } 

    [JsonProperty("OverrideStandardPriceCurrencyId")]
    public long? OverrideStandardPriceCurrencyId { get; init; } 

    /// <summary>
    /// Amounts and their currency identifiers are separate nullable properties, so either may be
    /// null while the other is set.
    /// </summary>
    [JsonProperty("Price")]
    public decimal? Price { get; init; } 

    [JsonProperty("PriceCurrencyId")]
    public long? PriceCurrencyId { get; init; } 

    [JsonProperty("PriceInCompanyCurrency")]
    public decimal? PriceInCompanyCurrency { get; init; } 

    [JsonProperty("PriceInCompanyCurrencyCurrencyId")]
    public long? PriceInCompanyCurrencyCurrencyId { get; init; } 

    [JsonProperty("PriceIsFuturePrice")]
    public bool? PriceIsFuturePrice { get; init; } 

    [JsonProperty("PriceLockedFromAutomaticChanges")]
    public bool? PriceLockedFromAutomaticChanges { get; init; } 

    /// <summary>
    /// Kept as a raw integer, with no enumeration or range check applied here.
    /// </summary>
    [JsonProperty("PriceOrigin")]
    public int? PriceOrigin { get; init; }

    [JsonProperty("PriceOriginPriceListId")]
    public long? PriceOriginPriceListId { get; init; } 

    [JsonProperty("SetupPrice")]
    public decimal? SetupPrice { get; init; } 

    [JsonProperty("SetupPriceCurrencyId")]
    public long? SetupPriceCurrencyId { get; init; } 

    [JsonProperty("SetupPriceInCompanyCurrency")]
    public decimal? SetupPriceInCompanyCurrency { get; init; } 

    [JsonProperty("SetupPriceInCompanyCurrencyCurrencyId")]
    public long? SetupPriceInCompanyCurrencyCurrencyId { get; init; } 

    [JsonProperty("StandardPrice")]
    public decimal? StandardPrice { get; init; } 

    [JsonProperty("StandardPriceCurrencyId")]
    public long? StandardPriceCurrencyId { get; init; } 

    /// <summary>
    /// Only an identifier is stored; no rate value is resolved from it here.
    /// </summary>
    [JsonProperty("VatRateId")]
    public long? VatRateId { get; init; } 

}
