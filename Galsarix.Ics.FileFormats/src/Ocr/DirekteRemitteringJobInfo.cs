/*
 * Collects one direct remittance job from an OCR file: its start record, an optional end record,
 * and lists of the records and transactions added to it. The typed properties serve direct
 * remittance callers, while the explicit IOcrJobInfo members expose the same data through the
 * general job interfaces. Records and transactions are appended in call order and never removed,
 * and the lists are handed out directly rather than copied.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class DirekteRemitteringJobInfo : IOcrJobInfo
    {
        public DirekteRemitteringJobInfo(IOcrStartDirekteRemitteringJobRecord jobStart)
        {
            // A job cannot exist without its start record, so ToString only reports a missing
            // start if JobStart is later set to null.
            if (jobStart == null) { throw new ArgumentNullException("jobStart"); }

            JobStart = jobStart;
            Transactions = new List<IOcrTransaction>();
            Records = new List<IOcrRecord>();
        }

        public IOcrStartDirekteRemitteringJobRecord JobStart { get; set; }
        /// <summary>
        /// This setter accepts any IOcrStopJobRecord; the type check exists only on the interface
        /// setter below.
        /// </summary>
        public IOcrStopJobRecord JobEnd { get; set; }
        public List<IOcrTransaction> Transactions { get; private set; }
        public List<IOcrRecord> Records { get; private set; }

        public void AddRecord(IOcrRecord record)
        {
            Records.Add(record);
        }

        public void AddTransaction(IOcrTransaction transaction)
        {
            Transactions.Add(transaction);
        }

        public override string ToString()
        {
            return JobStart != null
                ? "Direkte Remittering Job " + JobStart.JobNumber
                : "Direkte Remittering Job (no JobStart record)";
        }

                IOcrStartJobRecord IOcrJobInfo.JobStart { get { return JobStart; } }
                /// <summary>
                /// Through the interface, only a direct remittance stop record is accepted; null
                /// fails the is test too and throws ArgumentException.
                /// </summary>
                IOcrStopJobRecord IOcrJobInfo.JobEnd
                                                {
                                                    get { return JobEnd; }
                                                    set
                                                    {
                                                        if (!(value is IOcrStopDirekteRemitteringJobRecord))
                                                        {
                                                            throw new ArgumentException("Must be set to an instance of IOcrStopDirekteRemitteringJobRecord", "value");
                                                        }
                                                        JobEnd = value as IOcrStopDirekteRemitteringJobRecord;
                                                    }
                                                }
                /// <summary>
                /// Returns the same list that AddRecord fills, typed as a sequence.
                /// </summary>
                IEnumerable<IOcrRecord> IOcrJobInfo.Records { get { return Records; } }
                IEnumerable<IOcrTransaction> IOcrJobInfo.Transactions { get { return Transactions; } }
    }
}
