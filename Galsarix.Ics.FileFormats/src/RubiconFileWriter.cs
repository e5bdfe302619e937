/*
 * Converts vouchers into a text file with one line per ledger transaction, written to the given
 * stream in code page 1252. Write checks the whole batch first (supported voucher types, ledger
 * transactions present) and only then opens the writer. It then walks every voucher's transactions
 * in order, checks the voucher number and debtor numbers, fills a RubiconFileRecord from the
 * transaction and its voucher, and writes that record's text. ValidateDebtorNumber is the shared
 * range check, switched off by SkipDebtorNumberValidation, and FieldCount is handed to every
 * record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class RubiconFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// FieldCount starts at 56 and can be changed through its setter before Write; each record
        /// is built with whatever value it holds then.
        /// </summary>
        public RubiconFileWriter()
        {
            FieldCount = 56;
        }

        /// <summary>
        /// Any voucher type missing from this list makes Write reject the whole batch before
        /// anything is written.
        /// </summary>
        private readonly VoucherType[] _supportedVoucherTypes = { VoucherType.General, VoucherType.DebitInvoice, VoucherType.CreditInvoice, VoucherType.DebitWarning, VoucherType.Receipt, VoucherType.BankReceipt, VoucherType.Purchase };
        public int FieldCount { get; set; }
        public bool SkipDebtorNumberValidation { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // The vouchers are read up to three times below (type check, null check, writing), all
            // through this one collection.
            var readonlyVouchers = vouchers.ToReadOnlyCollection();
            // Distinct runs before the filter, so each unsupported type is named once: three
            // vouchers of one unsupported type give a message with one name.
            var unsupportedVoucherTypes = readonlyVouchers.Select( v => v.VoucherType).Distinct().Where(vt => !_supportedVoucherTypes.Contains(vt)).ToArray();
            if (unsupportedVoucherTypes.Any())
            {
                throw new NotSupportedException("The following voucher types are not supported: " + string.Join(", ", unsupportedVoucherTypes.Select(v => v.ToString()).ToArray()));
            }

            // This check runs before the StreamWriter exists, so no output is written for a batch
            // that fails here.
            if (readonlyVouchers.Any( i => i.LedgerTransactions == null))
            {
                throw new NotSupportedException("Ledger transactions must be set on all vouchers");
            }

            // The line counter runs across all vouchers, not per voucher, and is pre-incremented
            // below, so the first record gets 1.
            int lineNumber = 0;
            // Disposing the StreamWriter flushes it and closes the underlying stream, so the
            // caller cannot keep using the stream afterwards.
            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                foreach (var voucher in readonlyVouchers)
                {
                    foreach (var ledgerTransaction in voucher.LedgerTransactions)
                    {
                        // An exception here, or from validation, comes after earlier transactions
                        // have already been written, and those lines are flushed when the writer
                        // is disposed.
                        if (string.IsNullOrEmpty( ledgerTransaction.VoucherNumber))
                        {
                            throw new Exception("VoucherNumber was not set on " + ledgerTransaction);
                        }

                        //Validate debtor fields
                        var debtor = ledgerTransaction.LedgerType == LedgerType.Debtor ? ledgerTransaction.Debtor ?? voucher.Debtor : null;
                        // The debtor applies only to Debtor ledger lines and is taken from the
                        // transaction first, falling back to the voucher's debtor.
                        if (debtor != null)
                        {
                            ValidateDebtorNumber(debtor.Number);
                        }

                        if (ledgerTransaction.LedgerType == LedgerType.Debtor)
                        {
                            // Debtor lines have their account number checked too, so a debtor line
                            // passes only when both numbers fall in the allowed range.
                            ValidateDebtorNumber(ledgerTransaction.AccountNumber);
                        }

                        // A positive Debit fills DebitAccount and a positive Credit fills
                        // CreditAccount, and a line with neither gets 0 in both. ExchangeRate is
                        // fixed at 1, so ExchangeAmount and Amount match. For debit and credit
                        // invoices the contra entry comes from the transaction's invoice number,
                        // and for other types from the voucher's credit invoice number, with 0
                        // when none converts. DateDue falls back to the transaction date. The
                        // debtor-related fields stay null on non-debtor lines.
                        var record = new RubiconFileRecord(++lineNumber, FieldCount)
                        {
                            TransType = 0,
                            EntryDate = ledgerTransaction.Date,
                            VoucherNumber = ledgerTransaction.VoucherNumber,
                            VoucherDate = ledgerTransaction.Date,
                            VoucherTypeCode = ledgerTransaction.VoucherTypeCode?.ToInt32Nullable() ?? VismaGlobal.GetDefaultVoucherType(ledgerTransaction.VoucherType),
                            Text = ledgerTransaction.Text,
                            DepartmentCode = ledgerTransaction.DepartmentCode.ToInt32Nullable() ?? 0,
                            ProjectNumber = ledgerTransaction.ProjectCode.ToInt32Nullable() ?? 0,
                            DebitAccount = ledgerTransaction.Debit > 0 ? ledgerTransaction.AccountNumber.ToInt32() : 0,
                            CreditAccount = ledgerTransaction.Credit > 0 ? ledgerTransaction.AccountNumber.ToInt32() : 0,
                            TaxCode = ledgerTransaction.TaxCode.ToInt32Nullable() ?? VismaGlobal.GetDefaultTaxCode(ledgerTransaction),
                            Currency = ledgerTransaction.Currency.GetValueOrDefault("NOK"),
                            ExchangeAmount = ledgerTransaction.GetAmount(),
                            ExchangeRate = 1M,
                            Amount = ledgerTransaction.GetAmount(),
                            ContraEntryNumber = ((ledgerTransaction.VoucherType == VoucherType.DebitInvoice || ledgerTransaction.VoucherType == VoucherType.CreditInvoice) ? ledgerTransaction.InvoiceNumber : voucher.CreditInvoiceNumber).ToInt32Nullable() ?? 0,
                            DateDue = ledgerTransaction.DateDue ?? ledgerTransaction.Date,
                            ContraEntryChainNumber = 0,
                            Quantity = 0,
                            Kid = ledgerTransaction.Kid,
                            TaxClassNumber = null,
                            SalesLedgerAccount = null,
                            SuppliersInvoiceNumber = "0",
                            RemittanceProfileNumber = "0",
                            ProductNumber = "0",
                            EmployeeNumber = "0",
                            EmployeeNumber2 = "0",
                            ExtraCostUnit1Number = "0",
                            ExtraCostUnit2Number = "0",
                            ExtraCostUnit3Number = "0",
                            ExtraCostUnit4Number = "0",

                            Debtor = debtor,
                            ChainNumber = 0,
                            DebtorReference = ledgerTransaction.LedgerType == LedgerType.Debtor ? voucher.DebtorReference : null,
                            SortName = debtor?.Name,
                            DeliveryAddress = ledgerTransaction.LedgerType == LedgerType.Debtor ? voucher.DeliveryAddress : null,
                            SalesPerson = ledgerTransaction.LedgerType == LedgerType.Debtor ? voucher.SalesPerson : null,
                            CreditLimit = null,
                            DistrictNumber = null,
                            TermsOfPayCustNo = null,
                            CustomerTypeNo = null,
                            DiscountGroupCustNo = null,
                            CustomerProfileNo = null,
                            CustomerEmailAddress = debtor?.Email,
                            CustomerOrganisationNumber = debtor?.OrganisationNumber,
                            VatRegistrationNumber = debtor?.Properties.TryGet("Debtor.VatNumber"),

                        };
                        // Each transaction becomes one line, in the order the vouchers and their
                        // transactions were given.
                        writer.WriteLine(record.GetText());
                    }
                }
            }

            
        }

        /// <summary>
        /// The accepted range is 10000 to 49999 inclusive: "10000" passes and "9999" or "50000"
        /// throws. When SkipDebtorNumberValidation is set, the number is not converted at all.
        /// </summary>
        public void ValidateDebtorNumber(string debtorNumber)
        {
            if (!SkipDebtorNumberValidation)
            {
                var numericDebtorNumber = debtorNumber.ToInt32();
                if (numericDebtorNumber < 10000 || numericDebtorNumber > 49999)
                {
                    throw new Exception("Debtor number " + debtorNumber + " is outside the allowed debtor number for Visma Global (10000-49999). Set SkipDebtorNumberValidation to true to skip this validation.");
                }
            }
        }
    }
}
