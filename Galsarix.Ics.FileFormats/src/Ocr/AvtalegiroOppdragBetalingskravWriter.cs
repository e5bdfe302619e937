/*
 * Writes an AvtaleGiro payment claim sending in Windows-1252 from a list of invoice vouchers.
 * After rejecting any non-invoice or negative voucher it writes a sending start, an assignment
 * start, two amount records per voucher sharing a running transaction number, an assignment end
 * with sums and due-date range, and a sending stop. GetDueDate supplies every due date, so
 * MinimumDueDate affects the amount records, the assignment end and the settle date in the same
 * way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class AvtalegiroOppdragBetalingskravWriter : IVoucherFileWriter
    {
        public int NetsKundeEnhetsId { get; set; }

        /// <summary>
        /// Used both as the sending number and as the assignment number.
        /// </summary>
        public int SendingNumber { get; set; }
        public string AccountNumber { get; set; }
        /// <summary>
        /// When set, any earlier due date is raised to this value.
        /// </summary>
        public DateTime? MinimumDueDate { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // Materialised once because the vouchers are enumerated many times below.
            IList<IVoucher> a = vouchers as IList<IVoucher> ?? vouchers.ToList();
            if (a.Any(v => !v.VoucherType.IsInvoiceOrUnspecified() || v.Amount < 0))
            {
                throw new Exception("Expects only vouchers of type invoice");
            }

            using (StreamWriter writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                // CustomerId is fixed at 8080 here, unlike the KID change writer, which takes it
                // from a property.
                writer.WriteLine(new OcrStartSendingRecord
                {
                    Sender = NetsKundeEnhetsId,
                    CustomerId = 8080,
                    SendingNumber = SendingNumber
                });

                writer.WriteLine(new AvtalegiroOppdragBetalingskravStart
                {
                    Oppdragskonto = AccountNumber,
                    Oppdragsnummer = SendingNumber
                });

                // Starts at 1 for the first voucher; both records of a voucher carry the same
                // number.
                int trans = 0;

                foreach (IVoucher invoice in a)
                {
                    trans++;
                    writer.WriteLine(new AvtalegiroOppdragBetalingskravBeløp1
                    {
                        Transaksjonsnummer = trans,
                        Beløp = invoice.Amount,
                        Forfallsdato = GetDueDate(invoice),
                        Kid = invoice.Kid
                    });

                    // Whitespace runs in the debtor name become single spaces and the result is
                    // trimmed before MaxLength(10) fits it to the ten-position field.
                    writer.WriteLine(new AvtalegiroOppdragBetalingskravBeløp2
                    {
                        Transaksjonsnummer = trans,
                        ForkortetNavn = Regex.Replace(invoice.Debtor.Name, @"\s+", " ").Trim().MaxLength(10)
                    });
                }

                // Record count is the two amount records per voucher plus start and end, e.g. 3
                // vouchers give 8; with no vouchers, Min throws InvalidOperationException after
                // the header records were written.
                writer.WriteLine(new AvtalegiroOppdragBetalingskravSlutt
                {
                    SumBeløp = a.Sum(i => i.Amount),
                    AntallTransaksjoner = a.Count,
                    AntallRecords = a.Count * 2 + 2,
                    FørsteForfallsdato = a.Min(i => GetDueDate(i)),
                    SisteForfallsdato = a.Max(i => GetDueDate(i))
                });

                // Adds the sending start and stop to the assignment count, so 3 vouchers give 10.
                writer.WriteLine(new OcrStopSendingRecord
                {
                    SettleDate = a.Min(i => GetDueDate(i)),
                    AmountSum = a.Sum(i => i.Amount),
                    TransactionCount = a.Count,
                    RecordCount = a.Count * 2 + 4
                });
            }
        }

        /// <summary>
        /// Takes DateDue, or Date when it is null, with the time dropped; if MinimumDueDate is
        /// later, that value is returned instead, including any time part it carries.
        /// </summary>
        private DateTime GetDueDate(IVoucher invoice)
        {
            var d = invoice.DateDue.GetValueOrDefault(invoice.Date).Date;
            if (MinimumDueDate.HasValue)
            {
                if (MinimumDueDate.Value > d)
                {
                    return MinimumDueDate.Value;
                }
            }

            return d;
        }
    }
}
