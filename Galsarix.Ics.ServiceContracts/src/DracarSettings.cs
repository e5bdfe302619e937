using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Settings used when importing files from Dracar/Knossos.
    /// </summary>
    [DataContract]
    public class DracarSettings : SqlSettings
    {
        /// <summary>
        /// Set this to true to use database transaction when reading.
        /// </summary>
        [DataMember]
        public bool UseTransactions { get; set; }

        /// <summary>
        /// Set this to true to specify that a query to detect printed invoices should be executed instead of reading them from SQL.
        /// </summary>
        [DataMember]
        public bool GetPrintedInvoices { get; set; }
    }
}
