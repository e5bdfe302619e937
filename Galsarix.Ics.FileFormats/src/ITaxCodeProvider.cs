/*
 * Maps tax codes both ways with VatClass, or derives one from a ledger transaction.
 */
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public interface ITaxCodeProvider
    {
        string Get(ILedgerTransaction transaction);
        string Get(VatClass vatClass);
        VatClass Get(string taxCode);
    }
}
