using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.E2B.Models.XMLSchema
{
    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("IfcIfdInformationType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - Structured information about characteristics and elements")]
    public class IfcIfdInformationType
    {
        private Collection<string> _ifcGlobalUniqueId;
        private Collection<IfdInformationType> _ifdInformation;
        [XmlElementAttribute("IfcGlobalUniqueId")]
        public Collection<string> IfcGlobalUniqueId
        {
            get
            {
                return this._ifcGlobalUniqueId;
            }
            set
            {
                this._ifcGlobalUniqueId = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool IfcGlobalUniqueIdSpecified
        {
            get
            {
                return ((this.IfcGlobalUniqueId != null) 
                            && (this.IfcGlobalUniqueId.Count != 0));
            }
        }

        [XmlElementAttribute("IfdInformation")]
        public Collection<IfdInformationType> IfdInformation
        {
            get
            {
                return this._ifdInformation;
            }
            set
            {
                this._ifdInformation = value;
            }
        }

        [XmlIgnoreAttribute()]
        public bool IfdInformationSpecified
        {
            get
            {
                return ((this.IfdInformation != null) 
                            && (this.IfdInformation.Count != 0));
            }
        }
    }

    [GeneratedCode("XmlSchemaClassGenerator", "2.0.502.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute("IfdInformationType", Namespace="http://www.e2b.no/XMLSchema")]
    [Description("SubType - IFD Information")]
    public class IfdInformationType
    {
        [XmlElementAttribute("IfdGlobalUniqueId")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string IfdGlobalUniqueId
        {
            get;
            set;
        }

        [XmlElementAttribute("IfdValue")]
        [System.ComponentModel.DataAnnotations.Required()]
        public string IfdValue
        {
            get;
            set;
        }
    }
}
