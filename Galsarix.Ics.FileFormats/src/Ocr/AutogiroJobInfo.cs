/*
 * Collects the records and transactions of one Autogiro job under its start record and exposes
 * them through IOcrJobInfo. The constructor requires the start record. AddRecord and
 * AddTransaction append to lists in call order. JobEnd stays null until it is set, and interface
 * callers see the lists only as IEnumerable.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AutogiroJobInfo : IOcrJobInfo
    {
        public AutogiroJobInfo(IOcrStartAutogiroJobRecord jobStart)
        {
            if (jobStart == null)
            {
                throw new ArgumentNullException(nameof(jobStart));
            }

            JobStart = jobStart;
            Transactions = new List<IOcrTransaction>();
            Records = new List<IOcrRecord>();
        }

        public IOcrStartAutogiroJobRecord JobStart { get; set; }
        public IOcrStopAutogiroJobRecord JobEnd { get; set; }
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
            // JobStart has a public setter, so it can be null after construction even though the
            // constructor rejects null.
            if (JobStart != null)
            {
                return $"Autogiro Job {JobStart.JobNumber}";
            }

            return "Autogiro Job (no JobStart record)";
        }

        IOcrStartJobRecord IOcrJobInfo.JobStart => JobStart;

        IOcrStopJobRecord IOcrJobInfo.JobEnd
        {
            get => JobEnd;
            set
            {
                // Through the general interface only an Autogiro stop record is accepted, and null
                // also fails this type test and throws. The class's own JobEnd setter accepts
                // null.
                if (!(value is IOcrStopAutogiroJobRecord stopAutogiro))
                {
                    throw new ArgumentException($"Must be set to an instance of {nameof(IOcrStopAutogiroJobRecord)}", nameof(value));
                }

                JobEnd = stopAutogiro;
            }
        }

        IEnumerable<IOcrRecord> IOcrJobInfo.Records => Records;
        IEnumerable<IOcrTransaction> IOcrJobInfo.Transactions => Transactions;
    }
}
