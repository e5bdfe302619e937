/*
 * Data contract for one integration's connection settings. It extends SystemSettings with server
 * and instance names, two integer database selectors, a data location and an EnsureDebtors flag.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class MamutApiSettings : SystemSettings
    {
        [DataMember]
        public bool EnsureDebtors { get; set; }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public string InstanceName { get; set; }
        [DataMember]
        public int SystemDatabase { get; set; }
        [DataMember]
        public int CompanyDatabase { get; set; }
        [DataMember]
        public string DataLocation { get; set; }
    }
}
