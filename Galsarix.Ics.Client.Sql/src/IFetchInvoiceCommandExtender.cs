/*
 * Declares a hook that returns an invoice-fetch command, given the original command, connection,
 * transaction, open-only flag and range.
 */
using System.Data.Common;

namespace Galsarix.Ics.Client.Sql
{
    using System.Data;
    using Galsarix.Ics.ServiceContracts;

    public interface IFetchInvoiceCommandExtender
    {
        IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range);
    }
}
