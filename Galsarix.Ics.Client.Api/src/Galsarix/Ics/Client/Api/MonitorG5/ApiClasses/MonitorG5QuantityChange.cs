/*
 * Maps one quantity change record to and from JSON through Newtonsoft.Json. Amounts are decimal
 * and times are DateTimeOffset, so the UTC offset is kept. Fields that may be absent are nullable;
 * the others fall back to their type's default when missing.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;
using System;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5QuantityChange : JsonRecord
{
    [JsonProperty("Id")]
    public long Id { get; init; }

    /// <summary>
    /// Non-nullable, so a missing value leaves DateTimeOffset.MinValue rather than null.
    /// </summary>
    [JsonProperty("ActualDeliveryDate")]
    public DateTimeOffset ActualDeliveryDate { get; init; }

    [JsonProperty("PartId")]
    public long? PartId { get; init; }

    /// <summary>
    /// Decimal keeps exact figures, and a missing value leaves 0.
    /// </summary>
    [JsonProperty("BalanceChange")]
    public decimal BalanceChange { get; init; }

    [JsonProperty("AvailableBalance")]
    public decimal AvailableBalance { get; init; }

    /// <summary>
    /// The user id and the person id are separate nullable fields, so either, both or neither may
    /// be set.
    /// </summary>
    [JsonProperty("PickingByUserId")]
    public long? PickingByUserId { get; init; }

    [JsonProperty("PickingByPersonId")]
    public long? PickingByPersonId { get; init; }

    [JsonProperty("DeliveredByUserId")]
    public long? DeliveredByUserId { get; init; }

    [JsonProperty("DeliveredByPersonId")]
    public long? DeliveredByPersonId { get; init; }

    [JsonProperty("WarehouseId")]
    public long WarehouseId { get; init; }

    /// <summary>
    /// Typed as object, so any JSON shape is accepted: objects arrive as JObject and arrays as
    /// JArray.
    /// </summary>
    [JsonProperty("StockBalanceChanges")]
    public object? StockBalanceChanges { get; init; }

    /// <summary>
    /// Kept as a raw number; nothing here maps it to named states.
    /// </summary>
    [JsonProperty("Status")]
    public long Status { get; init; }

    [JsonProperty("ClearingTimeStamp")]
    public DateTimeOffset? ClearingTimeStamp { get; init; }

    [JsonProperty("PickingTimeStamp")]
    public DateTimeOffset? PickingTimeStamp { get; init; }

    [JsonProperty("IsOriginalReceivingInspectionQuantity")]
    public bool IsOriginalReceivingInspectionQuantity { get; init; }

    [JsonProperty("Price")]
    public decimal? Price { get; init; }

    [JsonProperty("CanceledQuantity")]
    public decimal CanceledQuantity { get; init; }

    [JsonProperty("IsExportedToManagementAccounting")]
    public bool IsExportedToManagementAccounting { get; init; }

    [JsonProperty("CanceledTimestamp")]
    public DateTimeOffset? CanceledTimestamp { get; init; }

    [JsonProperty("UndoneTimestamp")]
    public DateTimeOffset? UndoneTimestamp { get; init; }

    [JsonProperty("ReservationId")]
    public long? ReservationId { get; init; }
}
