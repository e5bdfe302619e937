#pragma warning disable CS1591
#pragma warning disable CA1716

using System;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

/// <summary>
/// Record equality compares every property by value, but the DeliveryRows array and the untyped
/// AccountGroup are compared by reference, so two invoices parsed from identical JSON are not equal
/// when they hold those values.
/// </summary>
public record MonitorG5CustomerOrderInvoice : JsonRecord
{
    /// <summary>
    /// Non-nullable numeric and bool properties such as this one keep their default of 0 or false
    /// when the key is missing from the JSON, so a zero cannot be told apart from an absent value.
    /// </summary>
    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("Status")]
    public int Status { get; init; }

    [JsonProperty("DeliveryNoteNumber")]
    public string DeliveryNoteNumber { get; init; }

    [JsonProperty("DeliveryIndex")]
    public long DeliveryIndex { get; init; }

    [JsonProperty("OrderDeliveryNumber")]
    public string OrderDeliveryNumber { get; init; }

    /// <summary>
    /// Nullable ids like this one stay null when the key is missing, which keeps "no picking list"
    /// distinct from an id of 0.
    /// </summary>
    [JsonProperty("PickingListId")]
    public long? PickingListId { get; init; }

    [JsonProperty("WarehouseId")]
    public long WarehouseId { get; init; }

    [JsonProperty("Version")]
    public int Version { get; init; }

    [JsonProperty("ActiveDeliveryAddressCustomerId")]
    public long? ActiveDeliveryAddressCustomerId { get; init; }

    [JsonProperty("ActiveDeliveryAddressSupplierId")]
    public long? ActiveDeliveryAddressSupplierId { get; init; }

    [JsonProperty("ActiveDeliveryAddressCompanyId")]
    public long? ActiveDeliveryAddressCompanyId { get; init; }

    /// <summary>
    /// Coded settings such as this are kept as raw integers; nothing in this record maps them to
    /// names or checks their range.
    /// </summary>
    [JsonProperty("SourceOfAlternativeDeliveryAddresses")]
    public int SourceOfAlternativeDeliveryAddresses { get; init; }

    [JsonProperty("ConsigneeReferenceId")]
    public long? ConsigneeReferenceId { get; init; }

    /// <summary>
    /// The id above and this nested object are filled independently from their own keys; nothing
    /// here makes them agree, and the object is null when the payload omits it.
    /// </summary>
    [JsonProperty("ConsigneeReference")]
    public MonitorG5BusinessContactReference ConsigneeReference { get; init; }

    [JsonProperty("ProformaStatus")]
    public int ProformaStatus { get; init; }

    [JsonProperty("ProjectId")]
    public long? ProjectId { get; init; }

    [JsonProperty("DeliveryAddressId")]
    public long? DeliveryAddressId { get; init; }

    /// <summary>
    /// DeliveryAddressId and this nested address are read separately, so either may be present
    /// without the other.
    /// </summary>
    [JsonProperty("DeliveryAddress")]
    public MonitorG5Address DeliveryAddress { get; init; }

    [JsonProperty("InvoiceAddressId")]
    public long? InvoiceAddressId { get; init; }

    [JsonProperty("InvoiceAddress")]
    public MonitorG5Address InvoiceAddress { get; init; }

    [JsonProperty("OurReferenceId")]
    public long? OurReferenceId { get; init; }

    [JsonProperty("OurReferenceName")]
    public string OurReferenceName { get; init; }

    [JsonProperty("BusinessContactReferenceId")]
    public long? BusinessContactReferenceId { get; init; }

    [JsonProperty("BusinessContactReferenceName")]
    public string BusinessContactReferenceName { get; init; }

    [JsonProperty("GoodsLabel")]
    public string GoodsLabel { get; init; }

    [JsonProperty("InvoiceStatusPending")]
    public bool InvoiceStatusPending { get; init; }

    [JsonProperty("IsPartOfComprehensiveInvoice")]
    public bool IsPartOfComprehensiveInvoice { get; init; }

    [JsonProperty("ComprehensiveInvoiceGroupingMode")]
    public int ComprehensiveInvoiceGroupingMode { get; init; }

    [JsonProperty("HasInvoicingCharge")]
    public bool HasInvoicingCharge { get; init; }

    [JsonProperty("IsFreeDeliveryMonth")]
    public bool IsFreeDeliveryMonth { get; init; }

    [JsonProperty("GoodsAddressNumber")]
    public string GoodsAddressNumber { get; init; }

    [JsonProperty("VatNumber")]
    public string VatNumber { get; init; }

    [JsonProperty("Dock")]
    public string Dock { get; init; }

    [JsonProperty("DeliveryInstruction")]
    public string DeliveryInstruction { get; init; }

    [JsonProperty("InvoicePrintoutMethod")]
    public int? InvoicePrintoutMethod { get; init; }

    [JsonProperty("PrintProformaInvoiceVia")]
    public int? PrintProformaInvoiceVia { get; init; }

    [JsonProperty("EInvoiceExportMode")]
    public int? EInvoiceExportMode { get; init; }

    [JsonProperty("Priority")]
    public int Priority { get; init; }

    [JsonProperty("DirectlyRegistered")]
    public bool DirectlyRegistered { get; init; }

    /// <summary>
    /// Newtonsoft.Json reads an enum from either its numeric value or its name by default, and the
    /// nullable type lets a missing or null value stay null.
    /// </summary>
    [JsonProperty("PartialInvoiceType")]
    public MonitorG5PartialInvoiceType? PartialInvoiceType { get; init; }

    [JsonProperty("FormReportConfigurationId")]
    public long? FormReportConfigurationId { get; init; }

    /// <summary>
    /// Null when the delivery note date is absent from the payload.
    /// </summary>
    [JsonProperty("DeliveryNoteCreationDate")]
    public DateTimeOffset? DeliveryNoteCreationDate { get; init; }

    [JsonProperty("ExcludeFromEdi")]
    public bool ExcludeFromEdi { get; init; }

    [JsonProperty("SellerId")]
    public long? SellerId { get; init; }

    [JsonProperty("ShippingInformationId")]
    public long? ShippingInformationId { get; init; }

    [JsonProperty("ProformaNumber")]
    public long? ProformaNumber { get; init; }

    [JsonProperty("ProformaDate")]
    public DateTimeOffset? ProformaDate { get; init; }

    [JsonProperty("DestinationForDeliveryTerm")]
    public string DestinationForDeliveryTerm { get; init; }

    [JsonProperty("CandidateDebitInvoiceId")]
    public long? CandidateDebitInvoiceId { get; init; }

    [JsonProperty("ConsigneeReferenceName")]
    public string ConsigneeReferenceName { get; init; }

    [JsonProperty("LedgerId")]
    public long? LedgerId { get; init; }

    [JsonProperty("BusinessContactOrderId")]
    public long BusinessContactOrderId { get; init; }

    [JsonProperty("InvoiceBusinessContactId")]
    public long InvoiceBusinessContactId { get; init; }

    [JsonProperty("AccountGroupId")]
    public long AccountGroupId { get; init; }

    /// <summary>
    /// Declared as object, so Newtonsoft.Json fills it with a JObject, JArray or plain value
    /// depending on the JSON token, and callers must inspect the runtime type before using it.
    /// </summary>
    [JsonProperty("AccountGroup")]
    public object AccountGroup { get; init; }

    [JsonProperty("VatGroupId")]
    public long VatGroupId { get; init; }

    [JsonProperty("PaymentTermId")]
    public long? PaymentTermId { get; init; }

    /// <summary>
    /// Nested payment term details, read independently of PaymentTermId and PaymentTermDescription.
    /// </summary>
    [JsonProperty("PaymentTerm")]
    public MonitorG5PaymentTerm PaymentTerm { get; init; }

    [JsonProperty("PaymentTermDescription")]
    public string PaymentTermDescription { get; init; }

    [JsonProperty("GracePeriodInDays")]
    public int? GracePeriodInDays { get; init; }

    [JsonProperty("DeliveryMethodId")]
    public long? DeliveryMethodId { get; init; }

    [JsonProperty("DeliveryTermId")]
    public long? DeliveryTermId { get; init; }

    [JsonProperty("DeliveryTermDescription")]
    public string DeliveryTermDescription { get; init; }

    [JsonProperty("DeliveryMethodDescription")]
    public string DeliveryMethodDescription { get; init; }

    [JsonProperty("ShipmentPayer")]
    public long ShipmentPayer { get; init; }

    /// <summary>
    /// Null rather than empty when the payload has no DeliveryRows key, so callers should check for
    /// null before iterating.
    /// </summary>
    [JsonProperty("DeliveryRows")]
    public MonitorG5CustomerOrderDeliveryRow[] DeliveryRows { get; init; }

    /// <summary>
    /// Kept as a raw number rather than an enum, so unknown values pass through unchanged.
    /// </summary>
    [JsonProperty("InvoiceType")]
    public long InvoiceType { get; init; }
}
