/*
 * Holds one customer order as exchanged in JSON, with each property bound to a field by an
 * explicit JsonProperty name, so Newtonsoft.Json can fill it through the init-only setters. The
 * record has no logic of its own. Nested order rows, comments, payment term and communication
 * addresses come in as their own record types, while many other fields are typed object and keep
 * whatever shape the JSON gave them. Value-typed properties that are missing from the JSON keep
 * their defaults: 0, false or DateTimeOffset.MinValue.
 */
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;
using System;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
  /// <summary>
  /// As a record it gets value equality and with-expressions, so a changed copy is made with `order
  /// with { OrderNumber = ... }` rather than by setting properties after construction.
  /// </summary>
  public record MonitorG5CustomerOrder : JsonRecord
  {
    /// <summary>
    /// The explicit JSON names mean a C# property can be renamed without changing the wire format,
    /// but changing the attribute string breaks the mapping for that field.
    /// </summary>
    [JsonProperty("Id")]
    public long Id { get; init; }
    /// <summary>
    /// The id and the nested PaymentTerm object are read separately, and nothing here keeps them
    /// consistent. One may be set while the other is null, and both may name different terms.
    /// </summary>
    [JsonProperty("PaymentTermId")]
    public long? PaymentTermId { get; init; }
    [JsonProperty("PaymentTerm")]
    public MonitorG5PaymentTerm PaymentTerm { get; init; }
    [JsonProperty("PaymentTermDescription")]
    public string PaymentTermDescription { get; init; }
    /// <summary>
    /// Being nullable, this distinguishes a JSON null or a missing field (null) from an explicit 0.
    /// The same holds for the other long? and int? properties.
    /// </summary>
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
    /// <summary>
    /// This is a plain int, so a JSON null here makes Newtonsoft.Json throw during deserialization
    /// instead of yielding a default. The same applies to every other non-nullable value-typed
    /// property.
    /// </summary>
    [JsonProperty("ShipmentPayer")]
    public int ShipmentPayer { get; init; }
    [JsonProperty("BusinessContactOrderNumber")]
    public string BusinessContactOrderNumber { get; init; }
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
    /// <summary>
    /// CurrencyId, VatGroupId and WarehouseId are non-nullable, so an order read without them
    /// carries 0, which the code cannot tell apart from an id that really is 0.
    /// </summary>
    [JsonProperty("CurrencyId")]
    public long CurrencyId { get; init; }
    [JsonProperty("VatGroupId")]
    public long VatGroupId { get; init; }
    [JsonProperty("WarehouseId")]
    public long WarehouseId { get; init; }
    [JsonProperty("Priority")]
    public int Priority { get; init; }
    [JsonProperty("ProjectId")]
    public long? ProjectId { get; init; }
    [JsonProperty("SendMethod")]
    public int SendMethod { get; init; }
    [JsonProperty("InvoicePrintoutMethod")]
    public int InvoicePrintoutMethod { get; init; }
    [JsonProperty("InternalCommentId")]
    public long? InternalCommentId { get; init; }
    [JsonProperty("InternalComment")]
    public MonitorG5Comment InternalComment { get; init; }
    [JsonProperty("ExternalCommentId")]
    public long? ExternalCommentId { get; init; }
    [JsonProperty("ExternalComment")]
    public MonitorG5Comment ExternalComment { get; init; }
    [JsonProperty("TransportTime")]
    public int? TransportTime { get; init; }
    [JsonProperty("LifeCycleState")]
    public int LifeCycleState { get; init; }
    [JsonProperty("Version")]
    public long Version { get; init; }
    [JsonProperty("UseForwardRate")]
    public bool UseForwardRate { get; init; }
    /// <summary>
    /// ExchangeRate and both order amounts are stored as received. OrderAmountInCompanyCurrency is
    /// not derived from OrderAmount and ExchangeRate here, so the three values can disagree.
    /// </summary>
    [JsonProperty("ExchangeRate")]
    public decimal ExchangeRate { get; init; }
    [JsonProperty("OrderAmount")]
    public decimal OrderAmount { get; init; }
    [JsonProperty("OrderAmountInCompanyCurrency")]
    public decimal OrderAmountInCompanyCurrency { get; init; }
    [JsonProperty("CustomerId")]
    public long CustomerId { get; init; }
    [JsonProperty("InvoiceCustomerId")]
    public long InvoiceCustomerId { get; init; }
    [JsonProperty("OrderNumber")]
    public string OrderNumber { get; init; }
    /// <summary>
    /// DateTimeOffset keeps the offset sent in the JSON. For example, "2020-01-01T10:00:00+02:00"
    /// stays at +02:00 and is not converted to local time.
    /// </summary>
    [JsonProperty("OrderDate")]
    public DateTimeOffset OrderDate { get; init; }
    /// <summary>
    /// A null or missing Rows field leaves this array null, not empty. Record equality compares
    /// arrays by reference, so two orders with identical row contents are unequal unless they share
    /// the same array instance.
    /// </summary>
    [JsonProperty("Rows")]
    public MonitorG5CustomerOrderRow[] Rows { get; init; }
    /// <summary>
    /// Typed object, this receives a JSON primitive as a boxed value such as long, double, string
    /// or bool, and a JSON object or array as a JToken. Callers must check the runtime type before
    /// using it.
    /// </summary>
    [JsonProperty("SellerId")]
    public object SellerId { get; init; }
    [JsonProperty("ShowPriceInAcknowledgement")]
    public bool ShowPriceInAcknowledgement { get; init; }
    [JsonProperty("ShowTotalInAcknowledgement")]
    public bool ShowTotalInAcknowledgement { get; init; }
    [JsonProperty("ThirdPartyTrading")]
    public bool ThirdPartyTrading { get; init; }
    [JsonProperty("DeliveryInstruction")]
    public object DeliveryInstruction { get; init; }
    [JsonProperty("ActiveDeliveryAddressCustomerId")]
    public object ActiveDeliveryAddressCustomerId { get; init; }
    [JsonProperty("ActiveDeliveryAddressSupplierId")]
    public object ActiveDeliveryAddressSupplierId { get; init; }
    [JsonProperty("ActiveDeliveryAddressCompanyId")]
    public object ActiveDeliveryAddressCompanyId { get; init; }
    [JsonProperty("SourceOfAlternativeDeliveryAddresses")]
    public long SourceOfAlternativeDeliveryAddresses { get; init; }
    [JsonProperty("IsCredit")]
    public bool IsCredit { get; init; }
    [JsonProperty("InvoiceType")]
    public long InvoiceType { get; init; }
    [JsonProperty("PaymentMethodId")]
    public object PaymentMethodId { get; init; }
    [JsonProperty("PaymentMethod")]
    public object PaymentMethod { get; init; }
    /// <summary>
    /// When the field is absent this stays DateTimeOffset.MinValue. That value differs from "never
    /// printed" only by convention, because the type cannot hold null.
    /// </summary>
    [JsonProperty("PrintoutTimeStamp")]
    public DateTimeOffset PrintoutTimeStamp { get; init; }
    [JsonProperty("ConsigneeReferenceId")]
    public object ConsigneeReferenceId { get; init; }
    [JsonProperty("ConsigneeReference")]
    public object ConsigneeReference { get; init; }
    [JsonProperty("PrintoutBy")]
    public object PrintoutBy { get; init; }
    [JsonProperty("Preliminary")]
    public bool Preliminary { get; init; }
    /// <summary>
    /// Although the name suggests text, this is object like the other untyped fields, so a string
    /// value arrives boxed and needs a cast.
    /// </summary>
    [JsonProperty("ConsigneeReferenceName")]
    public object ConsigneeReferenceName { get; init; }
    [JsonProperty("DestinationForDeliveryTerm")]
    public object DestinationForDeliveryTerm { get; init; }
    [JsonProperty("CustomerAccountGroupId")]
    public object CustomerAccountGroupId { get; init; }
    [JsonProperty("SupplierAccountGroupId")]
    public object SupplierAccountGroupId { get; init; }
    [JsonProperty("DeliveryAddressId")]
    public object DeliveryAddressId { get; init; }
    [JsonProperty("DeliveryAddress")]
    public object DeliveryAddress { get; init; }
    [JsonProperty("MailingAddressId")]
    public object MailingAddressId { get; init; }
    [JsonProperty("MailingAddress")]
    public object MailingAddress { get; init; }
    [JsonProperty("InvoiceAddressId")]
    public object InvoiceAddressId { get; init; }
    [JsonProperty("InvoiceAddress")]
    public object InvoiceAddress { get; init; }
    [JsonProperty("InvoiceStatusPending")]
    public bool InvoiceStatusPending { get; init; }
    [JsonProperty("IsPartOfComprehensiveInvoice")]
    public bool IsPartOfComprehensiveInvoice { get; init; }
    [JsonProperty("ComprehensiveInvoiceGroupingMode")]
    public long ComprehensiveInvoiceGroupingMode { get; init; }
    [JsonProperty("HasInvoicingCharge")]
    public bool HasInvoicingCharge { get; init; }
    [JsonProperty("GoodsAddressNumber")]
    public object GoodsAddressNumber { get; init; }
    [JsonProperty("VatNumber")]
    public string VatNumber { get; init; }
    [JsonProperty("Dock")]
    public object Dock { get; init; }
    [JsonProperty("FromQuoteNumber")]
    public object FromQuoteNumber { get; init; }
    [JsonProperty("Status")]
    public long Status { get; init; }
    /// <summary>
    /// Like Rows, this array is null when absent and compares by reference under record equality.
    /// </summary>
    [JsonProperty("CommunicationAddresses")]
    public MonitorG5CommunicationAddress[] CommunicationAddresses { get; init; }
    [JsonProperty("PrintProformaInvoiceVia")]
    public long PrintProformaInvoiceVia { get; init; }
    [JsonProperty("OrderTypeId")]
    public object OrderTypeId { get; init; }
    [JsonProperty("OrderType")]
    public object OrderType { get; init; }
    [JsonProperty("IsStockOrder")]
    public bool IsStockOrder { get; init; }
    [JsonProperty("ExcludeFromEdi")]
    public bool ExcludeFromEdi { get; init; }
    [JsonProperty("IncludeInDeliveryAnalysis")]
    public object IncludeInDeliveryAnalysis { get; init; }
    [JsonProperty("PartialDeliveryType")]
    public long PartialDeliveryType { get; init; }
    /// <summary>
    /// DeliveryHorizon is non-nullable, so a JSON null throws and a missing field yields
    /// DateTimeOffset.MinValue.
    /// </summary>
    [JsonProperty("DeliveryHorizon")]
    public DateTimeOffset DeliveryHorizon { get; init; }
    [JsonProperty("DeliveryNoteNumberWhenDeliveryPlanning")]
    public bool DeliveryNoteNumberWhenDeliveryPlanning { get; init; }
    [JsonProperty("AftermarketProductRecordId")]
    public object AftermarketProductRecordId { get; init; }
    [JsonProperty("PurchaseOrderId")]
    public object PurchaseOrderId { get; init; }
    [JsonProperty("PurchaseOrder")]
    public object PurchaseOrder { get; init; }
    [JsonProperty("PaymentPlanTemplateId")]
    public object PaymentPlanTemplateId { get; init; }
    [JsonProperty("PaymentPlanTemplate")]
    public object PaymentPlanTemplate { get; init; }
    [JsonProperty("UnpaidAdvanceWarningType")]
    public long UnpaidAdvanceWarningType { get; init; }
    [JsonProperty("CreatedFrom")]
    public long CreatedFrom { get; init; }
    [JsonProperty("ShippingInformationId")]
    public object ShippingInformationId { get; init; }
    [JsonProperty("ShippingInformationRows")]
    public object ShippingInformationRows { get; init; }
    [JsonProperty("ExcludeFromPaymentPlanReconciliation")]
    public bool ExcludeFromPaymentPlanReconciliation { get; init; }
    [JsonProperty("ResetPaymentPlanDifferenceAmount")]
    public object ResetPaymentPlanDifferenceAmount { get; init; }
    [JsonProperty("ResetPaymentPlanDifferenceAmountCurrencyId")]
    public object ResetPaymentPlanDifferenceAmountCurrencyId { get; init; }
    [JsonProperty("ResetPaymentPlanDifferenceAmountCurrency")]
    public object ResetPaymentPlanDifferenceAmountCurrency { get; init; }
    [JsonProperty("TransferStatus")]
    public long TransferStatus { get; init; }
    [JsonProperty("CreatedInCompanyWithRole")]
    public object CreatedInCompanyWithRole { get; init; }
    [JsonProperty("AccountGroupId")]
    public long AccountGroupId { get; init; }
    [JsonProperty("AccountGroup")]
    public object AccountGroup { get; init; }
    /// <summary>
    /// CategoryString is passed through as raw text, and nothing in this record parses or validates
    /// it.
    /// </summary>
    [JsonProperty("CategoryString")]
    public string CategoryString { get; init; }
    /// <summary>
    /// As the last mapped field, this shows that any JSON property without a matching JsonProperty
    /// name here is dropped on read, unless the base record or the serializer settings capture
    /// extra data.
    /// </summary>
    [JsonProperty("CurrencyExchangeTypeId")]
    public long CurrencyExchangeTypeId { get; init; }
  }
}
