using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Globalization;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
    public class IxteNixPowerBiCsvFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// nb-NO formatting is used for amounts and dates, so decimals use a comma: 1234.5 is
        /// written as "1234,5".
        /// </summary>
        private readonly CultureInfo _norwegian = new CultureInfo("nb-NO");

        public string MainBranch { get; set; }
        public string Source { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// When parsing yields no ranges, every transaction of every voucher is exported.
        /// </summary>
        [Description("If specified, only general ledger account transactions for these accounts will be exported.")]
        public string GeneralLedgerAccountRanges { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var file = new GenericCsvFile();

            string[] columnNames = { "AccountNumber", "AccountId", "Date", "VoucherNumber", "VoucherType", "Description", "Avdeling", "CostCenter", "VAT", "Valuta", "NetPostingAmount", "Saldo", "AccountingYear", "PeriodNumber", "MainBranch", "Source", "Country", "Supplier", "ID", "CreateDate", "URL" };
            // The header takes line number 1, so each record's number, taken from the current line
            // count plus one, starts at 2.
            file.Add(new CsvLine(1, columnNames, columnDelimiter:';'));
            var ranges = GeneralLedgerAccountRanges.ParseRanges();
            foreach (var v in vouchers)
            {
                // A voucher without ledger transactions aborts the export. Nothing reaches the
                // stream, because the file is written only after the loop.
                if(v.LedgerTransactions == null) throw new Exception("LedgerTransactions was null");
                // Number is the 1-based position of the transaction within its voucher, counted
                // before filtering. The third transaction of voucher 1001 therefore gets ID
                // "BK-NO-1001-3" under the default source, even if earlier transactions were
                // skipped.
                foreach (var t in v.LedgerTransactions.Select((t, i) => new { Transaction =  t, Number = i + 1 }))
                {
                    var tr = t.Transaction;
                    // With ranges set, transactions from any other ledger type are dropped, and so
                    // are RG transactions whose account falls outside the ranges.
                    if (!ranges.IsNullOrEmpty() && (tr.LedgerType != LedgerType.RG || !ranges.InRange(tr.AccountNumber, true)))
                    {
                        continue;
                    }
                    const string defaultSource = "BK-NO";
                    var source = Source.GetValueOrDefault(defaultSource);
                    // The amount is negated, so a GetAmount of 100 is written as "-100". The same
                    // text fills both NetPostingAmount and Saldo.
                    var amountStr = (-tr.GetAmount()).ToString(_norwegian);
                    // VoucherTypeCode is preferred over the translated VoucherType. CostCenter is
                    // always "0", and Supplier is only filled for RF transactions, from the
                    // debtor's name. Url is never set. AccountingYear and PeriodNumber come from
                    // the transaction date, and CreateDate is the date the export runs.
                    file.Add(new IxteNixPowerBiCsvFileRecord(file.Lines.Count() + 1)
                        {
                        AccountNumber = tr.AccountNumber,
                        AccountId = tr.AccountNumber,
                        Date = tr.Date.ToShortDateString(_norwegian),
                        VoucherNumber = tr.VoucherNumber,
                        VoucherType = tr.VoucherTypeCode.GetValueOrDefault(tr.VoucherType.Translate()),
                        Description = tr.Text,
                        Avdeling = tr.DepartmentCode,
                        CostCenter = "0",
                        VatCode = tr.TaxCode,
                        Valuta = tr.Currency,
                        NetPostingAmount = amountStr,
                        Saldo = amountStr,
                        AccountingYear = tr.Date.Year.ToString(),
                        PeriodNumber = tr.Date.Month.ToString(),
                        MainBranch = MainBranch,
                        Source = source,
                        Country = Country,
                        Supplier = tr.LedgerType == LedgerType.RF ? tr.Debtor?.Name : null,
                        ID = $"{source}-{tr.VoucherNumber}-{t.Number}",
                        CreateDate = DateTime.Today.ToShortDateString(_norwegian)
                    });
                }
            }	
            file.WriteTo(stream);
        }
    }

    /// <summary>
    /// A CSV line with named accessors over fixed column positions 0 to 20.
    /// </summary>
    public class IxteNixPowerBiCsvFileRecord : CsvLine
    {
        /// <summary>
        /// Must equal the 21 header names in Write, so that index 20 (Url) stays in range.
        /// </summary>
        private const int FieldCount = 21;

        public IxteNixPowerBiCsvFileRecord(int number) : base(number, FieldCount) { }

        public string AccountNumber
        {
            get { return this[0]; }
            set { this[0] = value; }
        }

        public string AccountId
        {
            get { return this[1]; }
            set { this[1] = value; }
        }

        public string Date
        {
            get { return this[2]; }
            set { this[2] = value; }
        }

        public string VoucherNumber
        {
            get { return this[3]; }
            set { this[3] = value; }
        }

        public string VoucherType
        {
            get { return this[4]; }
            set { this[4] = value; }
        }

        public string Description
        {
            get { return this[5]; }
            set { this[5] = value; }
        }

        public string Avdeling
        {
            get { return this[6]; }
            set { this[6] = value; }
        }

        public string CostCenter
        {
            get { return this[7]; }
            set { this[7] = value; }
        }

        public string VatCode
        {
            get { return this[8]; }
            set { this[8] = value; }
        }

        public string Valuta
        {
            get { return this[9]; }
            set { this[9] = value; }
        }

        public string NetPostingAmount
        {
            get { return this[10]; }
            set { this[10] = value; }
        }

        public string Saldo
        {
            get { return this[11]; }
            set { this[11] = value; }
        }

        public string AccountingYear
        {
            get { return this[12]; }
            set { this[12] = value; }
        }

        public string PeriodNumber
        {
            get { return this[13]; }
            set { this[13] = value; }
        }

        public string MainBranch
        {
            get { return this[14]; }
            set { this[14] = value; }
        }

        public string Source
        {
            get { return this[15]; }
            set { this[15] = value; }
        }

        public string Country
        {
            get { return this[16]; }
            set { this[16] = value; }
        }

        public string Supplier
        {
            get { return this[17]; }
            set { this[17] = value; }
        }

        public string ID
        {
            get { return this[18]; }
            set { this[18] = value; }
        }

        public string CreateDate
        {
            get { return this[19]; }
            set { this[19] = value; }
        }

        public string Url
        {
            get { return this[20]; }
            set { this[20] = value; }
        }
    }
}
