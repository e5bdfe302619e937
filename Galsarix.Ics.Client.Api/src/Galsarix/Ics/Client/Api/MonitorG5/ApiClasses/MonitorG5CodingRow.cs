/*
 * Maps a coding row's JSON fields, including its entry id and an untyped entry, and renders them
 * through the same ToString and PrintMembers pair as the other records.
 */
using System.Text;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5CodingRow : JsonRecord
{
	[JsonProperty("Id")] public long Id { get; init; }

	[JsonProperty("CodingEntryId")] public long CodingEntryId { get; init; }

	/// <summary>
	/// Untyped, so its printed text is whatever ToString the deserialized value gives, and null
	/// prints nothing.
	/// </summary>
	[JsonProperty("CodingEntry")]
	public object CodingEntry { get; init; }

	/// <summary>
	/// A missing key leaves this at 0, which cannot be told apart from an explicit 0.
	/// </summary>
	[JsonProperty("Type")] public int Type { get; init; }

	public override string ToString()
	{
		StringBuilder stringBuilder = new();
		stringBuilder.Append("MonitorG5CodingRow");
		stringBuilder.Append(" { ");
		if (PrintMembers(stringBuilder))
		{
			stringBuilder.Append(' ');
		}

		stringBuilder.Append('}');
		return stringBuilder.ToString();
	}

	protected override bool PrintMembers(StringBuilder builder)
	{
		if (base.PrintMembers(builder))
		{
			builder.Append(", ");
		}

		builder.Append("Id = ");
		builder.Append(Id);
		builder.Append(", CodingEntryId = ");
		builder.Append(CodingEntryId);
		builder.Append(", CodingEntry = ");
		builder.Append(CodingEntry);
		builder.Append(", Type = ");
		builder.Append(Type);
		return true;
	}
}
