#pragma warning disable 1591

namespace Galsarix.Ics.ServiceContracts {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPatientOnDOBAndFirstNameLastName", WrapperNamespace="urn:AWSBLPatient_v1-IAWSBLPatient_v1", IsWrapped=true)]
    public class GetPatientOnDOBAndFirstNameLastNameRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.SoapElementAttribute(DataType="date")]
        public System.DateTime DOB;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string FName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string LName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public Galsarix.Ics.ServiceContracts.TAuthObj AuthObj;
        
        public GetPatientOnDOBAndFirstNameLastNameRequest() {
        }
        
        public GetPatientOnDOBAndFirstNameLastNameRequest(System.DateTime DOB, string FName, string LName, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            this.DOB = DOB;
            this.FName = FName;
            this.LName = LName;
            this.AuthObj = AuthObj;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPatientOnDOBInPeriode", WrapperNamespace="urn:AWSBLPatient_v1-IAWSBLPatient_v1", IsWrapped=true)]
    public class GetPatientOnDOBInPeriodeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        [System.Xml.Serialization.SoapElementAttribute(DataType="date")]
        public System.DateTime StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        [System.Xml.Serialization.SoapElementAttribute(DataType="date")]
        public System.DateTime EndDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public Galsarix.Ics.ServiceContracts.TAuthObj AuthObj;
        
        public GetPatientOnDOBInPeriodeRequest() {
        }
        
        public GetPatientOnDOBInPeriodeRequest(System.DateTime StartDate, System.DateTime EndDate, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            this.StartDate = StartDate;
            this.EndDate = EndDate;
            this.AuthObj = AuthObj;
        }
    }
}

#pragma warning restore 1591
