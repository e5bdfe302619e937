using System.ServiceModel;
using System.Threading.Tasks;
using TSec;
using Galsarix.Shared.WCF.Interfaces;
using System.Xml.Serialization;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class AWSBLAccaction_v1Client : System.ServiceModel.ClientBase<IAWSBLAccaction_v1>, IAWSBLAccaction_v1 {
    
    public AWSBLAccaction_v1Client() {
    }
    
    public AWSBLAccaction_v1Client(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public AWSBLAccaction_v1Client(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public AWSBLAccaction_v1Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public AWSBLAccaction_v1Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetAccactionOnGironrResponse IAWSBLAccaction_v1.GetAccactionOnGironr(GetAccactionOnGironrRequest request) {
        return base.Channel.GetAccactionOnGironr(request);
    }
    
    public TAWSROBLAccaction_v1[] GetAccactionOnGironr(int Gironr, TAuthObj AuthObj) {
        GetAccactionOnGironrRequest inValue = new GetAccactionOnGironrRequest();
        inValue.Gironr = Gironr;
        inValue.AuthObj = AuthObj;
        GetAccactionOnGironrResponse retVal = ((IAWSBLAccaction_v1)(this)).GetAccactionOnGironr(inValue);
        return retVal.@return;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetAccactionOnGironrResponse> IAWSBLAccaction_v1.GetAccactionOnGironrAsync(GetAccactionOnGironrRequest request) {
        return base.Channel.GetAccactionOnGironrAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetAccactionOnGironrResponse> GetAccactionOnGironrAsync(int Gironr, TAuthObj AuthObj) {
        GetAccactionOnGironrRequest inValue = new GetAccactionOnGironrRequest();
        inValue.Gironr = Gironr;
        inValue.AuthObj = AuthObj;
        return ((IAWSBLAccaction_v1)(this)).GetAccactionOnGironrAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetAccactionOnAcctypeidResponse IAWSBLAccaction_v1.GetAccactionOnAcctypeid(GetAccactionOnAcctypeidRequest request) {
        return base.Channel.GetAccactionOnAcctypeid(request);
    }
    
    public TAWSROBLAccaction_v1[] GetAccactionOnAcctypeid(int Acctypeid, TAuthObj AuthObj) {
        GetAccactionOnAcctypeidRequest inValue = new GetAccactionOnAcctypeidRequest();
        inValue.Acctypeid = Acctypeid;
        inValue.AuthObj = AuthObj;
        GetAccactionOnAcctypeidResponse retVal = ((IAWSBLAccaction_v1)(this)).GetAccactionOnAcctypeid(inValue);
        return retVal.@return;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetAccactionOnAcctypeidResponse> IAWSBLAccaction_v1.GetAccactionOnAcctypeidAsync(GetAccactionOnAcctypeidRequest request) {
        return base.Channel.GetAccactionOnAcctypeidAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetAccactionOnAcctypeidResponse> GetAccactionOnAcctypeidAsync(int Acctypeid, TAuthObj AuthObj) {
        GetAccactionOnAcctypeidRequest inValue = new GetAccactionOnAcctypeidRequest();
        inValue.Acctypeid = Acctypeid;
        inValue.AuthObj = AuthObj;
        return ((IAWSBLAccaction_v1)(this)).GetAccactionOnAcctypeidAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetAccactionOnUseridResponse IAWSBLAccaction_v1.GetAccactionOnUserid(GetAccactionOnUseridRequest request) {
        return base.Channel.GetAccactionOnUserid(request);
    }
    
    public TAWSROBLAccaction_v1[] GetAccactionOnUserid(string Userid, TAuthObj AuthObj) {
        GetAccactionOnUseridRequest inValue = new GetAccactionOnUseridRequest();
        inValue.Userid = Userid;
        inValue.AuthObj = AuthObj;
        GetAccactionOnUseridResponse retVal = ((IAWSBLAccaction_v1)(this)).GetAccactionOnUserid(inValue);
        return retVal.@return;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetAccactionOnUseridResponse> IAWSBLAccaction_v1.GetAccactionOnUseridAsync(GetAccactionOnUseridRequest request) {
        return base.Channel.GetAccactionOnUseridAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetAccactionOnUseridResponse> GetAccactionOnUseridAsync(string Userid, TAuthObj AuthObj) {
        GetAccactionOnUseridRequest inValue = new GetAccactionOnUseridRequest();
        inValue.Userid = Userid;
        inValue.AuthObj = AuthObj;
        return ((IAWSBLAccaction_v1)(this)).GetAccactionOnUseridAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    GetAccactionOnRecnrResponse IAWSBLAccaction_v1.GetAccactionOnRecnr(GetAccactionOnRecnrRequest request) {
        return base.Channel.GetAccactionOnRecnr(request);
    }
    
    public TAWSROBLAccaction_v1[] GetAccactionOnRecnr(int Recnr, TAuthObj AuthObj) {
        GetAccactionOnRecnrRequest inValue = new GetAccactionOnRecnrRequest();
        inValue.Recnr = Recnr;
        inValue.AuthObj = AuthObj;
        GetAccactionOnRecnrResponse retVal = ((IAWSBLAccaction_v1)(this)).GetAccactionOnRecnr(inValue);
        return retVal.@return;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<GetAccactionOnRecnrResponse> IAWSBLAccaction_v1.GetAccactionOnRecnrAsync(GetAccactionOnRecnrRequest request) {
        return base.Channel.GetAccactionOnRecnrAsync(request);
    }
    
    public System.Threading.Tasks.Task<GetAccactionOnRecnrResponse> GetAccactionOnRecnrAsync(int Recnr, TAuthObj AuthObj) {
        GetAccactionOnRecnrRequest inValue = new GetAccactionOnRecnrRequest();
        inValue.Recnr = Recnr;
        inValue.AuthObj = AuthObj;
        return ((IAWSBLAccaction_v1)(this)).GetAccactionOnRecnrAsync(inValue);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    StoreResponse IAWSBLAccaction_v1.Store(StoreRequest request) {
        return base.Channel.Store(request);
    }
    
    public TAWSROBLAccaction_v1 Store(TAWSROBLAccaction_v1 AWSROBLAccaction, TAuthObj AuthObj) {
        StoreRequest inValue = new StoreRequest();
        inValue.AWSROBLAccaction = AWSROBLAccaction;
        inValue.AuthObj = AuthObj;
        StoreResponse retVal = ((IAWSBLAccaction_v1)(this)).Store(inValue);
        return retVal.@return;
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.Threading.Tasks.Task<StoreResponse> IAWSBLAccaction_v1.StoreAsync(StoreRequest request) {
        return base.Channel.StoreAsync(request);
    }
    
    public System.Threading.Tasks.Task<StoreResponse> StoreAsync(TAWSROBLAccaction_v1 AWSROBLAccaction, TAuthObj AuthObj) {
        StoreRequest inValue = new StoreRequest();
        inValue.AWSROBLAccaction = AWSROBLAccaction;
        inValue.AuthObj = AuthObj;
        return ((IAWSBLAccaction_v1)(this)).StoreAsync(inValue);
    }
}
