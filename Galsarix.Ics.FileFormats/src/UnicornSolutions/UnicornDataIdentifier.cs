/*
 * Leading PID and CID elements shared by the transaction and printing info types, at orders 0 and
 * 1, so those subclasses number their own elements from 2.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    public class UnicornDataIdentifier
    {
        [XmlElement(ElementName = "PID", Order = 0)]
        [Required]
        public string PrincipalId { [return: NotNull] get; set; } = string.Empty;

        [XmlElement(ElementName = "CID", Order = 1)]
        [Required]
        public int DebtorNumber { get; set; }
    }
}
