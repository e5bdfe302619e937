/*
 * Holds one business contact reference read from or written to JSON, with each property tied to a
 * fixed key through JsonProperty, and gives it a record-style text form. ToString wraps the output
 * of PrintMembers in the type name and braces. PrintMembers first lets the JsonRecord base write
 * its own members, and adds a comma only when the base reports that it wrote something.
 */
using System.Text;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public record MonitorG5BusinessContactReference : JsonRecord
{
	/// <summary>
	/// Bound to the lowercase key "id", unlike the capitalised keys of the other properties; a
	/// missing key leaves it at 0.
	/// </summary>
	[JsonProperty("id")] public long Id { get; init; }

	[JsonProperty("ExtraInformation1")] public string ExtraInformation1 { get; init; }

	[JsonProperty("ExtraInformation2")] public string ExtraInformation2 { get; init; }

	[JsonProperty("ExtraInformation3")] public string ExtraInformation3 { get; init; }

	[JsonProperty("Category")] public string Category { get; init; }

	[JsonProperty("Note")] public string Note { get; init; }

	/// <summary>
	/// Nullable, so an absent comment reference stays null instead of becoming 0.
	/// </summary>
	[JsonProperty("CommentId")] public long? CommentId { get; init; }

	[JsonProperty("Comment")] public string Comment { get; init; }

	[JsonProperty("CellPhoneNumber")] public string CellPhoneNumber { get; init; }

	[JsonProperty("PhoneNumber")] public string PhoneNumber { get; init; }

	[JsonProperty("EmailAddress")] public string EmailAddress { get; init; }

	[JsonProperty("FaxNumber")] public string FaxNumber { get; init; }

	public override string ToString()
	{
		StringBuilder stringBuilder = new();
		stringBuilder.Append("MonitorG5BusinessContactReference");
		stringBuilder.Append(" { ");
		// PrintMembers here always returns true, so the space before the closing brace is always
		// added, giving for example "MonitorG5BusinessContactReference { Id = 5, ... }".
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
		builder.Append(", ExtraInformation1 = ");
		// A null string appends nothing, so an absent value shows as an empty gap such as
		// "ExtraInformation1 = ,".
		builder.Append((object) ExtraInformation1);
		builder.Append(", ExtraInformation2 = ");
		builder.Append((object) ExtraInformation2);
		builder.Append(", ExtraInformation3 = ");
		builder.Append((object) ExtraInformation3);
		builder.Append(", Category = ");
		builder.Append((object) Category);
		builder.Append(", Note = ");
		builder.Append((object) Note);
		builder.Append(", CommentId = ");
		builder.Append(CommentId);
		builder.Append(", Comment = ");
		builder.Append((object) Comment);
		builder.Append(", CellPhoneNumber = ");
		builder.Append((object) CellPhoneNumber);
		builder.Append(", PhoneNumber = ");
		builder.Append((object) PhoneNumber);
		builder.Append(", EmailAddress = ");
		builder.Append((object) EmailAddress);
		builder.Append(", FaxNumber = ");
		builder.Append((object) FaxNumber);
		return true;
	}
}
