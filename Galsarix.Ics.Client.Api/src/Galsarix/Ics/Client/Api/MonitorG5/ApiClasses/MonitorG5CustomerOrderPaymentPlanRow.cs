using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    /// <summary>
    ///     DTO - Contains key values for a customer order's payment plan.
    /// </summary>
    public record MonitorG5CustomerOrderPaymentPlanRow : JsonRecord
    {
        /// <summary>
        ///     Unique id (DE-003415107). Needed for junction entity framework.
        /// </summary>
        [JsonProperty("Id")]
        public string Id { get; init; }

        /// <summary>
        ///     DE-003238764: Order Id: Document header Content the id of the order. Links to the order.
        /// </summary>
        [JsonProperty("CustomerOrderId")]
        public string CustomerOrderId { get; init; }

        /// <summary>
        ///     DE-003238765: Invoicing period {one off order 31st October 2022) Invoicing domain Invoicing period of an invoice.
        /// </summary>
        [JsonProperty("InvoicingPeriod")]
        public DateTimeOffset InvoicingPeriod { get; init; }

        /// <summary>
        ///     DE-001939941: VAT rate identifier
        /// </summary>
        [JsonProperty("VatRateId")]
        public long? VatRateId { get; init; }

        /// <summary>
        ///     DE-003238767: Amount {0,51} Invoicing domain Invoiced amount.
        /// </summary>
        [JsonProperty("Amount")]
        public decimal Amount { get; init; }

        /// <summary>
        ///     DE-003238768: Amount Currency Id {1} Invoicing domain Adjusting invoiced amount due to a change in the exchange
        ///     rate.
        /// </summary>
        [JsonProperty("AmountCurrencyId")]
        public long? AmountCurrencyId { get; init; }

        /// <summary>
        ///     DE-003238769: Amount In Company Currency {0,51} Invoicing domain Invoiced amount in company currency.
        /// </summary>
        [JsonProperty("AmountInCompanyCurrency")]
        public decimal AmountInCompanyCurrency { get; init; }

        /// <summary>
        ///     DE-003238770: Amount In Company CurrencyCurrencyId {1} Invoicing domain Adjusting invoiced amount in company
        ///     currency due to a change in the exchange rate.
        /// </summary>
        [JsonProperty("AmountInCompanyCurrencyCurrencyId")]
        public decimal AmountInCompanyCurrencyCurrencyId { get; init; }

        /// <summary>
        ///     DE-003415121: Reduced Amount in Company Currency
        /// </summary>
        [JsonProperty("ReducedAmountInCompanyCurrency")]
        public decimal? ReducedAmountInCompanyCurrency { get; init; }

        /// <summary>
        ///     DE-003415139: Reduced Amount in Company Currency Currency Id
        /// </summary>
        [JsonProperty("ReducedAmountInCompanyCurrencyCurrencyId")]
        public long? ReducedAmountInCompanyCurrencyCurrencyId { get; init; }

        /// <summary>
        ///     DE-003238771: Reset quantity? Boolean {No} Invoicing domain Flag indicating if the quantity is set to 0 after the
        ///     payment (meaning if the complete item/time has been send).
        /// </summary>
        [JsonProperty("IsReset")]
        public bool IsReset { get; init; }

        /// <summary>
        ///     DE-003238775: Coding entry CodingEntryId For comfortable analyzes labels like article number, customer no. or
        ///     associate codes (error code, cost drivers etc.) can be assigned accompanying a billing entry
        /// </summary>
        [JsonProperty("CodingEntryId")]
        public string CodingEntryId { get; init; }

        /// <summary>
        ///     DE-003238772: An indicator which type of partial invoicing was used in the corresponding invoice.
        /// </summary>
        [JsonProperty("PartialInvoiceType")]
        public MonitorG5PartialInvoiceType PartialInvoiceType { get; init; }

        /// <summary>
        ///     DE-003238774: Galsarix database id of article Article layer Additional item identifier in a customer group context.
        /// </summary>
        [JsonProperty("PartId")]
        public long? PartId { get; init; }

        /// <summary>
        ///     DE-003415194: This override description overrides the one from the order.
        /// </summary>
        [JsonProperty("OverrideDescription")]
        public string? OverrideDescription { get; init; }

        /// <summary>
        ///     DE-003238776: Fraction of total Decimal quantity {0,1} Invoicing domain Percentage of the total amount that has to
        ///     be invoiced.
        /// </summary>
        [JsonProperty("FractionOfTotal")]
        public double FractionOfTotal { get; init; }

        /// <summary>
        ///     DE-003416830: PaymentTermId
        /// </summary>
        [JsonProperty("PaymentTermId")]
        public long PaymentTermId { get; init; }

        /// <summary>
        ///     DE-003238777: Row sequence Number Order domain Position/ordering number of the payment contract in the schedule
        ///     relating to the order number.
        /// </summary>
        [JsonProperty("RowIndex")]
        public int? RowIndex { get; init; }
    }
}
