/*
 * Checks a parsed OCR file for consistency and returns every problem as a warning instead of
 * throwing. The one-argument Validate checks the fixed codes of the sending start and stop records
 * and compares the stop record's totals with sums over all jobs. For each job it then checks start
 * and end presence, job-end totals, amount record pairs and format codes. The two-argument
 * Validate runs that first and then compares the file with the payment vouchers. An empty result
 * means no check failed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public static class OcrValidator
    {
        /// <summary>
        /// Payments are enumerated twice, once for Count and once for Sum, so a lazily built
        /// sequence is evaluated twice.
        /// </summary>
        public static IEnumerable<OcrValidationWarning> Validate(this OcrFile file, IEnumerable<IVoucher> payments)
        {
            var result = new List<OcrValidationWarning>();
            result.AddRange(file.Validate());
            // Check count
            var paymentCount = payments.Count();
            // Counts transactions across all jobs, so jobs with 3 and 2 transactions match 5
            // payments.
            var transactionCount = file.Jobs.Sum(j => j.Transactions.Count());
            if (transactionCount != paymentCount)
            {
                result.Add("Number of transactions in OCR (" + transactionCount + ") does not match number of payments (" + paymentCount + ")");
            }
            // Check sum
            var transactionAmountSum = -file.Jobs.Sum(j => j.Transactions.Sum(t => t.Amount));
            var invoiceAmountSum = payments.Sum(p => p.Amount);
            if (transactionAmountSum != invoiceAmountSum)
            {
                result.Add("Sum of transactions in OCR (" + transactionAmountSum + ") does not match payments sum (" + invoiceAmountSum + ")");
            }
            return result;
        }

        /// <summary>
        /// Never returns null. A missing start or stop record adds one warning and skips that
        /// record's other checks, while the job checks still run.
        /// </summary>
        public static IEnumerable<OcrValidationWarning> Validate(this OcrFile file)
        {
            var result = new List<OcrValidationWarning>();

            if (file.SendingStartRecord == null)
            {
                result.Add("No sending start record");
            }
            else
            {
                // The start record must have format NY, service 0, type 0 and record type 10, and
                // each mismatch adds its own warning.
                if (file.SendingStartRecord.FormatCode != "NY")
                {
                    result.Add("Format code should always be NY, was " + file.SendingStartRecord.FormatCode + " for start record");
                }
                if (file.SendingStartRecord.Service != 0)
                {
                    result.Add("Sending start record should always have service code 0");
                }
                if (file.SendingStartRecord.TypeNumber != 0)
                {
                    result.Add("Sending start record should always have type 0");
                }
                if (file.SendingStartRecord.RecordType != 10)
                {
                    result.Add("Sending start record should always have record type 10");
                }
            }

            if (file.SendingStopRecord == null)
            {
                result.Add("No sending stop record");
            }
            else
            {
                if (file.SendingStopRecord.FormatCode != "NY")
                {
                    result.Add("Format code should always be NY, was " + file.SendingStopRecord.FormatCode + " for stop record");
                }
                if (file.SendingStopRecord.Service != 0)
                {
                    result.Add("Sending stop record should always have service code 0");
                }
                if (file.SendingStopRecord.TypeNumber != 0)
                {
                    result.Add("Sending stop record should always have type 0");
                }
                if (file.SendingStopRecord.RecordType != 89)
                {
                    result.Add("Sending stop record should always have record type 89");
                }
                // Sum for whole file
                var transactionCount = file.SendingStopRecord.TransactionCount;
                // Counts every job's transactions, including jobs that have no start or end
                // record.
                var totalTransactionCount = file.Jobs.Sum(a => a.Transactions.Count());
                if (transactionCount != totalTransactionCount)
                {
                    result.Add("Number of transactions in file (" + totalTransactionCount + ") does not match count in stop record (" + transactionCount + ")");
                }
                // Unlike the payment check, this sum is compared without negation and must equal
                // the plain sum of transaction amounts exactly.
                var amountSum = file.SendingStopRecord.AmountSum;
                var jobAmountSum = file.Jobs.Sum(j => j.Transactions.Sum(t => t.Amount));
                if (amountSum != jobAmountSum)
                {
                    result.Add("Sum of amount records (" + jobAmountSum + ") does not match amount in sending stop record (" + amountSum + ")");
                }
            }

            foreach (var job in file.Jobs)
            {
                // A missing start record is reported, but the job is still checked.
                if (job.JobStart == null)
                {
                    result.Add(job + " does not have start record");
                }

                // Job-end totals are checked only when an end record exists; otherwise one warning
                // replaces all three checks.
                if (job.JobEnd != null)
                {
                    if (job.JobEnd.AmountSum != job.Transactions.Sum(t => t.Amount))
                    {
                        result.Add("Sum " + job.Transactions.Sum(t => t.Amount) + " of amount records does not match job sum " +
                                   job.JobEnd.AmountSum + " for " + job);
                    }
                    // The transaction count comes from the job's records of type
                    // IOcrTransactionStartRecord, not from job.Transactions.
                    var jobTransactionCount = job.Records.OfType<IOcrTransactionStartRecord>().Count();
                    if (job.JobEnd.TransactionCount != jobTransactionCount)
                    {
                        result.Add("Number of amount1records " + jobTransactionCount + " does not match job transaction count " +
                                   job.JobEnd.TransactionCount + " for " + job);
                    }
                    // The count of job.Records is compared as-is with the record count stored in
                    // the end record.
                    var recordCount = job.Records.Count();
                    var recordCountInEnd = job.JobEnd.RecordCount;
                    if (recordCount != recordCountInEnd)
                    {
                        result.Add("Number of job records (" + recordCount + ") does not match count in job end record (" +
                                   recordCountInEnd + ") for " + job);
                    }

                }
                else
                {
                    result.Add(job + " does not have end record, could not verify amounts");
                }
                // Check amount1 and 2 on each transaction
                foreach (var transaction in job.Transactions.OfType<OcrTransaction>())
                {
                    // The constructor rejects a null Amount1, so in practice this fires when
                    // Amount2 was never set.
                    if (transaction.Amount1 == null || transaction.Amount2 == null)
                    {
                        result.Add("Both amount record 1 and 2 should be present on transaction");
                    }
                    else
                    {
                        // Both amount records must have service 9, and one warning covers either
                        // mismatch.
                        if (transaction.Amount1.Service != 9 || transaction.Amount2.Service != 9)
                        {
                            result.Add("Service code should always be 09 for amount records");
                        }
                    }
                }

                // Copies the job's records so that JobStart and JobEnd can join the format check
                // without changing the job's own list.
                var setRecords = new List<IOcrRecord>(job.Records);
                if (job.JobStart != null)
                {
                    setRecords.Add(job.JobStart);
                }

                if (job.JobEnd != null)
                {
                    setRecords.Add(job.JobEnd);
                }

                foreach (var record in setRecords)
                {
                    // The warning quotes the record's raw text so the failing line can be found.
                    if (record.FormatCode != "NY")
                    {
                        result.Add("Format code should always be NY, was " + record.FormatCode + " for record " + (record.Raw));
                    }
                }
            }
            return result;
        }
    }
}
