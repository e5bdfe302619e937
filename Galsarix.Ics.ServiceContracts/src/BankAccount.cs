/*
 * Serializable bank account record of owner, account number, bank, BIC and IBAN strings,
 * implementing the FileFormats IBankAccount interface.
 */
using System.Runtime.Serialization;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class BankAccount : FileFormats.IBankAccount
    {
        [DataMember]
        public string Owner { get; set; }

        [DataMember]
        public string AccountNumber { get; set; }

        [DataMember]
        public string Bank { get; set; }

        [DataMember]
        public string Bic { get; set; }

        [DataMember]
        public string Iban { get; set; }
    }
}
