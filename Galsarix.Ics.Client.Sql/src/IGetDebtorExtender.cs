/*
 * Returns a Debtor given an input Debtor, a data reader and two flags.
 */
using Galsarix.Ics.ServiceContracts;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public interface IGetDebtorExtender
    {
        Debtor GetDebtor(Debtor debtor, IDataReader reader, bool includeAddress, bool allowEmptyNumber);
    }
}
