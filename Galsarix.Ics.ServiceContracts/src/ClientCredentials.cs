using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Credentials sent by a client to the Service.
    /// </summary>
    [DataContract]
    public class ClientCredentials
    {
        public ClientCredentials()
        {
        }

        /// <summary>
        /// MachineId defaults to null, so existing callers that pass only name and password send no
        /// machine id.
        /// </summary>
        public ClientCredentials(string name, string password, string? machineId = null)
        {
            Name = name;
            Password = password;
            MachineId = machineId;
        }

        /// <summary>
        /// Both credential members are nullable because the parameterless constructor leaves them
        /// unset for the serializer to fill.
        /// </summary>
        [DataMember]
        public string? Name { get; set; }

        [DataMember]
        public string? Password { get; set; }

        /// <summary>
        /// Optional machine id used by clients in symmetric companies.
        /// </summary>
        [DataMember]
        public string? MachineId { get; set; }
    }
}
