#pragma warning disable 1591

namespace Galsarix.Ics.Client.Api.VismaGlobalRGWebservice {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.pcss.no/", ConfigurationName="VismaGlobalRGWebservice.Service1Soap")]
    public interface Service1Soap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.pcss.no/GlobalLogon", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GlobalLogon(string Server, string Klient, string Bapi, string Bruker, string Passord);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.pcss.no/GlobalLogoff", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GlobalLogoff();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.pcss.no/CreateBatch", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object CreateBatch(string PostingDate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.pcss.no/WriteBatchLine", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object WriteBatchLine(string BatchNo, string EntryDate, string VoucherNo, string VoucherDate, string VoucherTypeNo, string VoucherText, string DepNo, string ProjectNo, string DebitAccountNo, string CreditAccountNo, string VatCode, string CurrencyNo, string ExchangeRate, string ExchangeAmount, string Amount, string ContraEntryNo, string DueDate, string ContraEntryChainNo, string Quantity, string Kid, string TaxClass, string SLAccount, string SuppliersInvoiceNo, string RemittanceProfileNo, string ProductNo, string EmployeeNo, string ExtraCostUnitINo, string ExtraCostUnitIINo, string ExtraCostUnitIIINo, string ExtraCostUnitIVNo, string RefID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.pcss.no/SaveBatch", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object SaveBatch();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.pcss.no/CancelBatch", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object CancelBatch();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.pcss.no/UpdateBatch", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object UpdateBatch(int BatchNo);
    }
}

#pragma warning restore 1591
