/*
 * Reads an M21 fixed-width file into vouchers, one per non-blank line. The raw bytes are loaded
 * once so that the text encoding can be chosen before decoding. Each line is parsed through
 * M21FileRecord and mapped onto a Voucher with a Debtor and Address. M21 fields with no place on
 * the voucher go into Properties, keyed by the names the M21 writer reads back. The first line
 * that fails stops the whole read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Utilities.IO;

namespace Galsarix.Ics.FileFormats.M21
{
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class M21FileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            var fileContentBytes = stream.ToArray();
            // UTF-8 is chosen if any single byte of the file equals any byte from the UTF-8
            // encoding of these six letters; otherwise code page 1252 is used. The check compares
            // individual bytes, not whole letter sequences.
            var utf8NorwegianBytes = Encoding.UTF8.GetBytes("æøåÆØÅ");
            
            var encoding = fileContentBytes.Any(b => utf8NorwegianBytes.Contains(b)) ? Encoding.UTF8 : Encoding.GetEncoding(1252);

            var fileContent = encoding.GetString(fileContentBytes);

            // This counter numbers only the vouchers that get a generated number, starting at 1.
            var transactionNumber = 1;

            // The two listed characters are trimmed from the start of the text. Line numbers are
            // assigned before blank lines are dropped, so error messages match the physical lines
            // of the file.
            var lines = fileContent.TrimStart(new[] {(char) 65279, (char) 8203})
                .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)
                .Select((l, i) => new Line(i + 1, l))
                .Where(l => !l.Text.IsNullOrWhiteSpace());

            var list = new List<IVoucher>();
            foreach (var line in lines)
            {
                try
                {
                    var record = new M21FileRecord(line.Text);
                    // Each voucher gets a fresh GUID-based synchronization reference, so reading
                    // the same file twice gives different references.
                    var voucher = new Voucher
                    {
                        SynchronizationReference = "ICS-M21-"+Guid.NewGuid(),
                        Debtor = new Debtor
                        {
                            Number = record.DebtorNumber,
                            Name = record.DebtorName,
                            Phone = record.DebtorPhone1,
                            OrganisationNumber = record.DebtorOrganisationNumber,
                            Address = new Address
                            {
                                Address1 = record.DebtorAddress1,
                                Address2 = record.DebtorAddress2,
                                ZipCode = record.DebtorZipCode
                            }
                        },
                        Date = record.CollectionNoticeDate ?? record.DateDue ?? DateTime.Today,
                        DateDue = record.DateDue,
                        Amount = record.Amount,
                        Text = record.Text,
                        InvoiceNumber = record.InvoiceNumber,
                        VoucherType = record.VoucherType,
                        Currency = record.Currency,
                        Properties = new Dictionary<string, string>
                        {
                            {"M21FileRecord", record.Record},
                            {"CreditorNumber", record.CreditorNumber},
                            {"OrganisationNumber2", record.DebtorOrganisationNumber2},
                            {"CollectionNoticeDate",record.CollectionNoticeDate.HasValue?record.CollectionNoticeDate.Value.ToString(CultureInfo.InvariantCulture):null},
                            {"Phone2", record.DebtorPhone2},
                            {"M21DebtorType", record.DebtorType}
                        }
                    };

                    voucher.SetNumberFormatted(record.InvoiceNumber);

                    // When no number has been set after SetNumberFormatted, a fallback is built
                    // from today's date as yyMMdd followed by the counter in three digits. The
                    // first such voucher ends in "001" and the second in "002".
                    if (voucher.Number == 0)
                    {
                        voucher.NumberFormatted = DateTime.Today.ToString("yyMMdd") + transactionNumber++.ToString("000");
                    }

                    list.Add(voucher);
                }
                catch (Exception ex)
                {
                    // The error names the 1-based line, the code page that was chosen and the raw
                    // text, which helps tell an encoding problem apart from a layout problem.
                    throw new Exception("Failed to read line " + line.Number + " using code page "+encoding.CodePage+ Environment.NewLine +line.Text, ex);
                }
            }

            return list;
        }
    }
}
