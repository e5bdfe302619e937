/*
 * Reads a fixed-width export as a sequence of vouchers, decoding it with code page 850 unless
 * another encoding is given. Read is an iterator, so the stream and the mode properties are only
 * read once enumeration starts. All non-blank lines become records before anything is yielded, so
 * one bad line aborts the whole read. Bundles mode checks that the records balance and yields a
 * single combined voucher. Payments mode yields debtor-ledger records, and the other modes yield
 * invoice and credit-note records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats.VismaScenario;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.FixedFieldLength)]
    public class VismaScenarioInvoiceFileReader : IInvoiceFileReader
    {
        public enum VismaScenarioReadMode
        {
            InvoicesAndCreditNotes = 0,
            Bundles = 1,
            Payments = 2
        }

        public VismaScenarioInvoiceFileReader()
            : this(Encoding.GetEncoding(850))
        {
        }

        public VismaScenarioInvoiceFileReader(Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// Passed to each record, where it decides whether credit notes are numbered by Postnummer.
        /// </summary>
        public bool AlwaysUseVoucherNumber { get; set; }
        public VismaScenarioReadMode ReadMode { get; set; }

        private readonly Encoding _encoding;

        public IEnumerable<IVoucher> Read(Stream stream)
        {
            // Disposing the StreamReader when enumeration ends also closes the caller's stream.
            using (StreamReader streamReader = new StreamReader(stream, _encoding))
            {
                string line;
                List<VismaScenarioFileRecord> records = new List<VismaScenarioFileRecord>();

                while ((line = streamReader.ReadLine()) != null)
                {
                    // Whitespace-only lines are skipped instead of becoming records.
                    if (line.Trim().Length == 0)
                        continue;
                    // Short lines are padded to the invoice journal length. Lines of 455
                    // characters pass through unchanged.
                    line = line.PadRight(433);
                    records.Add(new VismaScenarioFileRecord(line, AlwaysUseVoucherNumber, ReadMode));
                }

                if (ReadMode == VismaScenarioReadMode.Bundles)
                {
                    if (records.Any())
                    {
                        // Any non-zero total throws and lists every record with its ledger type,
                        // account, amount, text, number and date.
                        decimal sum = records.Sum(r => r.GetAmount());
                        if (sum != 0.0m)
                            throw new Exception("Records are not balanced (difference " + sum.ToAmountString() + "). " + Environment.NewLine + string.Join(Environment.NewLine, records.Select(r => r.LedgerType.ToString().Translate() + " " +  r.AccountNumber + ", " + r.GetAmount().ToAmountString() + " " + r.Text + ", " + Galsarix.Ics.Library.Translation.Translations.VoucherX.FormatString(r.NumberFormatted) + " " + r.Date.ToShortDateString())));

                        // The latest record date becomes the bundle's date.
                        DateTime maxDate = records.Max(r => r.Date); 

                        // The bundle number is the two-digit year, the three-digit day of year and
                        // the four-digit record count. Day 45 with 12 records gives the year
                        // followed by "0450012", and counts above 9999 add digits.
                        yield return new Voucher
                                     {
                                         LedgerTransactions = records
                                             .Select(r => r.AsLedgerTransaction())
                                             .ToArray(),
                                         Date = maxDate,
                                         NumberFormatted = maxDate.ToString("yy") + maxDate.DayOfYear.ToString("000") + records.Count.ToString("0000"),
                                         VoucherType = VoucherType.Bundle
                                     };
                    }
                    // In Bundles mode an empty file yields nothing.
                    yield break;
                }

                if (ReadMode == VismaScenarioReadMode.Payments)
                {
                    foreach (VismaScenarioFileRecord record in records)
                    {
                        if (record.LedgerType != LedgerType.Debtor)
                            continue;
                        yield return record;
                    }
                }
                else
                {
                    foreach (VismaScenarioFileRecord record in records)
                    {
                        // Records with neither debtor field filled are dropped in both
                        // InvoicesAndCreditNotes mode and any other non-bundle, non-payment mode.
                        if (!record.IsCreditNote && !record.IsInvoice)
                            continue;
                        yield return record;
                    }
                }
            }
        }
    }
}
