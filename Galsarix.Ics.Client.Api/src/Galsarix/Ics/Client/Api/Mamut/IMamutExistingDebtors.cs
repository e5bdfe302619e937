/*
 * Contract that tells whether a debtor number is already known.
 */
namespace Galsarix.Ics.Client.Api.Mamut
{
    public interface IMamutExistingDebtors
    {
        bool Exists(string debtorNumber);
    }
}
