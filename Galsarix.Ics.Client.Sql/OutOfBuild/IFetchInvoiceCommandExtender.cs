/*
 * Contract that receives an existing invoice-fetch command with the export range and open-only
 * flag, and returns a command.
 */
using System;
using System.Data;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public interface IFetchInvoiceCommandExtender
    {
        IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range);
    }
}
