/*
 * Binds the GeneralLedgerAccounts element, a flat container of account entries listed in the
 * master files.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.StandardAuditFileTaxation.Financial
{
    [XmlRoot(ElementName = "GeneralLedgerAccounts", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
    public class StandardAuditFileTaxationNorwegianFinancialGeneralLedgerAccounts
    {
        /// <summary>
        /// Repeated Account elements bind straight into this list without any extra wrapper
        /// element.
        /// </summary>
        [XmlElement(ElementName = "Account", Namespace = "urn:StandardAuditFile-Taxation-Financial:NO")]
        public List<StandardAuditFileTaxationNorwegianFinancialAccount> Account { get; set; }
    }
}
