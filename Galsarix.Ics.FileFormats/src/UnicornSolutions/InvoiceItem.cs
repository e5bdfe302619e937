/*
 * One invoice line written into a case's invoice items, with element names and order fixed by the
 * attributes. The invoice writer fills it and formats every amount with two decimals in the
 * invariant culture. Validation then checks the Required and pattern rules.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    public class InvoiceItem
    {
        /// <summary>
        /// Shall link with creditor case number
        /// </summary>        
        [XmlElement(Order = 1, ElementName = "ICredRef")]
        [Required]
        public string CreditorReference { get; set; }

        [XmlElement(Order = 2, ElementName = "IProductNo")]
        public string ProductNumber { get; set; }

        [XmlElement(Order = 3, ElementName = "IText")]
        [Required]
        public string Text { get; set; }

        /// <summary>
        /// The writer floors the line quantity, so 2.7 items are sent as 2.
        /// </summary>
        [XmlElement(Order = 4, ElementName = "INumberOfItems")]
        public int ItemsSoldNumber { get; set; }

        /// <summary>
        /// Required rejects null and empty values. The pattern allows an optional minus sign,
        /// digits and at most one decimal point, so "12.50" passes and "12,50" does not.
        /// </summary>
        [XmlElement(Order = 5, ElementName = "IItemPrice")]
        [Required, RegularExpression("(^$)|\\-{0,1}(\\d{0,}\\.{0,1}\\d{0,}$)")]
        public string NetUnitPrice { get; set; }

        [XmlElement(Order = 6, ElementName = "IAmount")]
        [Required, RegularExpression("(^$)|\\-{0,1}(\\d{0,}\\.{0,1}\\d{0,}$)")]
        public string NetAmount { get; set; }

        [XmlElement(Order = 7, ElementName = "IVatRate")]
        [RegularExpression("(^$)|\\-{0,1}(\\d{0,}\\.{0,1}\\d{0,}$)")]
        public string VatRate { get; set; }

        [XmlElement(Order = 8, ElementName = "IDiscountRate")]
        [RegularExpression("(^$)|\\-{0,1}(\\d{0,}\\.{0,1}\\d{0,}$)")]
        public string DiscountRate { get; set; }

        [XmlElement(Order = 9, ElementName = "IDiscountAmount")]
        [RegularExpression("(^$)|\\-{0,1}(\\d{0,}\\.{0,1}\\d{0,}$)")]
        public string DiscountAmount { get; set; }
    }
}
