/*
 * Client-side schedule record, serialized under the same data contract namespace as the service
 * contracts so that stored XML maps to those contract names; ToString gives a display label.
 */
namespace Galsarix.Ics.Client.Core.LocalSettings
{
  using System;
  using System.Runtime.Serialization;

  /// <summary>
  ///   Represents ICS schedule definitions on client.
  /// </summary>
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Galsarix.Ics.ServiceContracts")]
  public class Schedule
  {

    /// <value><c>true</c> if the schedule is enabled, <c>false</c> otherwise.</value>
    [DataMember]
    public Boolean Enabled { get; set; }

    /// <value>The unique schedule id</value>
    [DataMember]
    public String UniqueId { get; set; }

    [DataMember]
    public String SourceKey { get; set; }

    [DataMember]
    public Int64 SelectionId { get; set; }

    [DataMember]
    public DateTime NextRun { get; set; }

    [DataMember]
    public TimeSpan? Interval { get; set; }

    /// <summary>
    /// Returns UniqueId alone when SourceKey is empty and SourceKey alone when UniqueId is empty;
    /// otherwise it returns, for example, "abc (src)". If both are empty, the result is UniqueId,
    /// which may be null.
    /// </summary>
    public override String ToString()
    {
      if (String.IsNullOrEmpty(this.SourceKey))
      {
        return this.UniqueId;
      }
      else if (String.IsNullOrEmpty(this.UniqueId))
      {
        return this.SourceKey;
      }
      return this.UniqueId + " (" + this.SourceKey + ")";
    }
  }
}
