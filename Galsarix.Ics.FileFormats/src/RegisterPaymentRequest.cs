using System.Xml.Serialization;
using Galsarix.Shared.WCF.Interfaces;
using System.ServiceModel;
using TSec;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="RegisterPayment", WrapperNamespace="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1", IsWrapped=true)]
public class RegisterPaymentRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
    public TAWSROBLAccgiro_v1 AWSROBLAccgiro;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
    public string PaymentType;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
    public int Amount;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
    public string UserID;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
    public string UserInit;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=5)]
    public TAuthObj AuthObj;
    
    public RegisterPaymentRequest() {
    }
    
    public RegisterPaymentRequest(TAWSROBLAccgiro_v1 AWSROBLAccgiro, string PaymentType, int Amount, string UserID, string UserInit, TAuthObj AuthObj) {
        this.AWSROBLAccgiro = AWSROBLAccgiro;
        this.PaymentType = PaymentType;
        this.Amount = Amount;
        this.UserID = UserID;
        this.UserInit = UserInit;
        this.AuthObj = AuthObj;
    }
}
