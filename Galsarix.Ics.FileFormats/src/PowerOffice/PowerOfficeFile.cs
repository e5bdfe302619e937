/*
 * Holds the records of one PowerOffice import file and writes them out section by section. Each
 * section starts with its method line and a header row, followed by one row of values per record.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats.PowerOffice
{
    public class PowerOfficeFile
    {
        private readonly List<PowerOfficeFileRecord> _records;
        /// <summary>
        /// Adds voucher records first, then one contact record for every transaction that has a
        /// debtor. Debtors are not de-duplicated, so a debtor on three transactions gives three
        /// contact rows. The transactions sequence is enumerated twice.
        /// </summary>
        public PowerOfficeFile(IEnumerable<ILedgerTransaction> transactions)
        {
            _records = new List<PowerOfficeFileRecord>();
            _records.AddRange(transactions.Select(t => new PowerOfficeVoucherRecord(t)));
            _records.AddRange(transactions
                .Select(t => t.Debtor)
                .Where(debtor => debtor != null)
                .Select(d => new PowerOfficeContactRecord(d)));
        }
        public IEnumerable<PowerOfficeVoucherRecord> Transactions => _records.OfType<PowerOfficeVoucherRecord>();
        public IEnumerable<PowerOfficeContactRecord> Debtors => _records.OfType<PowerOfficeContactRecord>();

        /// <summary>
        /// Sections are grouped by Method and sorted by it with the default string comparison, so
        /// section order depends on the method texts, not on the order the records were added.
        /// </summary>
        public void WriteTo(ColumnWriter writer)
        {
            foreach (var recordsOfSameType in _records
                .GroupBy(r => r.Method)
                .OrderBy(g => g.Key))
            {
                writer.WriteLine(recordsOfSameType.Key);
                // Headers are computed per section, so each section's columns are the union of its
                // own records' columns.
                var headers = recordsOfSameType.GetHeaders();
                writer.WriteRow(headers);
                foreach (var record in recordsOfSameType.Select((r, i) => new { Record = r, i }))
                {
                    var values = record.Record.GetValues();
                    foreach (var header in headers)
                        writer.WriteColumn(values.ContainsKey(header) ? values[header] : null, true);
                    writer.WriteLine();
                }
            }
        }
    }
}
