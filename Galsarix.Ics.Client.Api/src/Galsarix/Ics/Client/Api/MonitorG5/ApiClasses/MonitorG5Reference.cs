using System;
using System.Text;
using Newtonsoft.Json;
using Galsarix.Ics.Library.Json;

namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses
{
  /// <summary>
  /// A reference to a job or other external party within 10x10 MonitorG5.
  /// </summary>
  /// <remarks>
  /// Matches the API object <c>MonitorG5Reference</c>. Do not use other JSON parsing tools -- either use the ObjectParser and Properties classes,
  /// or use Newtonsoft.Json to deserialize an instance of this type.
  /// </remarks>
  public record MonitorG5Reference : JsonRecord
  {
    /// <summary>
    /// Backing fields are readonly and set only through init accessors, so an instance never
    /// changes after construction; use a with-expression to get a changed copy.
    /// </summary>
    private readonly long referenceId;

    /// <summary>
    /// The native database ID for this reference.
    /// </summary>
    [JsonProperty( PropertyName = "Id" )]
    public long Id { get { return referenceId; } init { referenceId = value; } }

    private readonly string? referenceName;

    /// <summary>
    /// The name of the reference.
    /// If this reference represents a company it will be the nick name.
    /// </summary>
    [JsonProperty( PropertyName = "Name" )]
    public string? Name { get { return referenceName; } init { referenceName = value; } }

    /// <summary>
    /// Each field added must also be added to PrintMembers, GetHashCode, Equals and the copy
    /// constructor, in the same order, or equality and hashing will stop matching.
    /// </summary>
    private readonly string? extraInformation1;

    /// <summary>
    /// The first of three text fields that can hold other details about the reference.
    /// </summary>
    [JsonProperty( PropertyName = "ExtraInformation1" )]
    public string? ExtraInformation1 { get { return extraInformation1; } init { extraInformation1 = value; } }

    private readonly string? extraInformation2;

    /// <summary>
    /// The second of three text fields that can hold other details about the reference.
    /// </summary>
    [JsonProperty( PropertyName = "ExtraInformation2" )]
    public string? ExtraInformation2 { get { return extraInformation2; } init { extraInformation2 = value; } }

    private readonly string? extraInformation3;

    /// <summary>
    /// The third of three text fields that can hold other details about the reference.
    /// </summary>
    [JsonProperty( PropertyName = "ExtraInformation3" )]
    public string? ExtraInformation3 { get { return extraInformation3; } init { extraInformation3 = value; } }

    private readonly string? category;

    /// <summary>
    /// The value used to group similar references together, typically a company customer ID that many people, such as
    /// all the foremen at that company, refer to.
    /// </summary>
    [JsonProperty( PropertyName = "Category" )]
    public string? Category { get { return category; } init { category = value; } }

    private readonly string? note;

    /// <summary>
    /// <para>
    /// An optional free-form note attached to each reference within the job it is used, not on the reference globally.
    /// Can be any text, but is typically used to store general information about the person, such as their working hours,
    /// their role at the company, and other information.
    /// </para>
    /// <para>
    /// Note that iizy removes any carriage returns in this field. For best display in both iizy products, use only line
    /// feeds (a.k.a. LF or \n) to separate lines. If you need to preserve carriage returns or CRLF line breaks, you will
    /// need to use a special entry in the comment field that starts with a special tag indicating that the rest of the
    /// text retains its line breaks.
    /// </para>
    /// </summary>
    [JsonProperty( PropertyName = "Note" )]
    public string? Note { get { return note; } init { note = value; } }

    /// <summary>
    /// CommentId and Comment are independent fields; both are compared in Equals, so two references
    /// with the same ID but one with the comment embedded are not equal.
    /// </summary>
    private readonly long? commentId;

    /// <summary>
    /// The database ID for the Comment attached to this reference. May be <c>null</c>.
    /// </summary>
    [JsonProperty( PropertyName = "CommentId" )]
    public long? CommentId { get { return commentId; } init { commentId = value; } }

    private readonly MonitorG5Comment? comment;

    /// <summary>
    /// Gets the embedded comment information associated with this reference. May be <c>null</c>.
    /// </summary>
    [JsonProperty( PropertyName = "Comment" )]
    public MonitorG5Comment? Comment { get { return this.comment; } init { this.comment = value; } }

    private readonly string? cellPhoneNumber;

    /// <summary>
    /// The mobile/cell phone number of this reference.
    /// </summary>
    [JsonProperty( PropertyName = "CellPhoneNumber" )]
    public string? CellPhoneNumber { get { return cellPhoneNumber; } init { cellPhoneNumber = value; } }

    private readonly string? phoneNumber;

    /// <summary>
    /// The other/land-line phone number of this reference.
    /// </summary>
    [JsonProperty( PropertyName = "PhoneNumber" )]
    public string? PhoneNumber { get { return phoneNumber; } init { phoneNumber = value; } }

    private readonly string? emailAddress;

    /// <summary>
    /// The email address of this reference.
    /// </summary>
    [JsonProperty( PropertyName = "EmailAddress" )]
    public string? EmailAddress { get { return emailAddress; } init { emailAddress = value; } }

    private readonly string? faxNumber;

    /// <summary>
    /// The fax number of this reference.
    /// </summary>
    [JsonProperty( PropertyName = "FaxNumber" )]
    public string? FaxNumber { get { return faxNumber; } init { faxNumber = value; } }

    /// <inheritdoc />
    public override string ToString()
    {
      // The type name is written out here instead of being taken from GetType, so a derived record
      // that does not override ToString still prints "MonitorG5Reference".
      StringBuilder builder = new StringBuilder();
      builder.Append( "MonitorG5Reference" );
      builder.Append( " { " );
      // PrintMembers returns true once it has written anything, so a space is added before the
      // closing brace, e.g. "MonitorG5Reference { Id = 5, ... }".
      if ( PrintMembers( builder ) )
        builder.Append( ' ' );
      builder.Append( '}' );
      return builder.ToString();
    }

    /// <inheritdoc />
    protected override bool PrintMembers( StringBuilder builder )
    {
      // The base record prints its own members first; the comma goes in only when it wrote
      // something, so the output never opens with ", ".
      if ( base.PrintMembers( builder ) )
        builder.Append( ", " );
      builder.Append( "Id = " );
      builder.Append( Id.ToString() );
      builder.Append( ", Name = " );
      // Appending a null string writes nothing, so a missing name shows as "Name = " followed
      // directly by the next comma.
      builder.Append( this.Name );
      builder.Append( ", ExtraInformation1 = " );
      builder.Append( this.ExtraInformation1 );
      builder.Append( ", ExtraInformation2 = " );
      builder.Append( this.ExtraInformation2 );
      builder.Append( ", ExtraInformation3 = " );
      builder.Append( this.ExtraInformation3 );
      builder.Append( ", Category = " );
      builder.Append( this.Category );
      builder.Append( ", Note = " );
      builder.Append( this.Note );
      builder.Append( ", CommentId = " );
      // ToString on an empty nullable long gives an empty string, so a missing comment ID prints
      // as "CommentId = " with nothing after it.
      builder.Append( this.CommentId.ToString() );
      builder.Append( ", Comment = " );
      // This goes through the comment's own string form, so the nested record prints inline; a
      // null comment appends nothing.
      builder.Append( this.Comment );
      builder.Append( ", CellPhoneNumber = " );
      builder.Append( this.CellPhoneNumber );
      builder.Append( ", PhoneNumber = " );
      builder.Append( this.PhoneNumber );
      builder.Append( ", EmailAddress = " );
      builder.Append( this.EmailAddress );
      builder.Append( ", FaxNumber = " );
      builder.Append( this.FaxNumber );
      // Always true, because Id and the labels are always written, even when every string field is
      // null.
      return true;
    }

    /// <inheritdoc />
    public override int GetHashCode( ) => ((((((((((((base.GetHashCode() * -1521134295 + referenceId.GetHashCode()) * -1521134295 + (referenceName == null ? 0 : referenceName.GetHashCode())) * -1521134295 + (extraInformation1 == null ? 0 : extraInformation1.GetHashCode())) * -1521134295 + (extraInformation2 == null ? 0 : extraInformation2.GetHashCode())) * -1521134295 + (extraInformation3 == null ? 0 : extraInformation3.GetHashCode())) * -1521134295 + (category == null ? 0 : category.GetHashCode())) * -1521134295 + (note == null ? 0 : note.GetHashCode())) * -1521134295 + (commentId == null ? 0 : commentId.GetHashCode())) * -1521134295 + (comment == null ? 0 : comment.GetHashCode())) * -1521134295 + (cellPhoneNumber == null ? 0 : cellPhoneNumber.GetHashCode())) * -1521134295 + (phoneNumber == null ? 0 : phoneNumber.GetHashCode())) * -1521134295 + (emailAddress == null ? 0 : emailAddress.GetHashCode())) * -1521134295 + (faxNumber == null ? 0 : faxNumber.GetHashCode());
    /// <inheritdoc />
    public virtual bool Equals( MonitorG5Reference? other ) => ReferenceEquals( this, other ) || (base.Equals( other ) && referenceId == other.referenceId && referenceName == other.referenceName && extraInformation1 == other.extraInformation1 && extraInformation2 == other.extraInformation2 && extraInformation3 == other.extraInformation3 && category == other.category && note == other.note && commentId == other.commentId && comment == other.comment && cellPhoneNumber == other.cellPhoneNumber && phoneNumber == other.phoneNumber && emailAddress == other.emailAddress && faxNumber == other.faxNumber);
    /// <inheritdoc />
    protected MonitorG5Reference( MonitorG5Reference original ) : base( original )
    {
      // Every field has to be copied here; a field added to the record but left out of this list
      // would come back at its default in every with-expression copy.
      this.referenceId = original.referenceId;
      this.referenceName = original.referenceName;
      this.extraInformation1 = original.extraInformation1;
      this.extraInformation2 = original.extraInformation2;
      this.extraInformation3 = original.extraInformation3;
      this.category = original.category;
      this.note = original.note;
      this.commentId = original.commentId;
      // Only the reference is copied, so the original and the copy share the same comment object.
      this.comment = original.comment;
      this.cellPhoneNumber = original.cellPhoneNumber;
      this.phoneNumber = original.phoneNumber;
      this.emailAddress = original.emailAddress;
      this.faxNumber = original.faxNumber;
    }
    /// <inheritdoc />
    public MonitorG5Reference()
    {
    }
  }
}
