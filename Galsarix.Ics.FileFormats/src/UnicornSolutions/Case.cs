/*
 * Describes one case element for XML serialization, grouping its customers, its transactions of
 * type T, printing info and invoice items in a fixed element order.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions;

public class Case<T> : UnicornDataIdentifier
    where T : TransactionBase
{
    [XmlElement( Order = 3 )]
    public string CaseNumber { get; set; }

    [XmlElement( Order = 4 )]
    public string CaseDebtWarning { get; set; }

    [XmlElement( Order = 5 )]
    public string CaseType { get; set; }

    [XmlElement( Order = 6 )]
    public string CaseReportGroup { get; set; }

    /// <summary>
    /// Get-only and set to empty at creation, so the value is always the empty string, which fits
    /// the StringLength(0) rule.
    /// </summary>
    [XmlElement( Order = 7 )]
    [StringLength( 0 )]
    public string CaseStatus { get; } = string.Empty;

    /// <summary>
    /// Serialized as a CustomerList element with one Customer item per debtor.
    /// </summary>
    [XmlArray( ElementName = "CustomerList", Order = 9 )]
    [XmlArrayItem( ElementName = "Customer" )]
    [Required]
    public List<UnicornDebtor> DebtorList { get; set; }

    [XmlArray( Order = 10 )]
    [XmlArrayItem( ElementName = "Transaction" )]
    [Required]
    public List<T> TransactionList { get; set; }

    [XmlElement( ElementName = "IPrintingInfo", Order = 12 )]
    public InvoicePrintingInfo PrintingInfo { get; set; }

    [XmlArray( ElementName = "IItemList", Order = 14 )]
    [XmlArrayItem( "IItem" )]
    public List<InvoiceItem> InvoiceItems { get; set; }
}
