/*
 * Gathers the records and transactions of one Avtalegiro information job under its start record
 * and serves them through two views. IOcrJobInfo sees every added record, while
 * IAvtalegiroInformationJobInfo sees only those that are IAvtalegiroInformationRecord. AddRecord
 * and AddTransaction append in call order, and JobEnd takes any stop record.
 */
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroInformationJobInfo : IOcrJobInfo, IAvtalegiroInformationJobInfo
    {
        public AvtalegiroInformationJobInfo(IAvtalegiroInformationJobRecord jobStart)
        {
            StartRecord = jobStart;
            Records = new List<IOcrRecord>();
            Transactions = new List<IOcrTransaction>();
        }

        string IAvtalegiroInformationJobInfo.AccountNumber => StartRecord.AccountNumber;

        /// <summary>
        /// OfType filters on each enumeration, so records of other types added through AddRecord
        /// are left out of this view but stay in Records.
        /// </summary>
        IEnumerable<IAvtalegiroInformationRecord> IAvtalegiroInformationJobInfo.Records => Records.OfType<IAvtalegiroInformationRecord>();
        public List<IOcrRecord> Records { get; }
        public List<IOcrTransaction> Transactions { get; }
        public IAvtalegiroInformationJobRecord StartRecord { get; }
        public IOcrStopJobRecord JobEnd { get; set; }

        IOcrStartJobRecord IOcrJobInfo.JobStart => StartRecord;

        IEnumerable<IOcrRecord> IOcrJobInfo.Records => Records;

        IEnumerable<IOcrTransaction> IOcrJobInfo.Transactions => Transactions;

        public void AddRecord(IOcrRecord record)
        {
            Records.Add(record);
        }

        public void AddTransaction(IOcrTransaction transaction)
        {
            Transactions.Add(transaction);
        }
    }
}
