/*
 * Immutable JSON-mapped record for a customer that nests other records of this kind: a reference,
 * an invoice address, communication addresses and extra fields. Each property is `required`, so
 * initializers must name all of them. Apart from Id and the two arrays, every property may be
 * null.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5Customer : JsonRecord
{
    [JsonProperty("Id")]
    public required long Id { get; init; }

    [JsonProperty("Name")]
    public required string? Name { get; init; }

    [JsonProperty("Code")]
    public required string? Code { get; init; }

    [JsonProperty("CorporationIdentificationNumber")]
    public required string? CorporationIdentificationNumber { get; init; }

    [JsonProperty("VatNumber")]
    public required string? VatNumber { get; init; }

    /// <summary>
    /// The id and the nested DefaultReference come from separate JSON keys. Nothing here keeps the
    /// two consistent.
    /// </summary>
    [JsonProperty("DefaultReferenceId")]
    public required long? DefaultReferenceId { get; init; }

    [JsonProperty("DefaultReference")]
    public required MonitorG5Reference? DefaultReference { get; init; }

    [JsonProperty("CategoryString")]
    public required string? CategoryString { get; init; }

    [JsonProperty("InvoiceAddress")]
    public required MonitorG5Address? InvoiceAddress { get; init; }

    [JsonProperty("Language")]
    public required MonitorG5LanguageCode? Language { get; init; }

    /// <summary>
    /// Unlike the other reference-typed properties, this array and ExtraFields are declared
    /// non-nullable. Initializers should supply an array, which may be empty, rather than null.
    /// </summary>
    [JsonProperty("CommunicationAddresses")]
    public required MonitorG5CommunicationAddress[] CommunicationAddresses { get; init; } 

    [JsonProperty("ExtraFields")]
    public required MonitorG5ExtraFields[] ExtraFields { get; init; }
}
