namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;

    /// <summary>The account the service signs in with (UserAccount.config beside the service and the configurator).</summary>
    [DataContract]
    public class Configuration
    {
        [DataMember]
        public String Username { get; set; }

        [DataMember]
        public String Password { get; set; }

        [DataMember]
        public String Description { get; set; }

        public static Configuration Deserialize(String file)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(Configuration));

            using (StreamReader streamReader = new StreamReader(file))
            {
                using (XmlReader xmlReader = XmlReader.Create(streamReader))
                {
                    return (Configuration)serializer.ReadObject(xmlReader);
                }
            }
        }

        public static void Serialize(String file, Configuration configuration)
        {
            using (FileStream fileStream = File.Create(file))
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(fileStream, new XmlWriterSettings() { Indent = true }))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(Configuration));
                    serializer.WriteObject(xmlWriter, configuration);
                }
            }
        }
    }
}
