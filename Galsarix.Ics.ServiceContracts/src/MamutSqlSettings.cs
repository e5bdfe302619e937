/*
 * Data contract that extends SqlSettings with the options for one SQL-based integration. It holds
 * server and instance names, system and company database numbers, a data location, and boolean
 * switches that choose which kinds of data are fetched and how. It repeats several members of
 * MamutApiSettings but derives from SqlSettings, so the two are separate contracts.
 */
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class MamutSqlSettings : SqlSettings
    {
        [DataMember]
        public bool FactoringOnly { get; set; }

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
        public bool UseTransactions { get; set; }
        [DataMember]
        public bool UseSupplierTransactions { get; set; }
        [DataMember]
        public bool UseInvoiceAddress { get; set; }
        [DataMember]
        public bool GetInvoiceLines { get; set; }
        [DataMember]
        public bool GetPrintedInvoices { get; set; }
        [DataMember]
        public bool GetPaymentLedgerTransactions { get; set; }
        [DataMember]
        public string DataLocation { get; set; }
    }
}
