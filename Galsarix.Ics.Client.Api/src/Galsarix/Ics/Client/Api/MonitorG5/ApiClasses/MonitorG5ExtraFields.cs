/*
 * Holds one extra-field entry read from MonitorG5 JSON, keyed by a GUID ParentClass and a numeric
 * ParentId. Its value is spread across several typed slots. Each property maps to the JSON key of
 * the same name through its JsonProperty attribute, and the init-only setters fix the values once
 * the record is deserialized.
 */
using System;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
    public record MonitorG5ExtraFields : JsonRecord
    {
        [JsonProperty(PropertyName = "Id")]
        public long Id { get; init; }

        [JsonProperty(PropertyName = "ParentClass")]
        public Guid ParentClass { get; init; }

        [JsonProperty(PropertyName = "ParentId")]
        public long ParentId { get; init; }

        [JsonProperty(PropertyName = "Identifier")]
        public string Identifier { get; init; }

        [JsonProperty(PropertyName = "Type")]
        public long Type { get; init; }

        [JsonProperty(PropertyName = "StringValue")]
        public string StringValue { get; init; }

        /// <summary>
        /// The value slots are nullable, so a key that is absent or null in the JSON stays null
        /// here rather than turning into 0 or a default date.
        /// </summary>
        [JsonProperty(PropertyName = "IntegerValue")]
        public int? IntegerValue { get; init; }

        [JsonProperty(PropertyName = "DecimalValue")]
        public decimal? DecimalValue { get; init; }

        /// <summary>
        /// Although named for a date, this is a DateTimeOffset like DateTimeValue, so it carries a
        /// time and an offset alongside the date.
        /// </summary>
        [JsonProperty(PropertyName = "DateOnlyValue")]
        public DateTimeOffset? DateOnlyValue { get; init; }

        [JsonProperty(PropertyName = "DateTimeValue")]
        public DateTimeOffset? DateTimeValue { get; init; }

        /// <summary>
        /// These four option properties are typed as object and accept any JSON shape, whether a
        /// single value, an object or an array, so readers must inspect the runtime type before
        /// use.
        /// </summary>
        [JsonProperty(PropertyName = "SelectedOptionId")]
        public object SelectedOptionId { get; init; }

        [JsonProperty(PropertyName = "SelectedOption")]
        public object SelectedOption { get; init; }

        [JsonProperty(PropertyName = "SelectedOptionIds")]
        public object SelectedOptionIds { get; init; }

        [JsonProperty(PropertyName = "SelectedOptions")]
        public object SelectedOptions { get; init; }

        [JsonProperty(PropertyName = "CommentId")]
        public long? CommentId { get; init; }

        /// <summary>
        /// Like the option slots, Comment is untyped, while CommentId is a nullable long that stays
        /// null when the key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "Comment")]
        public object Comment { get; init; }
    }
}
