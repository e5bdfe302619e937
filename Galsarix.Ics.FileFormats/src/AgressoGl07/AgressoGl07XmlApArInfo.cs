/*
 * Maps the ApArInfo element; every child is a string, so the serializer writes and reads the text
 * as given with no date or number parsing, and leaves out any property that is null.
 */
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    [XmlRoot(ElementName = "ApArInfo", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
    public class AgressoGl07XmlApArInfo
    {
        [XmlElement(ElementName = "ApArType", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string ApArType { get; set; }

        [XmlElement(ElementName = "ApArNo", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string ApArNo { get; set; }

        [XmlElement(ElementName = "InvoiceNo", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string InvoiceNo { get; set; }

        /// <summary>
        /// DueDate is a string, so the caller must format the date itself; nothing here checks it.
        /// </summary>
        [XmlElement(ElementName = "DueDate", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string DueDate { get; set; }

        [XmlElement(ElementName = "BacsId", Namespace = "http://services.agresso.com/schema/ABWSchemaLib/2011/11/14")]
        public string BacsId { get; set; }

        /// <summary>
        /// OrigReference alone uses the transaction namespace; the other children use the
        /// schema-library namespace.
        /// </summary>
        [XmlElement(ElementName = "OrigReference", Namespace = "http://services.agresso.com/schema/ABWTransaction/2011/11/14")]
        public string OrigReference { get; set; }
    }
}
