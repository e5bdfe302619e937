/*
 * Maps a VAT rate JSON object with an Id and a decimal Percentage onto a record. Its ToString and
 * PrintMembers write the base JsonRecord members first, then these two.
 */
using System.Text;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5VatRate : JsonRecord
{
    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("Percentage")]
    public decimal Percentage { get; init; }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("MonitorG5VatRate");
        builder.Append(" { ");
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // The comma is written only when the base reported output, so the list never starts with a
        // separator.
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("Id = ");
        builder.Append(Id.ToString());
        builder.Append(", Percentage = ");
        // decimal.ToString uses the current culture, so 25.5 may print as "25,5".
        builder.Append(Percentage.ToString());
        return true;
    }
}
