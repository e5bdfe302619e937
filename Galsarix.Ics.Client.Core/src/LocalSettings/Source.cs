/*
 * Describes one debtor source in the client configuration, serialized under the same contract
 * namespace as Settings.
 */
namespace Galsarix.Ics.Client.Core.LocalSettings
{

  using System;
  using System.Runtime.Serialization;

  using Galsarix.Ics.ServiceContracts;

  /// <summary>
  ///   Represents the global debtor source settings.
  /// </summary>
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Galsarix.Ics.ServiceContracts")]
  public class Source
  {

    [DataMember]
    public String Key { get; set; }

    [DataMember]
    public Boolean GetRangesOnStartup { get; set; }

    /// <summary>
    /// Declared as the SystemSettings base type, so the serializer must know any derived type
    /// stored here for it to round-trip.
    /// </summary>
    [DataMember]
    public SystemSettings Settings { get; set; }
  }
}
