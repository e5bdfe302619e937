/*
 * Read-only view of a creditor: name, organisation number, contact fields, an address and bank
 * account from the contracts namespace, default currency code and number.
 */
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public interface ICreditor
    {
        string Name { get; }
        string OrganisationNumber { get; }
        IAddress Address { get; }
        string CultureName { get; }
        string Phone { get; }
        string Email { get; }
        string BillingEmail { get; }
        IBankAccount BankAccount { get; }
        string DefaultCurrencyCode { get; }
        string Number { get; }
        string Website { get; }
    }
}
