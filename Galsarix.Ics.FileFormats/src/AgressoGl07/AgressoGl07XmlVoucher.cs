/*
 * Maps the Voucher element under the root transaction element. Transaction uses XmlElement on a
 * list, so each item is written as a repeated sibling Transaction element with no wrapping
 * container.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    [XmlRoot(ElementName = "Voucher", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
    public class AgressoGl07XmlVoucher
    {
        [XmlElement(ElementName = "VoucherType", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string VoucherType { get; set; }

        [XmlElement(ElementName = "CompanyCode", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string CompanyCode { get; set; }

        /// <summary>
        /// VoucherDate is a string, so date formatting is left to the caller.
        /// </summary>
        [XmlElement(ElementName = "VoucherDate", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string VoucherDate { get; set; }

        /// <summary>
        /// A null or empty list writes no Transaction elements at all.
        /// </summary>
        [XmlElement(ElementName = "Transaction", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public List<AgressoGl07XmlTransaction> Transaction { get; set; }
    }
}
