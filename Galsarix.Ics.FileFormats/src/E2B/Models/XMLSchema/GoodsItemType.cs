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
    [XmlTypeAttribute("GoodsItemType", Namespace="http://www.e2b.no/XMLSchema")]
    public class GoodsItemType {
        
        [XmlIgnoreAttribute()]
        private Collection<ReferenceType> _reference;
        
        [XmlIgnoreAttribute()]
        private Collection<PackageType> _package;

        [XmlElementAttribute("GoodsDescription")]
        public string GoodsDescription { get; set; }
        
        [XmlElementAttribute("NumberOfPackages")]
        public CcQuantity NumberOfPackages { get; set; }
        
        [XmlElementAttribute("PackageTypeCode")]
        public CcCode PackageTypeCode { get; set; }
        
        [XmlElementAttribute("GrossWeight")]
        public CcMeasure GrossWeight { get; set; }
        
        [XmlElementAttribute("NetWeight")]
        public CcMeasure NetWeight { get; set; }
        
        [XmlElementAttribute("Volume")]
        public CcMeasure Volume { get; set; }
        
        [XmlElementAttribute("LoadingMetres")]
        public CcMeasure LoadingMetres { get; set; }
        
        [XmlElementAttribute("PayableWeight")]
        public CcMeasure PayableWeight { get; set; }
        
        [XmlElementAttribute("Marking")]
        public string Marking { get; set; }
        
        [XmlElementAttribute("Reference")]
        public Collection<ReferenceType> Reference {
            get {
                return this._reference;
            }
            set {
                this._reference = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool ReferenceSpecified {
            get {
                return Reference != null && Reference.Count != 0;
            }
        }
        
        [XmlElementAttribute("Package")]
        public Collection<PackageType> Package {
            get {
                return this._package;
            }
            set {
                this._package = value;
            }
        }
        
        [XmlIgnoreAttribute()]
        public bool PackageSpecified {
            get {
                return Package != null && Package.Count != 0;
            }
        }
        
        [XmlAttributeAttribute("goodsItemId")]
        public string GoodsItemId { get; set; }
        
        [XmlAttributeAttribute("idType")]
        public string IdType { get; set; }
    }
}
