/*
 * Reads a semicolon-separated ledger file into vouchers, with each field taken from a column index
 * set through properties before reading. Read(Stream) decodes the whole stream with the given
 * encoding, splits it into lines and skips the header or start rows. The protected Read then turns
 * each remaining line into one LedgerTransaction and passes them all to ToVouchers. GetLedgerType
 * decides whether a line posts to an account, the debtor ledger or the creditor ledger, using the
 * configured ledger accounts, customer and supplier numbers, or 15xx and 24xx account numbers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class GenericCsvLedgerTransactionsFileReader : CsvLedgerTransactionsFileReaderBase
    {
        private readonly System.Text.Encoding _encoding;

        public GenericCsvLedgerTransactionsFileReader(System.Text.Encoding encoding)
        {
            _encoding = encoding;
        }

        /// <summary>
        /// A null index marks a column as not configured; CheckForMissingProperties rejects it only
        /// for the required columns.
        /// </summary>
        public int? AccountNumberColumn { get; set; }
        public int? DescriptionColumn { get; set; }
        public int? AmountColumn { get; set; }
        public int? DebitColumn { get; set; }
        public int? CreditColumn { get; set; }

        public int? CurrencyColumn { get; set; }

        public int? DateColumn { get; set; }
        public int? DateDueColumn { get; set; }
        public int? KidColumn { get; set; }

        public int? TaxCodeColumn { get; set; }

        public int? CustomerNumberColumn { get; set; }
        public int? CustomerNameColumn { get; set; }
        public int? EmailColumn { get; set; }
        public int? SupplierNumberColumn { get; set; }
        public int? VoucherTypeCodeColumn { get; set; }
        public int? ProjectCodeColumn { get; set; }
        public int? DepartmentCodeColumn { get; set; }
        public int? VoucherNumberColumn { get; set; }
        public int? InvoiceNumberColumn { get; set; }

        /// <summary>
        /// When set, a line whose account number matches it is a debtor ledger posting; when empty,
        /// a customer number without an account number, or a four-digit 15xx account, decides
        /// instead.
        /// </summary>
        public string DebtorLedgerAccount { get; set; }

        /// <summary>
        /// Works like DebtorLedgerAccount for the creditor ledger, with supplier numbers and
        /// four-digit 24xx accounts as the fallback.
        /// </summary>
        public string SupplierLedgerAccount { get; set; }


        /// <summary>
        /// The account column is required, and so is either the amount column or both the debit and
        /// credit columns; e.g. a debit column without a credit or amount column throws.
        /// </summary>
        protected void CheckForMissingProperties()
        {
            if (!AccountNumberColumn.HasValue)
                throw new Exception(string.Format(Translations.CouldNotDetermineColumn,
                    Translations.AccountNumber));

            if (!AmountColumn.HasValue)
                if (!DebitColumn.HasValue || !CreditColumn.HasValue)
                    throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.Amount));
        }

        public override IEnumerable<IVoucher> Read(Stream stream)
        {
            var streamReader = new StreamReader(stream, _encoding);
            var asString = streamReader.ReadToEnd();

            // Splits on '\n' and then trims '\r', so LF and CRLF files both work; line numbers
            // start at 1 and count the header line.
            var files = asString.Split('\n').Select((l, i) =>
                new CsvLine(i + 1, FixEmptyFirstColums(l).TrimEnd('\r'), ";", ';', "\"")
            );

            // StartRowIndex wins when set; otherwise one header line is skipped unless
            // HasNoHeaders is true.
            var filesSkipped = files.Skip(StartRowIndex ?? (HasNoHeaders ? 0 : 1));

            return Read(filesSkipped);
        }

        protected IEnumerable<IVoucher> Read([NotNull] IEnumerable<CsvLine> csvLines)
        {
            if (csvLines == null) throw new ArgumentNullException("csvLines");

            // Runs before any line is read, so a missing required column fails even when the file
            // has no data lines.
            CheckForMissingProperties();

            var ledgerTransactions = new List<LedgerTransaction>();
            foreach (var line in csvLines)
                try
                {
                    var accountNumber = line.TryGet(AccountNumberColumn)?.Trim();
                    var customerNumber = line.TryGet(CustomerNumberColumn);
                    var supplierNumber = line.TryGet(SupplierNumberColumn);

                    // Lines with no account, customer or supplier number are skipped without
                    // error.
                    if (accountNumber.IsNullOrEmpty() && customerNumber.IsNullOrEmpty() && supplierNumber.IsNullOrEmpty())
                    {
                        continue;
                    }

                    var ledgerType = GetLedgerType(accountNumber, customerNumber, supplierNumber);

                    Debtor debtor = null;
                    // A customer number always creates a Debtor, whatever ledger type the line
                    // gets.
                    if (!string.IsNullOrEmpty(customerNumber))
                    {
                        debtor = new Debtor
                        {
                            Number = customerNumber,
                            Name = line.TryGet(CustomerNameColumn),
                            Email = line.TryGet(EmailColumn)
                        };
                    }

                    // In a subledger the customer or supplier number replaces the account number;
                    // without it the line falls back to a plain account posting. E.g. account
                    // "1510", no customer number and no DebtorLedgerAccount: GetLedgerType returns
                    // Debitor, and here it becomes Account with 1510.
                    if (ledgerType == LedgerType.Debitor)
                    {
                        if (!string.IsNullOrEmpty(customerNumber))
                            accountNumber = customerNumber;
                        else
                            ledgerType = LedgerType.Account;
                    }
                    else if (ledgerType == LedgerType.Creditor)
                    {
                        if (!string.IsNullOrEmpty(supplierNumber))
                            accountNumber = supplierNumber;
                        else
                            ledgerType = LedgerType.Account;
                    }

                    if (string.IsNullOrEmpty(accountNumber))
                        throw new Exception("Account Number must be set. LedgerType is " + ledgerType);

                    decimal amount = 0, creditAmount = 0;
                    if (AmountColumn.HasValue)
                    {
                        // Dette er en '+' column. Alle negative tall går på kreditsiden (pluss, positive, tall går på debitsiden)
                        var amountTotal = ToDecimalNullable(line.TryGet(AmountColumn)).GetValueOrDefault();
                        // E.g. -250 gives Credit 250 and Debit 0, and 100 gives Debit 100 and
                        // Credit 0.
                        if (amountTotal < 0)
                            creditAmount = -amountTotal;
                        else
                            amount = amountTotal;
                    }
                    else
                    {
                        // A null from ToDecimalNullable becomes 0, so a line can carry only a
                        // debit or only a credit.
                        creditAmount = ToDecimalNullable(line.TryGet(CreditColumn)).GetValueOrDefault();
                        amount = ToDecimalNullable(line.TryGet(DebitColumn)).GetValueOrDefault();
                    }


                    // Every line is stored as a Contribution voucher; dates are parsed with the
                    // DateFormat, and only the due date may stay empty.
                    ledgerTransactions.Add(new LedgerTransaction
                    {
                        AccountNumber = accountNumber,
                        VoucherType = VoucherType.Contribution,
                        Text = line.TryGet(DescriptionColumn),
                        Credit = creditAmount.RoundAmount(),
                        Debit = amount.RoundAmount(),
                        LedgerType = ledgerType,
                        VoucherNumber = line.TryGet(VoucherNumberColumn),
                        InvoiceNumber = line.TryGet(InvoiceNumberColumn),
                        VoucherTypeCode = line.TryGet(VoucherTypeCodeColumn),
                        Date = line.TryGet(DateColumn).ParseDate(null, DateFormat),
                        DateDue = line.TryGet(DateDueColumn).ParseDateNullable(null, DateFormat),
                        Kid = line.TryGet(KidColumn),
                        TaxCode = line.TryGet(TaxCodeColumn),
                        ProjectCode = line.TryGet(ProjectCodeColumn),
                        DepartmentCode = line.TryGet(DepartmentCodeColumn),
                        Currency = line.TryGet(CurrencyColumn),
                        Debtor = debtor
                    });
                }
                catch (Exception exception)
                {
                    // Any failure stops the whole read and reports the line number and line text,
                    // with the original exception kept as the inner exception.
                    throw new Exception("Failed to read at line " + line.LineNumber + Environment.NewLine + line,
                        exception);
                }

            return ToVouchers(ledgerTransactions);
        }

        /// <summary>
        /// Checks run in order and the first match wins: the debtor rules come before the creditor
        /// rules, and a plain account comes last.
        /// </summary>
        private LedgerType GetLedgerType(string accountNumber, string customerNumber, string supplierNumber)
        {
            // Ledger specified
            if (!string.IsNullOrEmpty(DebtorLedgerAccount))
                if (!accountNumber.IsNullOrEmpty() && DebtorLedgerAccount.EqualText(accountNumber))
                    return LedgerType.Debitor;

            // Customer specified
            if (string.IsNullOrEmpty(DebtorLedgerAccount))
                if (!string.IsNullOrEmpty(customerNumber) && accountNumber.IsNullOrEmpty())
                    return LedgerType.Debitor;

            // Recognize 15xx accounts as a debitor ledger
            if (string.IsNullOrEmpty(DebtorLedgerAccount) && accountNumber?.Length == 4 && accountNumber.StartsWith("15"))
                return LedgerType.Debitor;

            // Ledger specified
            if (!string.IsNullOrEmpty(SupplierLedgerAccount))
            {
                if (SupplierLedgerAccount.EqualText(accountNumber))
                    return LedgerType.Creditor;
            }
            else // Supplier specified
            {
                if (!string.IsNullOrEmpty(supplierNumber) && accountNumber.IsNullOrEmpty())
                    return LedgerType.Creditor;
            }

            // Recognize 24xx accounts as a creditor ledger
            if (string.IsNullOrEmpty(SupplierLedgerAccount) && accountNumber?.Length == 4 && accountNumber.StartsWith("24"))
                return LedgerType.Creditor;

            // Only lines that no rule matched get here; e.g. a line with only a customer number
            // while DebtorLedgerAccount is set throws here.
            if (accountNumber.IsNullOrEmpty())
                throw new Exception("Account number was not specified when both customer and supplier number is unspecified");

            return LedgerType.Account;
        }
    }
}
