using System;
using Galsarix.Ics.Library.Json;
using Newtonsoft.Json;
using System.Text;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
  /// <summary>
  /// A revision of a part.
  /// </summary>
  /// <remarks>
  /// Matches the API object <c>MonitorG5Revision</c>. Do not use other JSON parsing tools -- either use the <see cref="ObjectParser" />
  /// and <see cref="Properties"/> classes, or use Newtonsoft.Json to deserialize an instance of this type.
  /// </remarks>
  public record MonitorG5Revision : JsonRecord
  {
    /// <summary>
    /// Fields are readonly and set only by init accessors, so a changed revision has to be made
    /// with a with-expression, which goes through the copy constructor.
    /// </summary>
    private readonly long revisionId;

    /// <summary>
    /// Gets the revision's database ID.
    /// </summary>
    [JsonProperty(PropertyName = "Id")]
    public long Id { get { return revisionId; } init { this.revisionId = value; } }

    private readonly string? revisionNumber;

    /// <summary>
    /// Gets the revision's number/identifier.
    /// </summary>
    [JsonProperty(PropertyName = "Number")]
    public string? Number { get { return revisionNumber; } init { this.revisionNumber = value; } }

    /// <summary>
    /// Compared with == in Equals, DateTimeOffset values match on the UTC instant, so the same
    /// moment in two offsets counts as equal while keeping a different printed text.
    /// </summary>
    private readonly DateTimeOffset? date;

    /// <summary>
    /// Gets the revision's "valid from" date.
    /// </summary>
    [JsonProperty(PropertyName = "ValidFrom")]
    public DateTimeOffset? ValidFrom { get { return date; } init { this.date = value; } }

    private readonly long? commentId;

    /// <summary>
    /// Gets the database ID of this revision's comment.
    /// </summary>
    [JsonProperty(PropertyName = "CommentId")]
    public long? CommentId { get { return commentId; } init { this.commentId = value; } }

    private readonly MonitorG5Comment? comment;

    /// <summary>
    /// Gets the embedded comment information for this revision. Default value is null.
    /// </summary>
    [JsonProperty(PropertyName = "Comment")]
    public MonitorG5Comment? Comment { get { return this.comment; } init { this.comment = value; } }

    private readonly long partId;

    /// <summary>
    /// Gets the part's database ID.
    /// </summary>
    [JsonProperty(PropertyName = "PartId")]
    public long PartId { get { return partId; } init { this.partId = value; } }

    /// <inheritdoc />
    public override string ToString()
    {
      var sb = new StringBuilder();
      sb.Append("MonitorG5Revision");
      sb.Append(" { ");
      if (PrintMembers(sb))
        sb.Append(' ');
      sb.Append('}');
      return sb.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers(StringBuilder builder)
    {
      // The base record's members come first, and the comma is added only if the base wrote
      // something.
      if (base.PrintMembers(builder))
        builder.Append(", ");
      builder.Append("Id = ");
      builder.Append(Id.ToString());
      builder.Append(", Number = ");
      builder.Append(this.Number);
      builder.Append(", ValidFrom = ");
      // An empty ValidFrom prints nothing after "ValidFrom = "; a set value uses the current
      // culture's date format, so the text differs between machines.
      builder.Append(this.ValidFrom.ToString());
      builder.Append(", CommentId = ");
      builder.Append(this.CommentId.ToString());
      builder.Append(", Comment = ");
      builder.Append(this.Comment);
      builder.Append(", PartId = ");
      builder.Append(this.PartId.ToString());
      return true;
    }

    /// <inheritdoc />
    public override int GetHashCode( ) => (((((base.GetHashCode() * -1521134295 + revisionId.GetHashCode()) * -1521134295 + (revisionNumber == null ? 0 : revisionNumber.GetHashCode())) * -1521134295 + (date == null ? 0 : date.GetHashCode())) * -1521134295 + (commentId == null ? 0 : commentId.GetHashCode())) * -1521134295 + (comment == null ? 0 : comment.GetHashCode())) * -1521134295 + partId.GetHashCode();
    /// <inheritdoc />
    public virtual bool Equals( MonitorG5Revision? other ) => ReferenceEquals( this, other ) || (base.Equals( other ) && revisionId == other.revisionId && revisionNumber == other.revisionNumber && date == other.date && commentId == other.commentId && comment == other.comment && partId == other.partId);
    /// <inheritdoc />
    protected MonitorG5Revision( MonitorG5Revision original ) : base( original )
    {
      // Every field has to be copied; one left out would reset to its default in each
      // with-expression copy.
      this.revisionId = original.revisionId;
      this.revisionNumber = original.revisionNumber;
      this.date = original.date;
      this.commentId = original.commentId;
      // The comment reference is shared between the original and the copy, not duplicated.
      this.comment = original.comment;
      this.partId = original.partId;
    }
    /// <inheritdoc />
    public MonitorG5Revision()
    {
    }
  }
}
