/*
 * Serializable creditor record implementing ICreditor, with identity, contact details, default
 * currency, address and bank account. The concrete Address and BankAccount properties are the data
 * members, while explicit interface members expose them as IAddress and IBankAccount.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    [DataContract]
    public class CreditorInfo : ICreditor
    {
        [DataMember]
        public string Number { get; set; } = null!;

        [DataMember]
        public string Name { get; set; } = null!;

        [DataMember]
        public string OrganisationNumber { get; set; } = null!;

        [DataMember]
        public string? CultureName { get; set; }

        [DataMember]
        public string? Phone { get; set; }

        [DataMember]
        public string? Website { get; set; }

        [DataMember]
        public string? Email { get; set; }

        [DataMember]
        public string? BillingEmail { get; set; }

        [DataMember]
        public Address? Address { get; set; }

        /// <summary>
        /// The explicit implementation lets the serialized property keep its concrete type while
        /// still satisfying ICreditor. A null Address yields null here.
        /// </summary>
        IAddress? ICreditor.Address => Address;

        [DataMember]
        public string DefaultCurrencyCode { get; set; } = null!;

        [DataMember]
        public BankAccount? BankAccount { get; set; }

        IBankAccount? ICreditor.BankAccount => BankAccount;
    }
}
