using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    /// <summary>
    ///     DTO - Customer order row of a Customer Order
    /// </summary>
    public record MonitorG5CustomerOrderRow : JsonRecord
    {
        /// <summary>
        ///     DE-004254800: Customer order row Id
        /// </summary>
        [JsonProperty("Id")]
        public long Id { get; init; }

        /// <summary>
        ///     Position of the Part in the document.
        ///     DE-005716963: Position
        /// </summary>
        [JsonProperty("Position")]
        public long? Position { get; init; }

        /// <summary>
        ///     DE-005716964: Order row type
        /// </summary>
        [JsonProperty("OrderRowType")]
        public MonitorG5OrderRowType OrderRowType { get; init; }

        /// <summary>
        ///     DE-005716966: Part Id
        /// </summary>
        [JsonProperty("PartId")]
        public long? PartId { get; init; }

        /// <summary>
        ///     DE-004254877: Part
        /// </summary>
        [JsonProperty("Part")]
        public MonitorG5Part? Part { get; init; }

        /// <summary>
        ///     Additional description for row.
        ///     DE-004254810: Additional row description
        /// </summary>
        [JsonProperty("AdditionalRowDescription")]
        public string? AdditionalRowDescription { get; init; }

        /// <summary>
        ///     DE-004254809: Free text
        /// </summary>
        [JsonProperty("FreeText")]
        public string? FreeText { get; init; }

        /// <summary>
        ///     DE-004254811: Price
        /// </summary>
        [JsonProperty("Price")]
        public decimal Price { get; init; }

        /// <summary>
        ///     DE-005345986: ShowFreeTextIn
        /// </summary>
        [JsonProperty("ShowFreeTextIn")]
        public int ShowFreeTextIn { get; init; }

        /// <summary>
        ///     DE-005716968: Row index
        /// </summary>
        [JsonProperty("RowIndex")]
        public int RowIndex { get; init; }
    }
}
