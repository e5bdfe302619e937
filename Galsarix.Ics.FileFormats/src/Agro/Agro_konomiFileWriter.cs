/*
 * Exports vouchers as Agro Økonomi import rows encoded in Windows-1252. For each voucher with
 * ledger transactions, it first validates any cash-invoice payment and extracts the cash account.
 * It then works out the voucher-wide debtor amount, the single debtor and the debtor account
 * number. Finally it writes one CSV row through AgroØkonomiCsvWriter for each general-ledger
 * transaction that is neither metadata nor payment. Failed checks throw; the exception is wrapped
 * first with the transaction and then with the voucher, so the message chain points to the failing
 * input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.Internals;
using Galsarix.Ics.Library;
using Range = Galsarix.Ics.FileFormats.Internals.Range;

namespace Galsarix.Ics.FileFormats.Agro
{
    public class AgroØkonomiFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Written in the cash-department column only for cash invoices. A non-numeric value is
        /// written with the second WriteColumn argument set to true.
        /// </summary>
        [Description("Kasseavdeling. Only used for cash invoices.")]
        public string CashDepartment { get; set; }
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null) throw new ArgumentNullException(nameof(vouchers));

            // Disposing the StreamWriter also closes the caller's stream, so the stream cannot be
            // reused after Write returns.
            using (var streamWriter = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                var agroØkonomiCsvWriter = new AgroØkonomiCsvWriter(streamWriter);

                // The filter throws for a voucher whose LedgerTransactions is null and skips one
                // with an empty list. Where runs lazily, so this throw happens mid-iteration,
                // after earlier vouchers are already written.
                foreach (var voucher in vouchers.Where(v =>
                {
                    if (v.LedgerTransactions == null) throw new Exception("Ledger transactions are required (" + v + ")");
                    return v.LedgerTransactions.Any();
                }))
                {
                    try
                    {
                        // Runs before any row of this voucher is written. A rejected cash invoice
                        // therefore adds nothing for this voucher.
                        var cashAccountNumber =
                            ValidateCashInvoiceAndGetCashAccountNumber(voucher);

                        // This is the sum over all debtor-ledger transactions of the voucher. The
                        // same total is repeated in every non-reminder row.
                        var debtorAmount = voucher.LedgerTransactions
                            .Where(t => t.LedgerType == LedgerType.DebtorLedger)
                            .Sum(t => t.GetAmount());

                        var debtors = voucher.LedgerTransactions
                            .Where(t => t.Debtor != null)
                            .Select(d => d.Debtor).ToArray();

                        // Debtors are grouped by Number, so several objects sharing a number count
                        // as one and the first is used. With no debtor at all, debtor is null,
                        // which is rejected later only for invoices.
                        var debtorCount = debtors.GroupBy(d => d.Number).Count();
                        if (debtorCount > 1)
                            throw new Exception("Expected 1 debtor per voucher, found " + debtorCount + " (" + string.Join(", ", debtors.Select(d => d.Number).Distinct()) + ")");
                        var debtor = debtors.FirstOrDefault();

                        var accountNumbersOnDebtorTransactions = voucher.LedgerTransactions
                            .Where(l => l.LedgerType == LedgerType.DebtorLedger)
                            .Select(l => l.AccountNumber).Distinct().ToArray();
                        // Exactly one distinct account may appear on debtor-ledger lines. For
                        // example, {"15000"} gives 15000, while {"15000","15001"} or no debtor
                        // lines at all throws.
                        if (accountNumbersOnDebtorTransactions.Length != 1)
                            throw new Exception("Found " + accountNumbersOnDebtorTransactions.Length + " account numbers on debtor transactions");

                        // The number is parsed once per voucher and reused as the debtor column
                        // and the range check on every row.
                        var debtorNumber = accountNumbersOnDebtorTransactions.Single().ToInt32(CultureInfo.InvariantCulture);

                        // Numbering restarts at 1 for each voucher and is pre-incremented when the
                        // row's third column is written.
                        var lineNumber = 0;

                        // Debtor-ledger lines only feed the debtor number and total. Payment lines
                        // only feed the cash account column.
                        foreach (var ledgerTransaction in voucher.LedgerTransactions
                            .Where(t => t.LedgerType == LedgerType.GeneralLedger &&
                                        t.AmountClass != AmountClass.Metadata &&
                                        t.VoucherType != VoucherType.Payment))
                        {
                            try
                            {
                                // Every check up to the KID length runs before the row's first
                                // column is written. A rejected transaction therefore leaves no
                                // partial row from this transaction.
                                if (!_supportedVoucherTypes.Contains(ledgerTransaction.VoucherType)) throw new Exception("Voucher type " + ledgerTransaction.VoucherType + " is not supported");
                                if (ledgerTransaction.VoucherType.IsInvoice() && debtor?.Address == null) throw new Exception("Debtor with address is required for invoices");
                                // The check uses the voucher-level debtor number, so it gives the
                                // same result for every row of a voucher. For example, 15000
                                // passes and 20000 fails.
                                if (!_allowedDebtorNumberRanges.Any(r => r.InRange(debtorNumber))) throw new Exception("Debtor number " + debtorNumber + "is outside allowed ranges (" + string.Join(",", _allowedDebtorNumberRanges.Select(r => r.GetFormattedRange())) + ")");
                                // An AmountClass other than Ordinary is accepted only if it has
                                // the raw value 4096, the transaction is a reminder, or the VAT
                                // class is one of the four listed.
                                if (ledgerTransaction.AmountClass != AmountClass.Ordinary &&
                                    (int)ledgerTransaction.AmountClass != 4096 &&
                                    ledgerTransaction.VoucherType != VoucherType.Reminder &&
                                    ledgerTransaction.VatClass != VatClass.NotVatRelatedNorNoChangesInDecimalFormat &&
                                    ledgerTransaction.VatClass != VatClass.NotVatRelatedOrZeroPercent &&
                                    ledgerTransaction.VatClass != VatClass.IncomingWithoutVatNotVatRelatedArticle &&
                                    ledgerTransaction.VatClass != VatClass.NotVatRelatedButRelevantForReports) throw new Exception("AmountClass " + ledgerTransaction.AmountClass + " not expected");
                                if (string.IsNullOrEmpty(ledgerTransaction.InvoiceNumber)) throw new Exception("InvoiceNumber must be specified");
                                if (ledgerTransaction.InvoiceNumber.Length > 18) throw new Exception("InvoiceNumber is too long");
                                if (ledgerTransaction.Date == default) throw new Exception("Date must be specified");
                                // The account must be exactly four characters that pass IsNumber,
                                // such as "3000". It becomes the first segment of the account
                                // column.
                                if (ledgerTransaction.AccountNumber == null || ledgerTransaction.AccountNumber.Length != 4 || !ledgerTransaction.AccountNumber.IsNumber())
                                    throw new Exception("Account number should be a 4 digit number");

                                // Department and project codes are optional. When present, their
                                // length limits match the zero-padded widths of 2 and 5 used in
                                // the account column.
                                if (!ledgerTransaction.DepartmentCode.IsNullOrEmpty())
                                {
                                    if (ledgerTransaction.DepartmentCode.Length > 2)
                                        throw new Exception("DepartmentCode can not me longer than 2 digits");

                                    if (!ledgerTransaction.DepartmentCode.IsNumber())
                                        throw new Exception("DepartmentCode must be a number");
                                }

                                if (!ledgerTransaction.ProjectCode.IsNullOrEmpty())
                                {
                                    if (ledgerTransaction.ProjectCode.Length > 5)
                                        throw new Exception("ProjectCode can not me longer than 5 digits");

                                    if (!ledgerTransaction.ProjectCode.IsNumber())
                                        throw new Exception("ProjectCode must be a number");
                                }

                                if (ledgerTransaction.Kid != null && ledgerTransaction.Kid.Length > 27)
                                    throw new Exception("KID is too long");

                                // Invoices are identified by invoice number and other types by
                                // voucher number. Only the invoice number is checked against the
                                // 18-character limit.
                                agroØkonomiCsvWriter.WriteColumn(ledgerTransaction.VoucherType.IsInvoice() ? ledgerTransaction.InvoiceNumber : ledgerTransaction.VoucherNumber, false);
                                agroØkonomiCsvWriter.WriteColumn(ledgerTransaction.Date);
                                agroØkonomiCsvWriter.WriteColumn(++lineNumber);
                                // For example, account "3000", department "5" and project "12"
                                // give "3000.05.00012.000". A null department becomes "00" and a
                                // null project becomes "00000".
                                agroØkonomiCsvWriter.WriteColumn(ledgerTransaction.AccountNumber + "." + (ledgerTransaction.DepartmentCode ?? "").PadLeft(2, '0') + "." + (ledgerTransaction.ProjectCode ?? "").MaxLength(5).PadLeft(5, '0') + ".000", true);
                                // An explicit TaxCode takes precedence; otherwise the numeric
                                // value of the mapped VAT class is used. Either value is
                                // left-padded to two characters, so 3 becomes "03" and "12" stays
                                // "12".
                                var taxCode =
                                    (ledgerTransaction.TaxCode.IsNullOrEmpty()
                                        ? ((int)ledgerTransaction.VatClass.ToAgroØkonomiTaxCode()).ToString(CultureInfo.InvariantCulture)
                                        : ledgerTransaction.TaxCode).PadLeft(2, '0');
                                agroØkonomiCsvWriter.WriteColumn(taxCode, true);
                                // The text falls back to the debtor name through GetValueOrDefault
                                // and is cut to 37 characters.
                                agroØkonomiCsvWriter.WriteColumn(ledgerTransaction.Text.GetValueOrDefault(debtor?.Name).MaxLength(37), true);
                                agroØkonomiCsvWriter.WriteColumn(ledgerTransaction.GetContraAmount());
                                agroØkonomiCsvWriter.WriteColumn("1.00");
                                agroØkonomiCsvWriter.WriteColumn(debtorNumber);
                                // When no due date is set, the transaction date is used.
                                agroØkonomiCsvWriter.WriteColumn(ledgerTransaction.DateDue ?? ledgerTransaction.Date);
                                agroØkonomiCsvWriter.WriteColumn(ledgerTransaction.Kid);
                                agroØkonomiCsvWriter.WriteColumn(voucher.CashInvoice.GetValueOrDefault() ? 1 : 0);
                                // This is the account found by
                                // ValidateCashInvoiceAndGetCashAccountNumber; it is null for
                                // vouchers without payment transactions.
                                agroØkonomiCsvWriter.WriteColumn(cashAccountNumber);
                                // Reminder rows end after the cash account column. All other rows
                                // add debtor contact details, payment terms, the voucher total and
                                // the credit-note reference.
                                if (ledgerTransaction.VoucherType != VoucherType.Reminder)
                                {
                                    agroØkonomiCsvWriter.WriteColumn(voucher.CashInvoice.GetValueOrDefault() ? CashDepartment : null, voucher.CashInvoice.GetValueOrDefault() && CashDepartment.IsNotNullOrEmpty() && !CashDepartment.IsNumber());
                                    agroØkonomiCsvWriter.WriteColumn(debtor?.Name.MaxLength(40), true);
                                    agroØkonomiCsvWriter.WriteColumn(null, true); // postadresse
                                    agroØkonomiCsvWriter.WriteColumn(debtor?.Address?.Address1.MaxLength(40), true);
                                    agroØkonomiCsvWriter.WriteColumn(debtor?.Address?.Address2.MaxLength(40), true);
                                    agroØkonomiCsvWriter.WriteColumn(debtor?.Address?.ZipCode.MaxLength(40), true);
                                    agroØkonomiCsvWriter.WriteColumn(debtor?.Address?.City.MaxLength(40), true);

                                    agroØkonomiCsvWriter.WriteColumn(debtor?.Phone?.MaxLength(15), true);
                                    agroØkonomiCsvWriter.WriteColumn(debtor?.CellPhone?.MaxLength(15), true);

                                    // The email is written only if EmailAddress.TryParse returns a
                                    // string of at most 60 characters. Otherwise a null column is
                                    // still written so later columns keep their positions.
                                    if (EmailAddress.TryParse(debtor?.Email) is string email && email.Length <= 60)
                                        agroØkonomiCsvWriter.WriteColumn(email, true);
                                    else
                                        agroØkonomiCsvWriter.WriteColumn(null, true);

                                    agroØkonomiCsvWriter.WriteColumn(null, true); // web(grense), skal ikke brukes (men brukes visst for nettfaktura)

                                    // For example, a due date 30 days after the transaction date
                                    // gives 30.
                                    agroØkonomiCsvWriter.WriteColumn(GetNumberOfDaysUntilDueDate(ledgerTransaction.Date, ledgerTransaction.DateDue)); // purrefritt antall dager når KID er oppgitt
                                    agroØkonomiCsvWriter.WriteColumn(debtorAmount);

                                    // A credit note repeats its own invoice number here; other
                                    // types leave the column null.
                                    agroØkonomiCsvWriter.WriteColumn(ledgerTransaction.VoucherType == VoucherType.CreditNote ? ledgerTransaction.InvoiceNumber : null); // innkrav fakturanr
                                }
                                agroØkonomiCsvWriter.WriteLine();
                            }
                            catch (Exception e)
                            {
                                // The inner exception is kept and the transaction's ToString is
                                // added; the voucher-level catch below then adds the voucher as
                                // well.
                                throw new Exception("Failed to write ledger transaction " + ledgerTransaction, e);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Failed to write voucher " + voucher, e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the general-ledger account used to pay a cash invoice, or null when there are no
        /// payment transactions and the voucher is not a cash invoice. Payment transactions are
        /// allowed only when CashInvoice is true. A cash invoice that has ledger transactions but
        /// no payment throws.
        /// </summary>
        private static string ValidateCashInvoiceAndGetCashAccountNumber([NotNull] IVoucher voucher)
        {
            if (voucher == null) throw new ArgumentNullException(nameof(voucher));
            if (voucher.LedgerTransactions == null) throw new ArgumentNullException(nameof(voucher.LedgerTransactions));

            string cashAccountNumber = null;
            if (voucher.LedgerTransactions.Any(l => l.VoucherType == VoucherType.Payment))
            {
                if (voucher.CashInvoice != true) throw new Exception("Payment transactions are only supported for cash invoices");
                var paymentTransactions = voucher.LedgerTransactions.Where(l => l.VoucherType == VoucherType.Payment)
                    .ToReadOnlyCollection();
                // Verify ledgers
                var debtorAmount = paymentTransactions.Where(l => l.LedgerType == LedgerType.DebtorLedger).GetContraAmount();
                // The debtor-side payment, as a contra amount, must settle the voucher's remainder
                // exactly.
                if (debtorAmount != voucher.GetRemainder())
                    throw new Exception("Payment ledger transactions amount should match the invoice amount on invoices, " +
                                        debtorAmount.ToAmountString() + " did not match " + voucher.GetRemainder());
                var debtorLedgerAmount = paymentTransactions.Where(l => l.LedgerType == LedgerType.DebtorLedger).GetAmount();
                var generalLedgerAmount = paymentTransactions.Where(l => l.LedgerType == LedgerType.GeneralLedger).GetContraAmount();
                // Both sides must mirror each other. For example, if the debtor-ledger GetAmount
                // sums to 250.00, the general-ledger GetContraAmount must also be 250.00.
                if (debtorLedgerAmount != generalLedgerAmount)
                    throw new Exception(
                        "The ledger payment transactions should have the exact opposite amount to general ledger and debtor ledger (" +
                        debtorLedgerAmount.ToAmountString() + " was not equal to " + generalLedgerAmount.ToAmountString() + ")");

                var cashAccountNumbers =
                    paymentTransactions.Where(l => l.LedgerType == LedgerType.GeneralLedger).Select(t => t.AccountNumber).Distinct()
                        .ToReadOnlyCollection();
                // All general-ledger payment lines must share one account; two different accounts,
                // or none, throw.
                if (cashAccountNumbers.Count != 1)
                    throw new Exception("Expected to find 1 cash account number, found multiple (" + string.Join(",", cashAccountNumbers) + ")");
                cashAccountNumber = cashAccountNumbers.Single();
            }
            else if (voucher.CashInvoice.GetValueOrDefault(false) && voucher.LedgerTransactions.Any())
            {
                // Expecting a payment ledger transaction.
                throw new Exception($"Failed to process {voucher.GetName()}. When CashInvoice is true, there should be a ledger transaction with type {VoucherType.Payment}.");
            }

            return cashAccountNumber;
        }

        /// <summary>
        /// Returns the whole-day span from date to due. Convert.ToInt32 rounds to the nearest even
        /// number, so 29.5 days gives 30 and 30.5 gives 30. A missing due date, or a span of 365
        /// days or more, gives 1. A due date before the date gives a negative count.
        /// </summary>
        private static int GetNumberOfDaysUntilDueDate(DateTime date, DateTime? due)
        {
            if (due is DateTime d)
            {
                double numberOfDaysUntilToday = (d - date).TotalDays;
                if (numberOfDaysUntilToday < 365)
                {
                    return Convert.ToInt32(numberOfDaysUntilToday);
                }
            }
            return 1;
        }

        /// <summary>
        /// The debtor number must fall in one of these ranges or every row of the voucher is
        /// rejected.
        /// </summary>
        readonly Range[] _allowedDebtorNumberRanges = {
            new Range(10000, 19999),
            new Range(50000, 97999)
        };

        /// <summary>
        /// Any other voucher type on a written general-ledger line throws. Reminder rows use the
        /// shorter column set.
        /// </summary>
        readonly VoucherType[] _supportedVoucherTypes = {
            VoucherType.Invoice,
            VoucherType.CreditNote,
            VoucherType.Reminder
        };
    }
}
