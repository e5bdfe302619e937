/*
 * Holds counts of invoices, credit notes, payments and debtors, plus three totals, for XML
 * serialization, written in the order given by Order 0 to 6.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions;
public class Checksums
{
    [XmlElement( Order = 0 )]
    public int NumberOfInvoices { get; set; }

    [XmlElement( Order = 1 )]
    public int NumberOfCreditNotes { get; set; }

    [XmlElement( Order = 2 )]
    public int NumberOfPayments { get; set; }

    [XmlElement( Order = 3, ElementName = "NumberOfCustomers" )]
    public int NumberOfDebtors { get; set; }

    /// <summary>
    /// The totals are strings, so the serializer writes whatever text the caller sets, formatting
    /// included.
    /// </summary>
    [XmlElement( Order = 4, ElementName = "TotalMainAmount" )]
    public string TotalAmount { get; set; }

    [XmlElement( Order = 5, ElementName = "TotalMainCreditedAmount" )]
    public string TotalCreditedAmount { get; set; }

    [XmlElement( Order = 6, ElementName = "TotalMainPaymentAmount" )]
    public string TotalPaymentAmount { get; set; }
}
