/*
 * Writes a sequence of ledger transactions to a given stream.
 */
using System.Collections.Generic;
using System.IO;

namespace Galsarix.Ics.FileFormats
{
    public interface ITransactionsFileWriter
    {
        void WriteTransactions(Stream stream, IEnumerable<ILedgerTransaction> transactions);
    }
}
