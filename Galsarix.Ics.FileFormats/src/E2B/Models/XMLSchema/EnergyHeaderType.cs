namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    using System.Diagnostics;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Collections.ObjectModel;
    
    
    [GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("EnergyHeaderType", Namespace="http://www.e2b.no/XMLSchema")]
    [DescriptionAttribute("SubType - Energy Header Information")]
    public class EnergyHeaderType {
        
        [XmlIgnoreAttribute()]
        private Collection<string> _meterId;
        
        [XmlElementAttribute("InvoiceText")]
        public string InvoiceText { get; set; }
        
        [XmlElementAttribute("IndustryCode")]
        public string IndustryCode { get; set; }
        
        [XmlElementAttribute("ConsumptionCode")]
        public string ConsumptionCode { get; set; }
        
        [XmlElementAttribute("Ldc1")]
        public string Ldc1 { get; set; }
        
        [XmlElementAttribute("Supplier1")]
        public string Supplier1 { get; set; }
        
        [XmlElementAttribute("SiteId")]
        public string SiteId { get; set; }
        
        [XmlElementAttribute("InstInId")]
        public string InstInId { get; set; }
        
        [XmlElementAttribute("SiteAddress")]
        public string SiteAddress { get; set; }
        
        [XmlElementAttribute("Description")]
        public string Description { get; set; }
        
        [XmlElementAttribute("MeterId")]
        public Collection<string> MeterId {
            get {
                return this._meterId;
            }
            set {
                this._meterId = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool MeterIdSpecified {
            get {
                return MeterId != null && MeterId.Count != 0;
            }
        }
        
        [XmlElementAttribute("ActivityType")]
        public string ActivityType { get; set; }
        
        [XmlElementAttribute("MeterLocation")]
        public string MeterLocation { get; set; }
        
        [XmlElementAttribute("ObjectId")]
        public string ObjectId { get; set; }
        
        [XmlElementAttribute("GridArea")]
        public string GridArea { get; set; }
        
        [XmlElementAttribute("Address1")]
        public string Address1 { get; set; }
        
        [XmlElementAttribute("Address2")]
        public string Address2 { get; set; }
        
        [XmlElementAttribute("Address3")]
        public string Address3 { get; set; }
        
        [XmlElementAttribute("Address4")]
        public string Address4 { get; set; }
        
        [XmlElementAttribute("Address5")]
        public string Address5 { get; set; }
        
        [XmlElementAttribute("MeterCode")]
        public string MeterCode { get; set; }
        
        [XmlElementAttribute("MeterLocationComplete")]
        public string MeterLocationComplete { get; set; }
        
        [XmlElementAttribute("InstSign")]
        public string InstSign { get; set; }
        
        [XmlElementAttribute("HousingCooperative")]
        public string HousingCooperative { get; set; }
        
        [XmlElementAttribute("AnnualConsumption")]
        public string AnnualConsumption { get; set; }
        
        [XmlAttributeAttribute("MessageVersion")]
        public string MessageVersion { get; set; }
    }
}
