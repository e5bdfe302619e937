/*
 * Writes ledger transactions as GBAT10 text lines in Windows-1252. Each transaction is wrapped in
 * a MamutTransactionWrapper, with any matching debtor attached. The wrappers are grouped into
 * vouchers by voucher number, falling back to invoice number. One record line is written per
 * non-zero transaction. Two counters run during a call: a line counter passed into every
 * Gbat10FileRecord, and the instance field _voucherNumber. The default SetFileVoucherNumber
 * callback reads _voucherNumber when UseVoucherNumber is false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.Mamut;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class Gbat10FileWriter : ITransactionsFileWriter
    {
        /// <summary>
        /// Reset to 1 at the start of each WriteTransactions call and advanced once per voucher
        /// group, so the Nth group written gets N.
        /// </summary>
        private int _voucherNumber;

        /// <summary>
        /// When set, it is invoked once per transaction and the result goes into the wrapper; when
        /// unset, the wrapper receives null.
        /// </summary>
        public Func<ILedgerTransaction, string> GetDebtorAccountNumberFunc { get; set; }
        public bool AllowAlphaNumericDebtorNumbers { get; set; }
        public bool AllowAlphaNumericVoucherNumbers { get; set; }
        public bool AllowAlphaNumericVoucherTypeCodes { get; set; }
        public bool AllowAlphaNumericProjectCodes { get; set; }
        public bool AllowAlphaNumericDepartmentCodes { get; set; }
        public bool UsePosting1AsDepartmentCodeAndPosting2AsProjectCode { get; set; }
        public bool UseVoucherNumber { get; set; }
        public IMamutVatCodeProvider VatCodeProvider { get; set; }

        public void WriteTransactions(Stream stream, IEnumerable<ILedgerTransaction> transactions)
        {
            WriteTransactions(stream, transactions, null, null);
        }

        /// <summary>
        /// Either callback may be null. A null setFileVoucherNumberFunc falls back to
        /// SetFileVoucherNumber, and a null getLineSuffixFunc appends nothing to each line.
        /// </summary>
        public void WriteTransactions(Stream stream, IEnumerable<ILedgerTransaction> transactions, Action<ILedgerTransaction, Gbat10FileRecord> setFileVoucherNumberFunc, Func<MamutTransactionWrapper, string> getLineSuffixFunc)
        {
            var transactionsCollection = transactions.ToCollection();
            // Deferred query, so it is re-enumerated over all transactions for every debtor lookup
            // below.
            var debtors = transactionsCollection.Select(t => t.Debtor).Where(debtor => debtor != null);

            // Disposing the StreamWriter at the end of the block also closes the caller's stream.
            using (var sw = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                var mamutTransactions = transactionsCollection.Select(t =>
                {
                    // Only debtor-ledger transactions get a debtor, namely the first non-null
                    // Debtor in the whole input whose Number equals this transaction's
                    // AccountNumber.
                    var debtor = debtors.FirstOrDefault(d => t.LedgerType == LedgerType.Debtor && d.Number == t.AccountNumber);
                    // ToList forces this projection before anything is written, so a single
                    // VAT-class transaction fails the call with nothing written to the stream.
                    if (t.AmountClass == AmountClass.Vat) throw new Exception("From 2017, VAT transactions are not allowed. Use gross mode (sales account transactions with tax code).");
                    var debtorAccountNumber = GetDebtorAccountNumberFunc?.Invoke(t);
                    return new MamutTransactionWrapper(t.AsLedgerTransaction(), debtor, debtorAccountNumber, VatCodeProvider);
                }).ToList();
                // Numbers written lines from 1 upward across all vouchers. It only advances after
                // a successful write, so skipped zero-amount lines consume no number.
                var fileVoucherNr = 1;
                _voucherNumber = 1;
                // An empty VoucherNumber falls back to InvoiceNumber as the group key. Groups are
                // then ordered with NumberSortComparer.
                foreach (var voucher in mamutTransactions.GroupBy(t => t.VoucherNumber.GetValueOrDefault(t.InvoiceNumber)).OrderBy(g => g.Key, new NumberSortComparer()))
                {
                    if(string.IsNullOrEmpty(voucher.Key)) throw new Exception("Failed to determine voucher number for the following transactions" + Environment.NewLine + string.Join(Environment.NewLine, voucher));
                    // Zero-amount lines are dropped. Ordering by the boolean puts debtor-ledger
                    // lines (false) ahead of the others within each voucher.
                    foreach (var transaction in voucher.Where(t => t.GetAmount() != decimal.Zero).OrderBy(t => t.LedgerType != LedgerType.Debtor))
                    {
                        try
                        {
                            // With numeric customer numbers, Custid is formatted with the "0"
                            // pattern (no decimals), and a null Custid stays null.
                            var custIdOutput = AllowAlphaNumericDebtorNumbers ? transaction.CustidString : transaction.Custid?.ToString("0");
                            if (!AllowAlphaNumericVoucherTypeCodes && !transaction.VoucherTypeCode.IsNumber()) throw new Exception("VoucherTypeCode must be a number, was " + transaction.VoucherTypeCode);
                            var record = new Gbat10FileRecord(fileVoucherNr, VatCodeProvider, UsePosting1AsDepartmentCodeAndPosting2AsProjectCode)
                            {
                                Date = transaction.Date,
                                VoucherTypeCode = transaction.VoucherTypeCode,
                                AccountingPeriod = transaction.Date.Month,
                                AccountingYear = transaction.Date.Year,
                                AccountNumber = transaction.AccountNumber,
                                VatCode = transaction.VatCode,
                                Balance = transaction.GetAmount(),
                                CustomerNumber = custIdOutput,
                                SupplierNumber = null,
                                CustomerName = transaction.CustomerName,
                                CustomerAddressLines = transaction.CustomerAddressLines,
                                CustomerZipCode = transaction.CustomerZipCode,
                                CustomerCity = transaction.CustomerCity,
                                InvoiceNumber = transaction.InvoiceNumber,
                                Kid = transaction.Kid,
                                DateDue = transaction.DateDue,
                                BankAccount = transaction.Properties.TryGet("GBAT10.BankAccount"),
                                GeneralLedgerDescription = transaction.Properties.TryGet("GBAT10.GeneralLedgerDescription").GetValueOrDefault(transaction.Text),
                                CustomerLedgerDescription = transaction.Properties.TryGet("GBAT10.CustomerLedgerDescription").GetValueOrDefault(transaction.Text),
                                InterestMode = null,
                                PaymentTermsCode = null
                            };
                            // Without the alphanumeric option, the code is round-tripped through
                            // an integer, so "007" is written as "7". The department code below is
                            // treated the same way.
                            record.ProjectCode = AllowAlphaNumericProjectCodes ? transaction.ProjectCode : transaction.ProjectCode.ToInt32NullableSafe().ToInvariantCultureString();
                            record.DepartmentCode = AllowAlphaNumericDepartmentCodes ? transaction.DepartmentCode : transaction.DepartmentCode.ToInt32NullableSafe().ToInvariantCultureString();
                            record.GrossMode = transaction.GrossMode;
                            record.GrossAmount = transaction.GrossAmount;

                            (setFileVoucherNumberFunc ?? SetFileVoucherNumber)(transaction, record);

                            // Concatenating a null suffix adds nothing, so the line is written
                            // unchanged when no suffix function is given.
                            sw.WriteLine(record.GetText() + getLineSuffixFunc?.Invoke(transaction));

                            fileVoucherNr++;
                        }
                        catch (Exception ex)
                        {
                            // Wraps any failure with the transaction's text, keeping the original
                            // as the inner exception.
                            throw new Exception("Failed to write " + transaction, ex);
                        }
                    }

                    // Advances even when every line in the group was skipped for a zero amount, so
                    // that group's number goes unused.
                    _voucherNumber++;
                }
            }
        }

        /// <summary>
        /// Picks either the transaction's own VoucherNumber or the running group counter. For
        /// example, the third group with UseVoucherNumber false gives "3". That value is stored as
        /// a string when alphanumeric voucher numbers are allowed, otherwise converted to an int.
        /// </summary>
        private void SetFileVoucherNumber(ILedgerTransaction transaction, Gbat10FileRecord record)
        {
            var vnrToUse = UseVoucherNumber ? transaction.VoucherNumber : _voucherNumber.ToString(CultureInfo.InvariantCulture);
            if (AllowAlphaNumericVoucherNumbers)
            {
                record.FileVoucherNumberString = vnrToUse;
            }
            else
            {
                record.FileVoucherNumber = vnrToUse.ToInt32();
            }
        }
    }
}
