/*
 * Builds an open-entries export from vouchers, with one OpCustTr record per voucher, and writes
 * all the records as one section.
 */
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using System.IO;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class VismaBusinessOpenEntriesFile
    {
        public VismaBusinessOpenEntriesFile(IEnumerable<IVoucher> vouchers) : this()
        {
            foreach (var voucher in vouchers)
            {
                OpenEntries.Add(new VismaBusinessOpenEntryRecord(voucher));
            }
        }

        public VismaBusinessOpenEntriesFile()
        {
            OpenEntries = new List<VismaBusinessOpenEntryRecord>();
        }

        public List<VismaBusinessOpenEntryRecord> OpenEntries { get; set; }

        public void WriteTo(StreamWriter writer)
        {
            // An empty list writes nothing, not even a header. Otherwise the header line comes
            // only before the first record, with column names from GetHeaders.
            if (OpenEntries.Any())
            {
                var headers = OpenEntries.GetHeaders();
                foreach (var openEntry in OpenEntries.Select((t, i) => new { OpenEntry = t, Index = i }))
                {
                    openEntry.OpenEntry.Write(writer, headers, openEntry.Index == 0);
                }
            }
        }
    }
}
