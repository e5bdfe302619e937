/*
 * Writes one fixed-width accounts receivable line per debtor. Each debtor's vouchers are combined
 * with GetRemainder, and every line is stamped with the configured company number.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VitecAutodata
{
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class VitecAutoDataAccountsReceivableFileWriter : IVoucherFileWriter
    {
        public string CompanyNumber { get; set; }

        [System.ComponentModel.Description("Defaults to 1252")]
        public int? CodePage { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // The encoding comes from CodePage, falling back to code page 1252. Disposing the
            // writer at the end of Write also closes the stream that was passed in.
            using var streamWriter = new StreamWriter(stream, Encoding.GetEncoding(CodePage ?? 1252));

            // Vouchers with no debtor or a blank debtor number are filtered out first, which is
            // what keeps the null-forgiving access in GroupBy sound. All vouchers that share a
            // debtor number produce a single line.
            foreach (var voucherGroup in vouchers
                .Where(v => v.Debtor?.Number.IsNotNullOrWhiteSpace() == true)
                .GroupBy(v => v.Debtor!.Number))
            {
                var record = new VitecAutoDataAccountsReceivableRecord
                {
                    CompanyNumber = CompanyNumber,
                    DebtorNumber = voucherGroup.Key,
                    Amount = voucherGroup.GetRemainder(),
                };
                streamWriter.WriteLine(record.ToString());
            }
        }
    }
}
