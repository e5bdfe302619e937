using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
    /// Settings used when connecting to Microsoft Dynamics NAV using the Erp Agent.
    /// </summary>
    [DataContract]
    public class DynamicsNavNativeSettings : SqlSettings
    {
        /// <summary>
        /// Get credit notes.
        /// </summary>
        [DataMember]
        public bool GetCreditNotes { get; set; }

        /// <summary>
        /// Get invoices.
        /// </summary>
        [DataMember]
        public bool GetInvoices { get; set; }

        /// <summary>
        /// Disable transactions when the Erp Agent fetch invoices an payments from NAV.
        /// </summary>
        [DataMember]
        public bool DisableTransactions { get; set; }

        /// <summary>
        /// Norwegian set this to true to use Norwegian VAT code behavior (NAV 2013).
        /// </summary>
        [DataMember]
        public bool Norwegian { get; set; }

        /// <summary>
        /// To overide the NAV version (tested version will be used by default).
        /// </summary>
        [DataMember]
        public int? NavVersion { get; set; }

        /// <summary>
        /// Do not update KID from NAV.
        /// </summary>
        [DataMember]
        public bool DontGenerateKid { get; set; }
    }
}
