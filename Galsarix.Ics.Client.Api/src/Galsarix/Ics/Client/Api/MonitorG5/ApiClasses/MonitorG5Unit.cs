/*
 * Maps a unit JSON object onto a record whose four properties bind to same-named JSON keys through
 * Newtonsoft attributes. ToString builds the text by calling PrintMembers, which lets the
 * JsonRecord base write its members first.
 */
using System.Text;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5Unit : JsonRecord
{
    [JsonProperty("Id")]
    public long Id { get; init; }

    [JsonProperty("Code")]
    public string? Code { get; init; }

    [JsonProperty("Description")]
    public string? Description { get; init; }

    [JsonProperty("Number")]
    public long Number { get; init; }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append("MonitorG5Unit");
        builder.Append(" { ");
        // The space before the closing brace is added only when members were written, and this
        // PrintMembers always returns true.
        if (PrintMembers(builder))
            builder.Append(' ');
        builder.Append('}');
        return builder.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // A comma follows the base output only if the base reports writing something, so no
        // separator leads the list.
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("Id = ");
        builder.Append(Id.ToString());
        builder.Append(", Code = ");
        // A null Code or Description appends nothing, giving "Code = , Description = ".
        builder.Append(Code);
        builder.Append(", Description = ");
        builder.Append(Description);
        builder.Append(", Number = ");
        builder.Append(Number.ToString());
        return true;
    }
}
