using System;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="urn:http://systemx.no/SystemXIntegrationServer", ConfigurationName="IAWSBLAccgiro_v1")]
public interface IAWSBLAccgiro_v1 {
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#RegisterPayment", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TRightsToken))]
    RegisterPaymentResponse RegisterPayment(RegisterPaymentRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#RegisterPayment", ReplyAction="*")]
    System.Threading.Tasks.Task<RegisterPaymentResponse> RegisterPaymentAsync(RegisterPaymentRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#RegisterAccAction", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TRightsToken))]
    RegisterAccActionResponse RegisterAccAction(RegisterAccActionRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#RegisterAccAction", ReplyAction="*")]
    System.Threading.Tasks.Task<RegisterAccActionResponse> RegisterAccActionAsync(RegisterAccActionRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#GetAccGiroOnGiroNoAndOfficenmbr", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TRightsToken))]
    GetAccGiroOnGiroNoAndOfficenmbrResponse GetAccGiroOnGiroNoAndOfficenmbr(GetAccGiroOnGiroNoAndOfficenmbrRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#GetAccGiroOnGiroNoAndOfficenmbr", ReplyAction="*")]
    System.Threading.Tasks.Task<GetAccGiroOnGiroNoAndOfficenmbrResponse> GetAccGiroOnGiroNoAndOfficenmbrAsync(GetAccGiroOnGiroNoAndOfficenmbrRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#GetAccGiroOnStatus", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TRightsToken))]
    GetAccGiroOnStatusResponse GetAccGiroOnStatus(GetAccGiroOnStatusRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#GetAccGiroOnStatus", ReplyAction="*")]
    System.Threading.Tasks.Task<GetAccGiroOnStatusResponse> GetAccGiroOnStatusAsync(GetAccGiroOnStatusRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#GetAccgiroOnGironr", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TRightsToken))]
    GetAccgiroOnGironrResponse GetAccgiroOnGironr(GetAccgiroOnGironrRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#GetAccgiroOnGironr", ReplyAction="*")]
    System.Threading.Tasks.Task<GetAccgiroOnGironrResponse> GetAccgiroOnGironrAsync(GetAccgiroOnGironrRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#Store", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TRightsToken))]
    StoreResponse1 Store(StoreRequest1 request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="urn:AWSBLAccgiro_v1-IAWSBLAccgiro_v1#Store", ReplyAction="*")]
    System.Threading.Tasks.Task<StoreResponse1> StoreAsync(StoreRequest1 request);
}
