using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// SQL settings extended with a creditor id string.
    /// </summary>
    [DataContract]
    public class SyteVoSettings : SqlSettings
    {
        [DataMember]
        public string CreditorId { get; set; }
    }
}
