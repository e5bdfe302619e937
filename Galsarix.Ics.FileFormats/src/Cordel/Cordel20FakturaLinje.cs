using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.Cordel
{
    /// <summary>
    /// Cordel 2.0 invoice line.
    /// </summary>
    [XmlRoot("FakturaLinje")]
    public class Cordel20FakturaLinje
    {
        /// <summary>
        /// Amount/quantity.
        /// </summary>
        [XmlElement("Antall")]
        public decimal Antall { get; set; }
        /// <summary>
        /// Unit of measure/unit code.
        /// </summary>
        [XmlElement("Enhet")]
        public string Enhet { get; set; }
        /// <summary>
        /// Unit price.
        /// </summary>
        [XmlElement("NettoEnhetsPris")]
        public decimal NettoEnhetsPris { get; set; }
        /// <summary>
        /// Discount percentage.
        /// </summary>
        [XmlElement("RabattProsent")]
        public decimal RabattProsent { get; set; }
        /// <summary>
        /// Net amount excluding VAT.
        /// </summary>
        [XmlElement("NettoBelop")]
        public decimal NettoBelop { get; set; }
        /// <summary>
        /// VAT amount.
        /// </summary>
        [XmlElement("MvaBelop")]
        public decimal MvaBelop { get; set; }
        /// <summary>
        /// Environmental fee.
        /// </summary>
        [XmlElement("Miljogebyr")]
        public decimal? Miljogebyr { get; set; }
        /// <summary>
        /// Line description.
        /// </summary>
        [XmlElement("Beskrivelse")]
        public string Beskrivelse { get; set; }
        /// <summary>
        /// Product code/number.
        /// </summary>
        [XmlElement("ProduktNummer")]
        public string ProduktNummer { get; set; }
        /// <summary>
        /// Sales account number.
        /// </summary>
        [XmlElement("SalgsKonto")]
        public string SalgsKonto { get; set; }
        /// <summary>
        /// Order number/id.
        /// </summary>
        [XmlElement("OrdreNummer")]
        public string OrdreNummer { get; set; }
        /// <summary>
        /// This is a Cordel specific field which is included in the exported invoice
        /// originating from our export to Cordel from Visma Global.
        /// 
        /// Have in mind that the "LinjeType" will also depend upon how Cordel have setup
        /// the product in their system. Specifically the value "KR" will only be applicable
        /// if the goods in question is "KOMPONENTEN".
        /// Cordel LinjeType: KR = Direkte, TJ = Tittel (heading), GP = Generell post, RB = Rabatt
        /// </summary>
        [XmlAttribute(AttributeName = "LinjeType")]
        public string LinjeType { get; set; }
    }
}
