using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    /// <summary>
    /// Fields of one transaction. Type is fixed by each subclass constructor: 1 for an invoice, 2
    /// for a payment and 4 for a credit note.
    /// </summary>
    public class TransactionBase : UnicornDataIdentifier
    {
        /// <summary>
        /// Invoive Type CR/DB
        /// </summary>        
        [XmlElement(Order = 2, ElementName = "TType")]
        public int Type { get; set; }

        /// <summary>
        /// Invoice or CreditInvoice - Unicorn Control ID
        /// </summary>        
        [XmlElement(Order = 3, ElementName = "TNumber")]
        public string Number { get; set; }

        /// <summary>
        /// Date of Invoice [Format: 2015-09-08T15:23:00] - (yyyy-MM-ddTHH:mm:ss)
        /// </summary>        
        [XmlElement(Order = 4, ElementName = "TDate")]
        public string Date { get; set; }

        /// <summary>
        /// Due date of invoice date [Format: 2015-09-08T15:23:00] - (yyyy-MM-ddTHH:mm:ss)
        /// </summary>        
        [XmlElement(Order = 5, ElementName = "TDueDate")]
        public string DueDate { get; set; }

        /// <summary>
        /// Amount of Invoice - CR must not be issued as negative invoice amounts
        /// </summary>        
        [XmlElement(Order = 6, ElementName = "TAmount")]
        [RegularExpression("(^$)|\\-{0,1}(\\d{0,}\\.{0,1}\\d{0,}$)")]
        public string Amount { get; set; }

        /// <summary>
        /// Info text visible on Invoice or Debt collection document.
        /// </summary>        
        [XmlElement(Order = 7, ElementName = "TInfo")]
        public string Info { get; set; }

        /// <summary>
        /// Used if we need to apply another economy - Not used in import setup
        /// </summary>        
        [XmlElement(Order = 8, ElementName = "TInterestRate")]
        public string InterestRate { get; set; }

        /// <summary>
        /// Interest Date 
        /// </summary>
        [RegularExpression("(^$)|\\-{0,1}(\\d{0,}\\.{0,1}\\d{0,}$)")]
        [XmlElement(Order = 9, ElementName = "TInterestDate")]
        public string InterestDate { get; set; }

        /// <summary>
        /// KID (Optional), should not but can in urgent cases be added. It must be valid by modulo 10.
        /// </summary>        
        [XmlElement(Order = 10, ElementName = "TKid")]
        public string Kid { get; set; }

        /// <summary>
        /// For Own use, optional, not used
        /// </summary>        
        [XmlElement(Order = 11, ElementName = "TStatus")]
        public string Status { get; set; }
    }
}
