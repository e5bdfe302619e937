/*
 * Loads and stores the client configuration, its sources and schedules, as indented XML through
 * DataContractSerializer. Deserialize remembers the file it read so that a later Save writes back
 * to the same file. An instance made with the constructor has no path, so Save does nothing for
 * it, and such a caller must use Serialize with an explicit file instead.
 */
namespace Galsarix.Ics.Client.Core.LocalSettings
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Runtime.Serialization;

  using Galsarix.Ics.ServiceContracts;

  using System.Xml;

  /// <summary>
  ///   Represents configuration for ICS client.
  /// </summary>
  [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Galsarix.Ics.ServiceContracts")]
  public class Settings
  {

    /// <summary>
    /// DataContractSerializer does not run constructors, so a list missing from a loaded file stays
    /// null rather than empty.
    /// </summary>
    public Settings()
    {
      this.Sources = new List<LocalSettings.Source>();
      this.Schedules = new List<LocalSettings.Schedule>();
    }

    [DataMember]
    public List<LocalSettings.Source> Sources { get; set; }

    [DataMember]
    public List<LocalSettings.Schedule> Schedules { get; set; }

    /// <summary>
    /// Not a DataMember, so it is never written to the file; only Deserialize sets it.
    /// </summary>
    private String FilePath { get; set; }

    public void Save()
    {
      if (!String.IsNullOrEmpty(this.FilePath))
      {
        Settings.Serialize(this.FilePath, this);
      }
    }

    public static LocalSettings.Settings Deserialize(String file)
    {
      DataContractSerializer serializer = new DataContractSerializer(typeof(LocalSettings.Settings));

      using (StreamReader streamReader = new StreamReader(file))
      {
        using (XmlReader xmlReader = XmlReader.Create(streamReader))
        {
          // ReadObject throws if the root element is not a Settings in the contract namespace.
          var settings = (LocalSettings.Settings)serializer.ReadObject(xmlReader);
          settings.FilePath = file;
          return settings;
        }
      }
    }

    public static void Serialize(String file, LocalSettings.Settings settings)
    {
      Type settingsType = typeof(LocalSettings.Settings);

      // File.Create replaces any existing content of the file.
      using (FileStream fileStream = File.Create(file))
      {
        using (XmlWriter xmlWriter = XmlWriter.Create(fileStream, new XmlWriterSettings() { Indent = true }))
        {
          DataContractSerializer serializer = new DataContractSerializer(settingsType);
          serializer.WriteObject(xmlWriter, settings);
        }
      }
    }
  }
}
