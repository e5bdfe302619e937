#pragma warning disable 1591

namespace Galsarix.Ics.ServiceContracts {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AWSBLAccgiro_v1Client : System.ServiceModel.ClientBase<Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1>, Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1 {
        
        public AWSBLAccgiro_v1Client() {
        }
        
        public AWSBLAccgiro_v1Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AWSBLAccgiro_v1Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AWSBLAccgiro_v1Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AWSBLAccgiro_v1Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Galsarix.Ics.ServiceContracts.RegisterPaymentResponse Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.RegisterPayment(Galsarix.Ics.ServiceContracts.RegisterPaymentRequest request) {
            return base.Channel.RegisterPayment(request);
        }
        
        public Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1 RegisterPayment(Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1 AWSROBLAccgiro, string PaymentType, int Amount, string UserID, string UserInit, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.RegisterPaymentRequest inValue = new Galsarix.Ics.ServiceContracts.RegisterPaymentRequest();
            inValue.AWSROBLAccgiro = AWSROBLAccgiro;
            inValue.PaymentType = PaymentType;
            inValue.Amount = Amount;
            inValue.UserID = UserID;
            inValue.UserInit = UserInit;
            inValue.AuthObj = AuthObj;
            Galsarix.Ics.ServiceContracts.RegisterPaymentResponse retVal = ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).RegisterPayment(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.RegisterPaymentResponse> Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.RegisterPaymentAsync(Galsarix.Ics.ServiceContracts.RegisterPaymentRequest request) {
            return base.Channel.RegisterPaymentAsync(request);
        }
        
        public System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.RegisterPaymentResponse> RegisterPaymentAsync(Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1 AWSROBLAccgiro, string PaymentType, int Amount, string UserID, string UserInit, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.RegisterPaymentRequest inValue = new Galsarix.Ics.ServiceContracts.RegisterPaymentRequest();
            inValue.AWSROBLAccgiro = AWSROBLAccgiro;
            inValue.PaymentType = PaymentType;
            inValue.Amount = Amount;
            inValue.UserID = UserID;
            inValue.UserInit = UserInit;
            inValue.AuthObj = AuthObj;
            return ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).RegisterPaymentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Galsarix.Ics.ServiceContracts.RegisterAccActionResponse Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.RegisterAccAction(Galsarix.Ics.ServiceContracts.RegisterAccActionRequest request) {
            return base.Channel.RegisterAccAction(request);
        }
        
        public Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1 RegisterAccAction(Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1 AWSROBLAccgiro, int ActionSequence, string UserID, string UserInit, int Amount, int GiroBetRef, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.RegisterAccActionRequest inValue = new Galsarix.Ics.ServiceContracts.RegisterAccActionRequest();
            inValue.AWSROBLAccgiro = AWSROBLAccgiro;
            inValue.ActionSequence = ActionSequence;
            inValue.UserID = UserID;
            inValue.UserInit = UserInit;
            inValue.Amount = Amount;
            inValue.GiroBetRef = GiroBetRef;
            inValue.AuthObj = AuthObj;
            Galsarix.Ics.ServiceContracts.RegisterAccActionResponse retVal = ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).RegisterAccAction(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.RegisterAccActionResponse> Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.RegisterAccActionAsync(Galsarix.Ics.ServiceContracts.RegisterAccActionRequest request) {
            return base.Channel.RegisterAccActionAsync(request);
        }
        
        public System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.RegisterAccActionResponse> RegisterAccActionAsync(Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1 AWSROBLAccgiro, int ActionSequence, string UserID, string UserInit, int Amount, int GiroBetRef, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.RegisterAccActionRequest inValue = new Galsarix.Ics.ServiceContracts.RegisterAccActionRequest();
            inValue.AWSROBLAccgiro = AWSROBLAccgiro;
            inValue.ActionSequence = ActionSequence;
            inValue.UserID = UserID;
            inValue.UserInit = UserInit;
            inValue.Amount = Amount;
            inValue.GiroBetRef = GiroBetRef;
            inValue.AuthObj = AuthObj;
            return ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).RegisterAccActionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrResponse Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.GetAccGiroOnGiroNoAndOfficenmbr(Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrRequest request) {
            return base.Channel.GetAccGiroOnGiroNoAndOfficenmbr(request);
        }
        
        public Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1[] GetAccGiroOnGiroNoAndOfficenmbr(int GiroNo, int Officenmbr, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrRequest inValue = new Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrRequest();
            inValue.GiroNo = GiroNo;
            inValue.Officenmbr = Officenmbr;
            inValue.AuthObj = AuthObj;
            Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrResponse retVal = ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).GetAccGiroOnGiroNoAndOfficenmbr(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrResponse> Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.GetAccGiroOnGiroNoAndOfficenmbrAsync(Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrRequest request) {
            return base.Channel.GetAccGiroOnGiroNoAndOfficenmbrAsync(request);
        }
        
        public System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrResponse> GetAccGiroOnGiroNoAndOfficenmbrAsync(int GiroNo, int Officenmbr, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrRequest inValue = new Galsarix.Ics.ServiceContracts.GetAccGiroOnGiroNoAndOfficenmbrRequest();
            inValue.GiroNo = GiroNo;
            inValue.Officenmbr = Officenmbr;
            inValue.AuthObj = AuthObj;
            return ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).GetAccGiroOnGiroNoAndOfficenmbrAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusResponse Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.GetAccGiroOnStatus(Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusRequest request) {
            return base.Channel.GetAccGiroOnStatus(request);
        }
        
        public Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1[] GetAccGiroOnStatus(int Status, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusRequest inValue = new Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusRequest();
            inValue.Status = Status;
            inValue.AuthObj = AuthObj;
            Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusResponse retVal = ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).GetAccGiroOnStatus(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusResponse> Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.GetAccGiroOnStatusAsync(Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusRequest request) {
            return base.Channel.GetAccGiroOnStatusAsync(request);
        }
        
        public System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusResponse> GetAccGiroOnStatusAsync(int Status, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusRequest inValue = new Galsarix.Ics.ServiceContracts.GetAccGiroOnStatusRequest();
            inValue.Status = Status;
            inValue.AuthObj = AuthObj;
            return ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).GetAccGiroOnStatusAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrResponse Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.GetAccgiroOnGironr(Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrRequest request) {
            return base.Channel.GetAccgiroOnGironr(request);
        }
        
        public Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1[] GetAccgiroOnGironr(int Gironr, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrRequest inValue = new Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrRequest();
            inValue.Gironr = Gironr;
            inValue.AuthObj = AuthObj;
            Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrResponse retVal = ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).GetAccgiroOnGironr(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrResponse> Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.GetAccgiroOnGironrAsync(Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrRequest request) {
            return base.Channel.GetAccgiroOnGironrAsync(request);
        }
        
        public System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrResponse> GetAccgiroOnGironrAsync(int Gironr, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrRequest inValue = new Galsarix.Ics.ServiceContracts.GetAccgiroOnGironrRequest();
            inValue.Gironr = Gironr;
            inValue.AuthObj = AuthObj;
            return ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).GetAccgiroOnGironrAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Galsarix.Ics.ServiceContracts.StoreResponse1 Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.Store(Galsarix.Ics.ServiceContracts.StoreRequest1 request) {
            return base.Channel.Store(request);
        }
        
        public Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1 Store(Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1 AWSROBLAccgiro, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.StoreRequest1 inValue = new Galsarix.Ics.ServiceContracts.StoreRequest1();
            inValue.AWSROBLAccgiro = AWSROBLAccgiro;
            inValue.AuthObj = AuthObj;
            Galsarix.Ics.ServiceContracts.StoreResponse1 retVal = ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).Store(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.StoreResponse1> Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1.StoreAsync(Galsarix.Ics.ServiceContracts.StoreRequest1 request) {
            return base.Channel.StoreAsync(request);
        }
        
        public System.Threading.Tasks.Task<Galsarix.Ics.ServiceContracts.StoreResponse1> StoreAsync(Galsarix.Ics.ServiceContracts.TAWSROBLAccgiro_v1 AWSROBLAccgiro, Galsarix.Ics.ServiceContracts.TAuthObj AuthObj) {
            Galsarix.Ics.ServiceContracts.StoreRequest1 inValue = new Galsarix.Ics.ServiceContracts.StoreRequest1();
            inValue.AWSROBLAccgiro = AWSROBLAccgiro;
            inValue.AuthObj = AuthObj;
            return ((Galsarix.Ics.ServiceContracts.IAWSBLAccgiro_v1)(this)).StoreAsync(inValue);
        }
    }
}

#pragma warning restore 1591
