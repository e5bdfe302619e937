/*
 * Maps the GLAnalysis element: an account, seven dimension slots, a currency and a tax code, all
 * plain strings that the serializer omits when null and copies verbatim otherwise.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    [XmlRoot(ElementName = "GLAnalysis", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
    public class AgressoGl07XmlGlAnalysis
    {
        [XmlElement(ElementName = "Account", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string Account { get; set; }

        /// <summary>
        /// Dim1 to Dim7 use the transaction namespace while Account, Currency and TaxCode use the
        /// schema-library one; an element arriving in the other namespace is treated as unknown and
        /// skipped on read, leaving its property null.
        /// </summary>
        [XmlElement(ElementName = "Dim1", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string Dim1 { get; set; }

        [XmlElement(ElementName = "Dim2", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string Dim2 { get; set; }

        [XmlElement(ElementName = "Dim3", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string Dim3 { get; set; }

        [XmlElement(ElementName = "Dim4", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string Dim4 { get; set; }

        [XmlElement(ElementName = "Dim5", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string Dim5 { get; set; }

        [XmlElement(ElementName = "Dim6", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string Dim6 { get; set; }

        [XmlElement(ElementName = "Dim7", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string Dim7 { get; set; }

        /// <summary>
        /// Currency is free text per analysis line; no code list or format is enforced.
        /// </summary>
        [XmlElement(ElementName = "Currency", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string Currency { get; set; }

        /// <summary>
        /// TaxCode is likewise free text and is not checked against any tax-code list.
        /// </summary>
        [XmlElement(ElementName = "TaxCode", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string TaxCode { get; set; }
    }
}
