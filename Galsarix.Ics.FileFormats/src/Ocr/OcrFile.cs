/*
 * Parses OCR text into jobs keyed by job number, in one pass over the records yielded by
 * OcrFileIterator. While looping, Create keeps two pieces of state. The current job is opened by a
 * start record and closed by a matching stop record. The current transaction is opened by an
 * amount-1 or information record and may be completed by an amount-2 record. Every record seen
 * while a job is open is added to that job's record list, including the job's own start and stop
 * records; the sending start and stop records are stored separately. Any failure is rethrown
 * wrapped with the offending record's type and raw text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrFile
    {
        /// <summary>
        /// Jobs indexed by JobStart.JobNumber; a second job with the same number makes parsing
        /// fail.
        /// </summary>
        private readonly Dictionary<int, IOcrJobInfo> _jobInfos = new Dictionary<int, IOcrJobInfo>();

        public OcrFile(Stream stream)
        {
            // Input is decoded as Windows code page 1252, and disposing the StreamReader also
            // closes the passed stream.
            using (var streamReader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                Create(streamReader);
            }
        }

        /// <summary>
        /// The reader is used as given and is not disposed here; closing it is left to the caller.
        /// </summary>
        public OcrFile(TextReader reader)
        {
            Create(reader);
        }

        private void Create(TextReader reader)
        {
            // The current open job and transaction. Both are null outside a job and are reset
            // together when a stop record closes the job.
            IOcrJobInfo job = null;
            IOcrTransaction transaction = null;

            // Nothing is checked after the loop, so a job still open when the input ends stays in
            // the dictionary with JobEnd unset.
            foreach (var record in new OcrFileIterator(reader))
            {
                try
                {
                    // A sending start or stop record only replaces the stored one, so when a file
                    // has several, the last of each wins.
                    if (record is IOcrStartSendingRecord)
                    {
                        SendingStartRecord = (IOcrStartSendingRecord)record;
                    }

                    else if (record is IOcrStopSendingRecord)
                    {
                        SendingStopRecord = (IOcrStopSendingRecord) record;
                    }

                    else if (record is IAvtalegiroInformationJobRecord)
                    {
                        // A start record while another job is open means that job had no stop
                        // record, and this is rejected.
                        if (job != null)
                        {
                            throw new InvalidOperationException("No job end record found for " + job);
                        }
                        job = new AvtalegiroInformationJobInfo((IAvtalegiroInformationJobRecord) record);

                        // A duplicate job number throws before the new job is added, and the outer
                        // catch wraps the error.
                        if (_jobInfos.ContainsKey(job.JobStart.JobNumber))
                        {
                            throw new Exception("Job " + job.JobStart.JobNumber + " does already exist");
                        }
                        _jobInfos.Add(job.JobStart.JobNumber, job);
                    }

                    else if (record is IOcrStartDirekteRemitteringJobRecord)
                    {
                        if (job != null)
                        {
                            throw new InvalidOperationException("No job end record found for " + job);
                        }
                        job = new DirekteRemitteringJobInfo((IOcrStartDirekteRemitteringJobRecord) record);

                        if (_jobInfos.ContainsKey(job.JobStart.JobNumber))
                        {
                            throw new Exception("Job " + job.JobStart.JobNumber + " does already exist");
                        }
                        _jobInfos.Add(job.JobStart.JobNumber, job);
                    }

                    else if (record is IOcrStartAutogiroJobRecord)
                    {
                        if (job != null)
                        {
                            throw new InvalidOperationException("No job end record found for " + job);
                        }
                        job = new AutogiroJobInfo((IOcrStartAutogiroJobRecord) record);

                        if (_jobInfos.ContainsKey(job.JobStart.JobNumber))
                        {
                            throw new Exception("Job " + job.JobStart.JobNumber + " does already exist");
                        }
                        _jobInfos.Add(job.JobStart.JobNumber, job);
                    }

                    else if (record is IOcrStartJobRecord)
                    {
                        // This is reached only after the specific start types above failed to
                        // match. The Autogiro start wrapper derives from the generic start
                        // wrapper, so moving this check earlier would open Autogiro jobs as plain
                        // OCR jobs.
                        if (job != null)
                        {
                            throw new InvalidOperationException("No job end record found for " + job);
                        }
                        job = new OcrJobInfo((IOcrStartJobRecord) record);

                        if (_jobInfos.ContainsKey(job.JobStart.JobNumber))
                        {
                            throw new Exception("Job " + job.JobStart.JobNumber + " does already exist");
                        }
                        _jobInfos.Add(job.JobStart.JobNumber, job);
                    }

                    // This runs after the start checks and before the stop checks, so a job's
                    // start and stop records both end up in its Records list.
                    if (job != null)
                    {
                        job.AddRecord(record);
                    }

                    // Transaction records are tested in a second chain. The Autogiro and
                    // direct-remittance types come before the generic IOcrAmount1Record and
                    // IOcrAmount2Record checks, and a record matching one branch is not tested
                    // against the later ones.
                    if (record is IAvtalegiroInformationRecord)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected Avtalegiro information record with no current job" + Environment.NewLine + record.Raw);
                        }
                        // Each amount-1 or information record becomes the new current transaction,
                        // replacing any earlier one in the same job.
                        transaction = new AvtalegiroInformationTransaction((IAvtalegiroInformationRecord) record);
                        job.AddTransaction(transaction);
                    }

                    else if (record is IOcrDirekteRemitteringAmount1Record)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected Direkte Remittering Amount1 record with no current job" + Environment.NewLine + record.Raw);
                        }
                        transaction = new OcrDirekteRemitteringTransaction((IOcrDirekteRemitteringAmount1Record) record);
                        job.AddTransaction(transaction);
                    }

                    else if (record is IAutogiroAmount1Record)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected Autogiro Amount1 record with no current job" + Environment.NewLine + record.Raw);
                        }
                        transaction = new AutogiroTransaction((IAutogiroAmount1Record) record);
                        job.AddTransaction(transaction);
                    }

                    else if (record is IOcrAmount1Record)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected Amount1 record with no current job" + Environment.NewLine + record.Raw);
                        }
                        transaction = new OcrTransaction((IOcrAmount1Record) record);
                        job.AddTransaction(transaction);
                    }

                    else if (record is IAutogiroAmount2Record)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected amount2 with no current job");
                        }

                        // An amount-2 record must come after an Autogiro amount-1 record in the
                        // open job. It overwrites any Amount2 already set, and it also stays in
                        // the job's Records list.
                        var currentTransaction = transaction as AutogiroTransaction;
                        if (!(transaction is AutogiroTransaction))
                        {
                            throw new InvalidOperationException("Unexpected amount2 with no current Autogiro transaction");
                        }

                        var amount2Record = (IAutogiroAmount2Record) record;
                        currentTransaction.Amount2 = amount2Record;
                    }

                    else if (record is IOcrAmount2Record)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected amount2 with no current job");
                        }

                        // The same rule applies to generic OCR transactions: the current
                        // transaction must be an OcrTransaction, or parsing fails.
                        var currentTransaction = transaction as OcrTransaction;
                        if (!(transaction is OcrTransaction))
                        {
                            throw new InvalidOperationException("Unpexpected amount2 with no current OCR transaction");
                        }

                        var amount2Record = (IOcrAmount2Record) record;
                        currentTransaction.Amount2 = amount2Record;
                    }

                    else if (record is IOcrStopAutogiroJobRecord)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected Autogiro job stop record with no current job");
                        }
                        // A stop record must match the kind of the open job. The job keeps the
                        // stop record as JobEnd, then job and transaction are both cleared, so any
                        // amount record before the next start record fails.
                        if (!(job is AutogiroJobInfo))
                        {
                            throw new Exception("Unexpected Autogiro stop job record when current job is " + job);
                        }
                        job.JobEnd = (IOcrStopAutogiroJobRecord) record;

                        job = null;
                        transaction = null;
                    }

                    else if (record is IOcrStopDirekteRemitteringJobRecord)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected Direkte Remittering job stop record with no current job");
                        }
                        if (!(job is DirekteRemitteringJobInfo))
                        {
                            throw new Exception("Unexpected Direkte Remittering stop job record when current job is " + job);
                        }
                        job.JobEnd = (IOcrStopDirekteRemitteringJobRecord) record;

                        job = null;
                        transaction = null;
                    }

                    else if (record is IOcrStopAvtalegiroJobRecord)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected Avtalegiro job stop record with no current job");
                        }
                        // The Avtalegiro stop record closes only an information job and is stored
                        // through the generic stop interface.
                        if (!(job is AvtalegiroInformationJobInfo))
                        {
                            throw new Exception("Unexpected OCR stop job record when current job is " + job);
                        }
                        job.JobEnd = (IOcrStopJobRecord) record;

                        job = null;
                        transaction = null;
                    }

                    else if (record is IOcrStopJobRecord)
                    {
                        if (job == null)
                        {
                            throw new InvalidOperationException("Unexpected OCR job stop record with no current job");
                        }
                        if (!(job is OcrJobInfo))
                        {
                            throw new Exception("Unexpected OCR stop job record when current job is " + job);
                        }
                        job.JobEnd = (IOcrStopJobRecord) record;

                        job = null;
                        transaction = null;
                    }
                }
                catch (Exception ex)
                {
                    // Every failure is wrapped here, including the exceptions thrown above, so the
                    // message names the record type and its raw 80 characters while the inner
                    // exception keeps the detail.
                    throw new Exception("Failed to handle " + record.GetType().Name + Environment.NewLine + record.Raw, ex);
                }
            }
        }

        public IEnumerable<IOcrJobInfo> Jobs
        {
            // Exposes the parsed jobs as the dictionary's value collection.
            get { return _jobInfos.Values; }
        }

        /// <summary>
        /// Returns default(T), which is null for reference types, when the number is unknown. An
        /// existing job of a different type makes the cast throw InvalidCastException.
        /// </summary>
        public T GetJob<T>(int number) where T : IOcrJobInfo
        {
            if (_jobInfos.ContainsKey(number))
            {
                return (T)_jobInfos[number];
            }
            return default(T);
        }

        /// <summary>
        /// Null when the input had no sending stop record; the same holds for the start record
        /// below.
        /// </summary>
        public IOcrStopSendingRecord SendingStopRecord { get; private set; }

        public IOcrStartSendingRecord SendingStartRecord { get; private set; }
    }
}
