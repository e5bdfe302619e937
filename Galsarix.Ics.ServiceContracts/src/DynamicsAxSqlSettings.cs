using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Settings used to connect to Microsoft Dynamics AX
    /// </summary>
    [DataContract]
    public class DynamicsAxSqlSettings : SqlSettings
    {
        /// <summary>
        /// Data area id that scopes the rows read from AX; CustomerDataAreaId overrides it for
        /// customers and invoices.
        /// </summary>
        [DataMember]
        public string? DataAreaId { get; set; }

        /// <summary>
        /// Use this if the customer and invoice needs to be fetched from same data area, but invoice lines from another data area.
        /// </summary>
        [DataMember]
        public string? CustomerDataAreaId { get; set; }

        /// <summary>
        /// Specify the version to use.
        /// </summary>
        [DataMember]
        public string? Version { get; set; }

        /// <summary>
        /// Input DocuValue to use to store invoice documents on import, typically does not depent on the data area and uses the application name, e.g "DAxInvoice"
        /// </summary>
        [DataMember]
        public string? PrintedDocumentPathFormat { get; set; }

        /// <summary>
        /// Set true to use project invoices.
        /// </summary>
        [DataMember]
        public bool UseProjectInvoices { get; set; }

        /// <summary>
        /// Use invoice address instead of Debtor address.
        /// </summary>
        [DataMember]
        public bool UseInvoiceAddress { get; set; }

        /// <summary>
        /// Import sales orders.
        /// </summary>
        [DataMember]
        public bool GetSalesOrders { get; set; }

        /// <summary>
        /// Enable reading of invoice lines.
        /// </summary>
        [DataMember]
        public bool GetInvoiceLines { get; set; }

        /// <summary>
        /// Sql where not exists clause for lines only, ex: "NOT (PROJID = 'C026502')" or "NOT (PROJID='C026502' AND DEVLINENUM = '01')".
        /// </summary>
        [DataMember]
        public string? LineSqlFilter { get; set; }
    }
}
