using System.Xml.Serialization;
using Galsarix.Shared.WCF.Interfaces;
using System.ServiceModel;
using TSec;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetAccGiroOnGiroNoAndOfficenmbr", WrapperNamespace="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1", IsWrapped=true)]
public class GetAccGiroOnGiroNoAndOfficenmbrRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
    public int GiroNo;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
    public int Officenmbr;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
    public TAuthObj AuthObj;
    
    public GetAccGiroOnGiroNoAndOfficenmbrRequest() {
    }
    
    public GetAccGiroOnGiroNoAndOfficenmbrRequest(int GiroNo, int Officenmbr, TAuthObj AuthObj) {
        this.GiroNo = GiroNo;
        this.Officenmbr = Officenmbr;
        this.AuthObj = AuthObj;
    }
}
