/*
 * WCF contract through which a client submits invoices or vouchers. Both operations declare
 * ValidationFault, so a rejected submission reaches the caller as a typed fault carrying a message
 * rather than an untyped error.
 */
using System.ServiceModel;
using Galsarix.Ics.ServiceContracts.Exceptions;

namespace Galsarix.Ics.ServiceContracts
{
    [ServiceContract]
    public interface IUserService
    {
        [OperationContract]
        [FaultContract(typeof(ValidationFault))]
        void PostInvoices(ClientCredentials credentials, string batchName, CreditorInfo creditorInfo, Invoice[] invoices, string outboxKey);

        [OperationContract]
        [FaultContract(typeof(ValidationFault))]
        PostVouchersResult PostVouchers(PostVouchersData data);
    }
}
