/*
 * Maps the root element of a transaction document for XmlSerializer: each attribute-marked
 * property becomes an element or attribute in its stated namespace, and Voucher nests the voucher,
 * which in turn holds the transactions.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    [XmlRoot(ElementName = "ABWTransaction", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
    public class AgressoGl07XmlAbwTransaction
    {
        [XmlElement(ElementName = "Interface", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string Interface { get; set; }

        /// <summary>
        /// BatchId sits in the schema-library namespace, unlike its sibling elements; changing a
        /// Namespace here changes which element the serializer matches on read.
        /// </summary>
        [XmlElement(ElementName = "BatchId", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string BatchId { get; set; }

        [XmlElement(ElementName = "Voucher", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public AgressoGl07XmlVoucher Voucher { get; set; }

        /// <summary>
        /// SchemaLocation is bound to the XML Schema instance namespace, so it serializes as the
        /// xsi schemaLocation attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string SchemaLocation { get; set; }

        /// <summary>
        /// Agrlib, Xsi and Agr are attributes in the reserved namespace that XML uses for xmlns
        /// prefix declarations.
        /// </summary>
        [XmlAttribute(AttributeName = "agrlib", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Agrlib { get; set; }

        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Xsi { get; set; }

        [XmlAttribute(AttributeName = "agr", Namespace = "http://www.w3.org/2000/xmlns/")]
        public string Agr { get; set; }
    }
}
