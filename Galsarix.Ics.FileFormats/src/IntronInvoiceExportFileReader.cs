/*
 * Reads a tab-separated CP1252 export into vouchers, one per data row, mapping fixed column
 * positions onto the debtor, the address and the amounts. Date and DateDue are never set, and the
 * total is the sum of the net and VAT columns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Obsolete("The file does not contain invoice and due date. If used, data must be combined with Fakturaoversikt")]
    public class IntronInvoiceExportFileReader : IInvoiceFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            List<IVoucher> list = new List<IVoucher>();

            using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                // The whole text is split on '\n' and each line is trimmed, which also removes the
                // '\r' of Windows line endings.
                string[] lines = reader.ReadToEnd().Split('\n').Select(l => l.Trim()).ToArray();

                // The loop starts at 1 and the check below also requires i > 1, so the first two
                // lines are both skipped.
                for (int i = 1; i < lines.Length; i++)
                {
                    string line = lines[i];
                    if (!string.IsNullOrEmpty(line) && line.Trim().Length > 0 && i > 1)
                    {
                        try
                        {
                            string[] columns = line.SplitCsv("\\t", '\t', true, '"');

                            // Rows with an empty first column are skipped without error.
                            if (!string.IsNullOrEmpty(columns[0]))
                            {
                                Debtor debtor = new Debtor
                                {
                                    Number = columns[0],
                                    Name = columns[1],
                                    Address = new Address
                                    {
                                        Address1 = columns[2],
                                        Address2 = columns[3],
                                        Country = columns[4],
                                        ZipCode = columns[5],
                                        City = columns[6]
                                    },
                                    Phone = columns[7]
                                };

                                // Amounts use invariant culture with NumberStyles.Any, so
                                // "1,000.50" reads as 1000.50.
                                Voucher voucher = new Voucher
                                {
                                    Debtor = debtor,
                                    NumberFormatted = columns[8],
                                    NetAmount = decimal.Parse(columns[9], NumberStyles.Any, CultureInfo.InvariantCulture),
                                    VatAmount = decimal.Parse(columns[10], NumberStyles.Any, CultureInfo.InvariantCulture),
                                };
                                // The total is net plus VAT, e.g. 100 and 25 give 125.
                                voucher.Amount = (voucher.NetAmount ?? 0) + (voucher.VatAmount ?? 0);

                                list.Add(voucher);
                            }
                        }
                        catch (Exception error)
                        {
                            // Any failure in a row, such as too few columns or an amount that
                            // cannot be parsed, aborts the read with the line's text attached.
                            throw new Exception("Failed to read line (" + line + ")", error);
                        }
                    }
                }
            }

            return list.ToArray();
        }
    }
}
