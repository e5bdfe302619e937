using System;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// The paying party of creditor payment files, filled in by the payment readers.
    /// </summary>
    [Serializable]
    public class Creditor : ICreditor
    {
        public string Name { get; set; }
        public string OrganisationNumber { get; set; }
        public Address Address { get; set; }
        IAddress ICreditor.Address => Address;
        public string CultureName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string BillingEmail { get; set; }
        public BankAccount BankAccount { get; set; }
        IBankAccount ICreditor.BankAccount => BankAccount;
        public string DefaultCurrencyCode { get; set; }
        public string Number { get; set; }
        public string Website { get; set; }
    }
}
