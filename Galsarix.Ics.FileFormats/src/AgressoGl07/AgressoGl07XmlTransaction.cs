/*
 * Maps one Transaction element, grouping nested Amounts, GLAnalysis, ApArInfo and TaxTransInfo
 * objects with a few string fields; AgressoGl07XmlVoucher holds a list of these. A nested object
 * that is null is not emitted.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    [XmlRoot(ElementName = "Transaction", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
    public class AgressoGl07XmlTransaction
    {
        /// <summary>
        /// TransType and Status are strings, so any code value passes through unchecked.
        /// </summary>
        [XmlElement(ElementName = "TransType", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string TransType { get; set; }

        [XmlElement(ElementName = "Status", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string Status { get; set; }

        [XmlElement(ElementName = "Amounts", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public AgressoGl07XmlAmounts Amounts { get; set; }

        [XmlElement(ElementName = "GLAnalysis", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public AgressoGl07XmlGlAnalysis GLAnalysis { get; set; }

        [XmlElement(ElementName = "ApArInfo", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public AgressoGl07XmlApArInfo ApArInfo { get; set; }

        [XmlElement(ElementName = "Description", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string Description { get; set; }

        [XmlElement(ElementName = "ExternalRef", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string ExternalRef { get; set; }

        [XmlElement(ElementName = "TaxTransInfo", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public AgressoGl07XmlTaxTransInfo TaxTransInfo { get; set; }
        
        /// <summary>
        /// Builds a one-line summary; the null-conditional operators keep it from throwing when
        /// ApArInfo is null, and interpolation writes empty text for missing values, so ApArInfo
        /// null and ExternalRef X1 give ApArType=,ApArNo=,InvoiceNo=,ExternalRef=X1 after the
        /// prefix.
        /// </summary>
        public override string ToString()
        {
            return $"[AgressoGl07XmlTransaction] ApArType={ApArInfo?.ApArType},ApArNo={ApArInfo?.ApArNo},InvoiceNo={ApArInfo?.InvoiceNo},ExternalRef={ExternalRef}";
        }
    }
}
