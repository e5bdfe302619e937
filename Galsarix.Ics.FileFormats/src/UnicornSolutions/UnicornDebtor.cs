/*
 * Describes one debtor for XML serialization: name, identity numbers, phone and mail fields, and a
 * list of addresses. Each is written under a C-prefixed element name in Order 2 to 13.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions;

public class UnicornDebtor : UnicornDataIdentifier
{
    [XmlElement( Order = 2, ElementName = "CType" )]
    [Required]
    public string DebtorType { [return: NotNull] get; set; } = "Customer";

    [XmlElement( Order = 3, ElementName = "CLastName" )]
    [Required]
    public string DebtorLastName { get; set; }

    [XmlElement( Order = 4, ElementName = "CFirstName" )]
    public string DebtorFirstName { get; set; }

    [XmlElement( Order = 5, ElementName = "CDebtype" )]
    public string DebtorDebtype { get; set; }

    [XmlElement( Order = 6, ElementName = "CBirthdate" )]
    public string BirthDate { get; set; }

    /// <summary>
    /// The length limits of 11 here and 9 below are validation rules for a data-annotation
    /// validator, not checks made by the serializer.
    /// </summary>
    [XmlElement( Order = 7, ElementName = "CSocialSecurityNo" )]
    [StringLength( 11 )]
    public string PersonNumber { get; set; }

    [XmlElement( Order = 8, ElementName = "COrganisation" )]
    [StringLength( 9 )]
    public string OrganizationNumber { get; set; }

    [XmlElement( Order = 9, ElementName = "CMobile" )]
    public string DebtorMobile { get; set; }

    [XmlElement( Order = 10, ElementName = "CHome" )]
    public string DebtorHome { get; set; }

    [XmlElement( Order = 11, ElementName = "CWork" )]
    public string DebtorWork { get; set; }

    [XmlElement( Order = 12, ElementName = "CMail" )]
    public string DebtorMail { get; set; }

    /// <summary>
    /// Serialized as AddressList, with one Address element per entry.
    /// </summary>
    [XmlArray( Order = 13 )]
    [XmlArrayItem( "Address" )]
    public List<DebtorAddress> AddressList { get; set; }
}
