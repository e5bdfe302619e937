/*
 * Builds an in-memory tree of batches and accounts from a stream of parsed DI external-transaction
 * records. Records are read in file order and attached to the most recently opened batch,
 * transaction or account, so the file must open a parent before its children follow. A type 01
 * record opens a batch, a 02 record opens a transaction inside it, and a 03 record completes that
 * transaction. An account 01 record opens an account, and the account 02, 10, 11, 12, 20, 21 and
 * 22 records fill its slots. Any record whose parent is missing, or whose type is not handled,
 * stops the parse with an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
    public class DiExternalTransactionFile
    {
        public List<DiBatch> Batches { get; private set; }
        public List<DiAccount> Accounts { get; private set; }

        /// <summary>
        /// Only the encoding is checked here. After parsing, the StreamReader is disposed, which
        /// also closes the caller's stream, so the stream cannot be reused after construction.
        /// </summary>
        public DiExternalTransactionFile(Stream stream, Encoding encoding)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            using (var reader = new StreamReader(stream, encoding))
            {
                Create(reader);
            }
        }

        /// <summary>
        /// This overload leaves the reader open, so the caller keeps ownership of it and must
        /// dispose it.
        /// </summary>
        public DiExternalTransactionFile(TextReader reader)
        {
            Create(reader);
        }

        /// <summary>
        /// Both lists are recreated on every call, so Batches and Accounts hold only the records
        /// from this reader. Batches and accounts are tracked separately and may interleave freely
        /// in the file.
        /// </summary>
        private void Create(TextReader reader)
        {
            Batches = new List<DiBatch>();
            Accounts = new List<DiAccount>();
            
            var iterator = new DiExternalTransactionFileIterator(reader);

            // These cursors are never reset. A 02 record goes into the latest batch, and a 03
            // record fills the latest transaction even after a new 01 has opened another batch.
            DiBatch currentBatch = null;
            DiTransaction currentTransaction = null;
            DiAccount currentAccount = null;
            foreach (var record in iterator)
            {
                if (record is DiExternalTransaction01Record)
                {
                    currentBatch = new DiBatch((DiExternalTransaction01Record)record);
                    Batches.Add(currentBatch);
                }
                else if (record is DiExternalTransaction02Record)
                {
                    // A 02 record that comes before any 01 record throws, because the transaction
                    // would have no batch to join.
                    if (currentBatch == null)
                    {
                        throw new InvalidOperationException("Record2 with no current batch");
                    }

                    currentTransaction = new DiTransaction((DiExternalTransaction02Record)record);
                    currentBatch.Transactions.Add(currentTransaction);
                }
                else if (record is DiExternalTransaction03Record)
                {
                    // The check only looks at whether some transaction has been opened at all. For
                    // example, the sequence 01, 02, 01, 03 puts the 03 into the transaction from
                    // the first batch.
                    if (currentTransaction == null)
                    {
                        throw new InvalidOperationException("Record3 with no current transaction");
                    }

                    // A second 03 record for the same transaction replaces the first one, and no
                    // error is raised.
                    currentTransaction.Record3 = (DiExternalTransaction03Record) record;
                }
                else if (record is DiExternalTransactionAccount01Record)
                {
                    currentAccount = new DiAccount((DiExternalTransactionAccount01Record) record);
                    Accounts.Add(currentAccount);
                }
                else if (record is DiExternalTransactionAccount02Record)
                {
                    // Each account follow-up record goes into one slot on the current account. A
                    // repeated record type replaces the earlier value, and any of them before an
                    // account 01 record throws.
                    if (currentAccount == null)
                    {
                        throw new InvalidOperationException("Record2 with no current account");
                    }

                    currentAccount.Record2 = (DiExternalTransactionAccount02Record) record;
                }
                else if (record is DiExternalTransactionAccount10Record)
                {
                    if (currentAccount == null)
                    {
                        throw new InvalidOperationException("Record10 with no current account");
                    }

                    currentAccount.Record10 = (DiExternalTransactionAccount10Record)record;
                }
                else if (record is DiExternalTransactionAccount11Record)
                {
                    if (currentAccount == null)
                    {
                        throw new InvalidOperationException("Record11 with no current account");
                    }

                    currentAccount.Record11 = (DiExternalTransactionAccount11Record)record;
                }
                else if (record is DiExternalTransactionAccount12Record)
                {
                    if (currentAccount == null)
                    {
                        throw new InvalidOperationException("Record12 with no current account");
                    }

                    currentAccount.Record12 = (DiExternalTransactionAccount12Record)record;
                }
                else if (record is DiExternalTransactionAccount20Record)
                {
                    if (currentAccount == null)
                    {
                        throw new InvalidOperationException("Record20 with no current account");
                    }

                    currentAccount.Record20 = (DiExternalTransactionAccount20Record)record;
                }
                else if (record is DiExternalTransactionAccount21Record)
                {
                    if (currentAccount == null)
                    {
                        throw new InvalidOperationException("Record21 with no current account");
                    }

                    currentAccount.Record21 = (DiExternalTransactionAccount21Record)record;
                }
                else if (record is DiExternalTransactionAccount22Record)
                {
                    if (currentAccount == null)
                    {
                        throw new InvalidOperationException("Record22 with no current account");
                    }

                    currentAccount.Record22 = (DiExternalTransactionAccount22Record)record;
                }
                else 
                {
                    // Only the listed record classes are accepted, so a new record kind from the
                    // iterator fails here until a branch is added for it.
                    throw new NotImplementedException("Record type "+record.GetType()+" is not implemented");
                }
            }
        }
    }
}
