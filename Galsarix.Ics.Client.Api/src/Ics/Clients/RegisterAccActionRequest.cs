namespace Ics.Clients {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RegisterAccAction", WrapperNamespace="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1", IsWrapped=true)]
    public class RegisterAccActionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public Ics.Clients.TAWSROBLAccgiro_v1 AWSROBLAccgiro;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public int ActionSequence;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string UserID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public string UserInit;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public int Amount;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=5)]
        public int GiroBetRef;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=6)]
        public Ics.Clients.TAuthObj AuthObj;
        
        public RegisterAccActionRequest() {
        }
        
        public RegisterAccActionRequest(Ics.Clients.TAWSROBLAccgiro_v1 AWSROBLAccgiro, int ActionSequence, string UserID, string UserInit, int Amount, int GiroBetRef, Ics.Clients.TAuthObj AuthObj) {
            this.AWSROBLAccgiro = AWSROBLAccgiro;
            this.ActionSequence = ActionSequence;
            this.UserID = UserID;
            this.UserInit = UserInit;
            this.Amount = Amount;
            this.GiroBetRef = GiroBetRef;
            this.AuthObj = AuthObj;
        }
    }
}
