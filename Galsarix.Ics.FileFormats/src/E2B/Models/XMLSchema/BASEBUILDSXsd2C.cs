namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("BuildingDetailsType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("SubType - BuildingDetails")]
    public class BuildingDetailsType {
        
        private System.Collections.ObjectModel.Collection<VarianceType> _variance;
        
        private System.Collections.ObjectModel.Collection<IfcIfdInformationType> _ifcIfdInformation;
        
        private string _messageVersion = "0.01";
        
        [System.Xml.Serialization.XmlElementAttribute("Variance")]
        public System.Collections.ObjectModel.Collection<VarianceType> Variance {
            get {
                return this._variance;
            }
            set {
                this._variance = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VarianceSpecified {
            get {
                return Variance != null && Variance.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("IfcIfdInformation")]
        public System.Collections.ObjectModel.Collection<IfcIfdInformationType> IfcIfdInformation {
            get {
                return this._ifcIfdInformation;
            }
            set {
                this._ifcIfdInformation = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IfcIfdInformationSpecified {
            get {
                return IfcIfdInformation != null && IfcIfdInformation.Count != 0;        }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.Required()]
        public string MessageVersion {
            get {
                return this._messageVersion;
            }
            set {
                this._messageVersion = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("BuildingHeaderType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("SubType - BuildingHeader")]
    public class BuildingHeaderType {
        
        private string _messageVersion = "1.0";
        
        [System.Xml.Serialization.XmlElementAttribute("PartlyInvoiced")]
        public string PartlyInvoiced {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SuppProjectNumber")]
        public string SuppProjectNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SuppContractNumber")]
        public string SuppContractNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("SuppOfferNumber")]
        public string SuppOfferNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BuyerDepartment")]
        public string BuyerDepartment {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ExternalReference")]
        public string ExternalReference {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CustomerOtherReference")]
        public string CustomerOtherReference {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("GoodsLabel")]
        public string GoodsLabel {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("OrderOrigin")]
        public string OrderOrigin {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("MainSupplierOrderNumber")]
        public string MainSupplierOrderNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("MainCustomerOrderNumber")]
        public string MainCustomerOrderNumber {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.Required()]
        public string MessageVersion {
            get {
                return this._messageVersion;
            }
            set {
                this._messageVersion = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("BuildingInfoType", Namespace="http://www.e2b.no/XMLSchema")]
    [System.ComponentModel.DescriptionAttribute("SubType - BuildingInformation")]
    public class BuildingInfoType {
        
        private string _messageVersion = "1.0";
        
        [System.Xml.Serialization.XmlElementAttribute("BuildingHeader")]
        public BuildingHeaderType BuildingHeader {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BuildingDetails")]
        public BuildingDetailsType BuildingDetails {
            get;
            set;
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DataAnnotations.Required()]
        public string MessageVersion {
            get {
                return this._messageVersion;
            }
            set {
                this._messageVersion = value;
            }
        }
    }
}
