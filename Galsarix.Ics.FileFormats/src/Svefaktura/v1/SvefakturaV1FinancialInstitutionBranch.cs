/*
 * Maps FinancialInstitutionBranch for XmlSerializer as a wrapper around a single
 * FinancialInstitution child, with both elements in the same aggregate-components namespace.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Svefaktura.v1
{
    [XmlRoot(ElementName = "FinancialInstitutionBranch", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
    public class SvefakturaV1FinancialInstitutionBranch
    {
        [XmlElement(ElementName = "FinancialInstitution", Namespace = "urn:sfti:CommonAggregateComponents:1:0")]
        public SvefakturaV1FinancialInstitution FinancialInstitution { get; set; }
    }
}
