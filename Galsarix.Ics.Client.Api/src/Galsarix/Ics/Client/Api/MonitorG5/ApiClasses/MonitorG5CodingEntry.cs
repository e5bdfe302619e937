/*
 * Maps a coding entry's JSON fields onto init-only properties and prints them in record style.
 * ToString frames the base and own members that PrintMembers writes.
 */
using System.Text;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5CodingEntry : JsonRecord
{
	[JsonProperty("Id")] public long Id { get; init; }

	[JsonProperty("CodingEntryDescription")] public long? CodingEntryDescription { get; init; }

	/// <summary>
	/// Declared as object, so Json.NET keeps whatever JSON shape arrives, and printing relies on
	/// that value's own ToString text.
	/// </summary>
	[JsonProperty("AccountId")]
	public object AccountId { get; init; }

	[JsonProperty("Account")] public MonitorG5Account Account { get; init; }

	[JsonProperty("CodingEntryElements")]
	public object CodingEntryElements { get; init; }

	public override string ToString()
	{
		StringBuilder stringBuilder = new();
		stringBuilder.Append("MonitorG5CodingEntry");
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
		builder.Append(", CodingEntryDescription = ");
		// A null value appends nothing, leaving "CodingEntryDescription = " followed directly by
		// the next comma.
		builder.Append(CodingEntryDescription);
		builder.Append(", AccountId = ");
		builder.Append(AccountId);
		builder.Append(", Account = ");
		builder.Append((object) Account);
		builder.Append(", CodingEntryElements = ");
		builder.Append(CodingEntryElements);
		return true;
	}
}
