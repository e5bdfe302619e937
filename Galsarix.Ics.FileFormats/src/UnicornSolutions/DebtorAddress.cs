/*
 * Describes one debtor address for XML serialization, writing each property under a C-prefixed
 * element name in the fixed Order 2 to 8.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions;

public class DebtorAddress : UnicornDataIdentifier
{
    [XmlElement( Order = 2, ElementName = "CAddressSource" )]
    [StringLength( 20 )]
    public string DebtorAddressSource { get; set; }

    /// <summary>
    /// Required and StringLength are data-annotation rules that take effect only when a validator
    /// checks the object; the serializer does not enforce them.
    /// </summary>
    [XmlElement( Order = 3, ElementName = "CAdress1" )]
    [Required]
    [StringLength( 40 )]
    public string DebtorAdress1 { get; set; }

    [XmlElement( Order = 4, ElementName = "CAdress2" )]
    public string DebtorAdress2 { get; set; }

    [XmlElement( Order = 5, ElementName = "CAdress3" )]
    public string DebtorAdress3 { get; set; }

    [XmlElement( Order = 6, ElementName = "CZIP" )]
    [Required]
    public string DebtorZip { get; set; }

    [XmlElement( Order = 7, ElementName = "CCity" )]
    public string DebtorCity { get; set; }

    [XmlElement( Order = 8, ElementName = "CCountry" )]
    public string DebtorCountryCode { get; set; }
}
