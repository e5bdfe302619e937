namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XmlSchemaClassGenerator", "2.0.502.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute("BankInfoTypeAccountNumber", Namespace="http://www.e2b.no/XMLSchema")]
    public partial class BankInfoTypeAccountNumber {
        
        private string valueNbField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("valueNb")]
        public string ValueNb {
            get {
                return this.valueNbField;
            }
            set {
                this.valueNbField = value;
            }
        }
    }
}
