/*
 * Exports exactly one supplier invoice or supplier credit note as semicolon-separated columns
 * quoted with double quotes. It checks the voucher, the ledger transactions and the VAT ranges
 * before anything is written. It then writes an identification row, an "H" header row, and one "V"
 * row per non-VAT line in the Other ledger. VAT accounts are recognised through the configured
 * ranges, and the mere presence of a VAT-account line sets the header's VAT column.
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
    public class SyspedSupplierInvoicesCsvWriter : IVoucherFileWriter
    {
        static readonly CultureInfo Norwegian = new CultureInfo("nb-NO");

        public string VatAccountNumberRanges { get; set; }
        
        [System.ComponentModel.Description("The first row in the file. Default: melvilio")]
        public string FileIdentification { get; set; }
        
        public void Write(Stream stream, [System.Diagnostics.CodeAnalysis.NotNull] IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
                throw new ArgumentNullException(nameof(vouchers));

            using (var streamWriter = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                var writer = new ColumnWriter(streamWriter, ';', "\"");
                // When TrySingle gives null, the export stops before any row is written.
                IVoucher voucher = vouchers.TrySingle() ?? throw new Exception("Only one voucher can be exported at a time");

                if (!voucher.VoucherType.IsSupplier()) throw new Exception("Only supplier invoices and supplier credit notes are supported");

                if (voucher.LedgerTransactions == null)
                {
                    throw new Exception("Ledger transactions was null");
                }

                // The ranges text is required. When ParseRanges gives null, the export stops.
                IReadOnlyCollection<IFormattedRange> vatAccountNumberRanges =
                    this.VatAccountNumberRanges.ParseRanges() ?? throw new Exception("VatAccountNumberRanges must be specified");

                // Only lines in the Other ledger count as VAT lines. A debtor-ledger line inside a
                // VAT range is ignored.
                bool voucherContainsVat = voucher.LedgerTransactions.Any(
                    l => l.LedgerType == LedgerType.Other && vatAccountNumberRanges.Contains(l.AccountNumber));

                // The first row uses FileIdentification, with "melvilio" as the fallback.
                WriteColumn(writer, FileIdentification.GetValueOrDefault("melvilio"));

                writer.WriteLine();

                WriteColumn(writer, "H");
                WriteColumn(writer, voucher.PrintedInvoice?.Name);
                WriteColumn(writer, "T");
                WriteColumn(writer, voucher.Debtor?.Number);
                WriteColumn(writer, voucher.VoucherType == VoucherType.SupplierCreditNote
                    ? "Credit Note"
                    : "Invoice");
                WriteColumn(writer, voucher.InvoiceNumber);
                WriteColumn(writer, voucher.Date);
                WriteColumn(writer, voucher.DateDue);
                // This column is a flag, not a calculated rate: it is "25" when any VAT line
                // exists and "0" otherwise.
                WriteColumn(writer, voucherContainsVat ? "25" : "0");
                WriteColumn(writer, voucher.Currency);
                WriteColumn(writer, voucher.Amount);
                WriteColumn(writer, voucher.Kid);
                WriteColumn(writer, voucher.CreditorBankAccountNumber);
                WriteColumn(writer, "0");

                writer.WriteLine();

                // The rows are the Other-ledger lines outside the VAT ranges, so the VAT lines and
                // the debtor side are left out.
                foreach (ILedgerTransaction l in voucher.LedgerTransactions.Where(l =>
                    l.LedgerType == LedgerType.Other && !vatAccountNumberRanges.Contains(l.AccountNumber)))
                {
                    string organizationNumber = null;
                    string accountNumber = null;
                    string info = l.Text?.Trim().IfNumber() ?? "";

                    // The trimmed text is classified by its length. Eight characters give an
                    // organisation number. Twenty characters starting with "401" give an account
                    // number with that prefix trimmed. Seventeen characters give the account
                    // number as it stands. Any other length leaves both columns empty.
                    if (info.Length == 8)
                    {
                        organizationNumber = info;
                    }
                    else if (info.Length == 20 && info.StartsWith("401"))
                    {
                        accountNumber = info.TrimStart("401");
                    }
                    else if (info.Length == 17)
                    {
                        accountNumber = info;
                    }

                    WriteColumn(writer, "V");
                    WriteColumn(writer, organizationNumber);
                    WriteColumn(writer, accountNumber);
                    WriteColumn(writer, "Y");
                    // The line's signed amount is written through the decimal overload.
                    WriteColumn(writer, l.GetAmount());

                    writer.WriteLine();
                }
            }
        }

        protected static void WriteColumn(ColumnWriter writer, string value)
        {
            writer.WriteColumn(value);
        }

        protected static void WriteColumn(ColumnWriter writer, DateTime? value)
        {
            writer.WriteColumn(FormatDate(value));
        }

        protected static void WriteColumn(ColumnWriter writer, decimal? value)
        {
            // Two decimals with a Norwegian comma, so 1234.5 becomes "1234,50". A null value gives
            // an empty column.
            writer.WriteColumn(value?.ToString("0.00", Norwegian) ?? string.Empty);
        }

        protected static string FormatDate(DateTime? value)
        {
            // The date is written as a two-digit day, two-digit month and four-digit year
            // separated by dots. A null value gives an empty string.
            return value?.ToString("dd.MM.yyyy", Norwegian) ?? string.Empty;
        }
    }
}
