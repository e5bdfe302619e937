/*
 * Reads the first worksheet of an Excel workbook as ledger postings and groups them into vouchers.
 * Read can fill unset column indexes from the header row through ReadHeaders, checks the required
 * columns, then turns each data row into one LedgerTransaction. It adds a second, balancing line
 * when the row names a contra account, or pairs an account with a customer or supplier number.
 * GetLedgerType picks the ledger for a row, and ReadDebtor builds customer details from the same
 * row. The postings must sum to zero unless AllowDifference is set, and are then grouped by
 * voucher number into Voucher objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Galsarix.Ics.Library;
using Infragistics.Documents.Excel;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Parses a single-sheet ledger export. Each column property is a cell index; a null index
    /// means the column is absent. ReadHeaders writes detected indexes into these same properties,
    /// so they stay set for any later call to Read on the same instance.
    /// </summary>
    [FileFormatType(FileFormatType.Excel)]
    public class GenericExcelLedgerTransactionsFileReader : InfragisticsGenericExcelFileReaderBase, IInvoiceFileReader
    {
        public GenericExcelLedgerTransactionsFileReader(AddressExtractor addressExtractor) : base(addressExtractor)
        {
        }

        /// <summary>
        /// Required: Read throws if this is still null after header detection.
        /// </summary>
        public int? AccountNumberColumn { get; set; }

        public int? AccountNameColumn { get; set; }

        [Description("Can be used on the same row as one of account, supplier or customer.")]
        public int? ContraAccountNumberColumn { get; set; }

        public int? DescriptionColumn { get; set; }

        /// <summary>
        /// Signed single-amount column; when null, both DebitColumn and CreditColumn must be set
        /// instead.
        /// </summary>
        public int? AmountColumn { get; set; }

        public int? DebitColumn { get; set; }

        public int? CreditColumn { get; set; }

        public int? CurrencyColumn { get; set; }

        public int? DateColumn { get; set; }

        public int? DueDateColumn { get; set; }

        public int? TaxCodeColumn { get; set; }

        public int? CustomerNumberColumn { get; set; }

        public int? CustomerNameColumn { get; set; }

        public int? AddressColumn { get; set; }

        public int? Address2Column { get; set; }

        public int? ZipCodeColumn { get; set; }

        public int? CityColumn { get; set; }

        public int? CountryColumn { get; set; }

        public int? EmailColumn { get; set; }

        public int? SupplierNumberColumn { get; set; }

        public int? SupplierNameColumn { get; set; }

        public int? VoucherTypeColumn { get; set; }

        public int? VoucherTypeCodeColumn { get; set; }

        public int? ProjectCodeColumn { get; set; }

        public int? DepartmentCodeColumn { get; set; }

        public int? VoucherNumberColumn { get; set; }

        public int? InvoiceNumberColumn { get; set; }

        public int? KidColumn { get; set; }

        /// <summary>
        /// When set, only an account number equal to this text (via EqualText) marks a row as a
        /// debtor posting, and the fallbacks in GetLedgerType are skipped.
        /// </summary>
        public string DebtorLedgerAccount { get; set; }

        /// <summary>
        /// When set, only an account number equal to this text marks a row as a supplier posting,
        /// and the fallbacks in GetLedgerType are skipped.
        /// </summary>
        public string SupplierLedgerAccount { get; set; }

        /// <summary>
        /// When false, Read throws unless all postings in the sheet sum to exactly zero.
        /// </summary>
        public bool AllowDifference { get; set; }

        /// <summary>
        /// Iterator method: nothing, including loading the workbook, header detection and
        /// validation, runs until the result is enumerated. The stream must stay readable until
        /// then, and exceptions surface during enumeration rather than at this call.
        /// </summary>
        public IEnumerable<IVoucher> Read(System.IO.Stream stream)
        {
            var rows = Workbook.Load(stream).Worksheets[0].Rows;

            // Header detection runs before the required-column checks, so a column found only by
            // header text still satisfies them.
            if (HasHeaders ?? false)
            {
                ReadHeaders(rows[this.HeaderRowIndex].Cells);
            }

            if (!AccountNumberColumn.HasValue)
            {
                throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.AccountNumber));
            }
            // Either one signed amount column or both debit and credit columns must be known; a
            // debit column alone is rejected.
            if (!AmountColumn.HasValue)
            {
                if (!DebitColumn.HasValue || !CreditColumn.HasValue)
                {
                    throw new Exception(string.Format(Translations.CouldNotDetermineColumn, Translations.Amount));
                }
            }

            var transactions = new List<LedgerTransaction>();

            // Starts at StartRowIndex, so the header row and anything above it can be excluded by
            // the base configuration.
            for (var i = StartRowIndex; i < rows.Count(); i++)
            {
                try
                {
                    var cells = rows[i].Cells;

                    if (cells.All(c => c.Value?.ToString().IsNullOrWhiteSpace() == true))
                        continue;

                    var accountNumber = cells.GetValue(AccountNumberColumn)
                                             .Trim();

                    string accountName = null;

                    var customerNumber = cells.GetValue(CustomerNumberColumn);
                    var supplierNumber = cells.GetValue(SupplierNumberColumn);
                    var contraAccount = cells.GetValue(ContraAccountNumberColumn);

                    // Rows with no account, customer or supplier identifier carry no posting and
                    // are skipped rather than rejected.
                    if (accountNumber.IsNullOrEmpty() && customerNumber.IsNullOrEmpty() &&
                        supplierNumber.IsNullOrEmpty())
                        continue;

                    // A contra account balances the row against its own account, so it cannot be
                    // combined with an account number plus a supplier or customer number, which
                    // would need two balancing lines.
                    if (accountNumber.IsNotNullOrEmpty() && contraAccount.IsNotNullOrEmpty() &&
                        supplierNumber.GetValueOrDefault(customerNumber).IsNotNullOrEmpty())
                        throw new Exception(
                            "Contra account can not be used with both account number and supplier/customer number.");

                    if (customerNumber.IsNotNullOrEmpty() && supplierNumber.IsNotNullOrEmpty())
                        throw new Exception(
                            "Customer number and supplier number can not be specified on the same row.");

                    // Example: account empty, customer "10023", DebtorLedgerAccount unset gives
                    // Debtor, and the customer number then replaces the account number below.
                    var ledgerType = GetLedgerType(accountNumber, customerNumber, supplierNumber);

                    Debtor debtor = null;

                    // A Debtor result without a customer number, for instance from a matching
                    // DebtorLedgerAccount, falls back to a plain account posting. This keeps
                    // debtor postings always tied to a customer number.
                    if (ledgerType == LedgerType.Debtor)
                    {
                        if (!string.IsNullOrEmpty(customerNumber))
                        {
                            accountNumber = customerNumber;
                            debtor = ReadDebtor(customerNumber, cells);
                        }
                        else
                        {
                            ledgerType = LedgerType.Account;
                        }
                    }
                    else if (ledgerType == LedgerType.Supplier)
                    {
                        if (!string.IsNullOrEmpty(supplierNumber))
                        {
                            accountNumber = supplierNumber;
                        }
                        else
                        {
                            ledgerType = LedgerType.Account;
                        }
                    }
                    else
                    {
                        accountName = cells.GetValue(AccountNameColumn);
                    }

                    if (string.IsNullOrEmpty(accountNumber))
                    {
                        throw new Exception("Account Number must be set. LedgerType is " + ledgerType);
                    }

                    decimal debit = default(decimal), credit = default(decimal);

                    // A signed amount is split by sign. Example: -250 gives credit 250 and debit
                    // 0, while 100 gives debit 100 and credit 0.
                    if (AmountColumn.HasValue)
                    {
                        var amount = cells.GetDecimal(AmountColumn).GetValueOrDefault();

                        if (amount < 0)
                            credit = -amount;
                        else
                            debit = amount;
                    }
                    else
                    {
                        // The credit cell is taken as an absolute value, so -50 and 50 both give
                        // credit 50; the debit cell is used as read, sign included.
                        credit = Math.Abs(cells.GetDecimal(CreditColumn).GetValueOrDefault());
                        debit = cells.GetDecimal(DebitColumn).GetValueOrDefault();
                    }

                    var transaction = new LedgerTransaction
                    {
                        AccountNumber = accountNumber,
                        AccountName = accountName,
                        VoucherType = GetVoucherType(cells.GetValue(VoucherTypeColumn)),
                        Text = cells.GetValue(DescriptionColumn),

                        Credit = credit,
                        Debit = debit,

                        LedgerType = ledgerType,

                        VoucherNumber = cells.GetValue(VoucherNumberColumn),
                        InvoiceNumber = cells.GetValue(InvoiceNumberColumn),
                        VoucherTypeCode = cells.GetValue(VoucherTypeCodeColumn),

                        Date = cells.TryGetDate(DateColumn, null, DateFormat) ?? DateTime.Today,
                        DateDue = cells.TryGetDate(DueDateColumn, null, DateFormat),
                        TaxCode = cells.GetValue(TaxCodeColumn),
                        ProjectCode = cells.GetValue(ProjectCodeColumn),
                        DepartmentCode = cells.GetValue(DepartmentCodeColumn),
                        Currency = cells.GetValue(CurrencyColumn),

                        Debtor = debtor,
                        Kid = cells.GetValue(KidColumn)
                    };

                    transactions.Add(transaction);

                    // An account posting that also carries a supplier number gets a mirrored
                    // supplier line. The clone keeps the voucher number, date and texts but takes
                    // the contra amount from GetContraAmount.
                    if (ledgerType == LedgerType.Account && supplierNumber.IsNotNullOrEmpty())
                    {
                        var t = transaction.AsLedgerTransactionClone();
                        t.LedgerType = LedgerType.Supplier;
                        t.AccountNumber = supplierNumber;
                        t.AccountName = null;
                        // Without a supplier name column the clone keeps the original Debtor,
                        // which is null for account postings.
                        if (SupplierNameColumn != null)
                        {
                            t.Debtor = new Debtor
                            {
                                Number = supplierNumber,
                                Name = cells.GetValue(SupplierNameColumn)
                            };
                        }
                        t.SetAmount(t.GetContraAmount());
                        transactions.Add(t);
                    }
                    else if (ledgerType == LedgerType.Account && customerNumber.IsNotNullOrEmpty())
                    {
                        var t = transaction.AsLedgerTransactionClone();
                        t.LedgerType = LedgerType.Debtor;
                        t.AccountNumber = customerNumber;
                        t.AccountName = null;
                        t.Debtor = ReadDebtor(customerNumber, cells);
                        t.SetAmount(t.GetContraAmount());
                        transactions.Add(t);
                    }
                    else if (contraAccount.IsNotNullOrEmpty())
                    {
                        var t = transaction.AsLedgerTransactionClone();

                        t.LedgerType = LedgerType.Account;
                        t.AccountNumber = contraAccount;
                        t.AccountName = null;
                        t.Debtor = null;

                        t.SetAmount(t.GetContraAmount());
                        transactions.Add(t);
                    }
                }
                catch (Exception exception)
                {
                    // Wraps any row failure with the zero-based row index, keeping the original
                    // exception as the inner one.
                    throw new Exception("Failed to read at row index " + i, exception);
                }
            }

            // Here be magic: transform individual ledger transactions into vouchers

            if (transactions.Any())
            {
                if (!AllowDifference)
                {
                    // The balance check covers the whole sheet, not each voucher; the message
                    // lists every posting's account and amount to help find the imbalance.
                    if (transactions.Sum(l => l.GetAmount()) != 0m)
                        throw new Exception("Sum should be 0, was " + transactions.Sum(l => l.GetAmount()) +
                                            ". Number of transactions: " + transactions.Count + Environment.NewLine +
                                            string.Join(Environment.NewLine,
                                                transactions
                                                    .Select(l =>
                                                        l.AccountNumber.PadLeft(6) + " " +
                                                        l.GetAmount().ToAmountString())
                                                    .ToArray()));
                }


                // Rows sharing a voucher number form one voucher; rows with no voucher number all
                // land in one group with a null key.
                foreach (var voucherGroup in transactions.GroupBy(l => l.VoucherNumber))
                {
                    // The latest posting date in the group becomes the voucher date.
                    var date = voucherGroup.Max(l => l.Date);
                    var voucherType = VoucherType.Unknown;
                    // The voucher debtor comes only from debtor and supplier lines; distinct
                    // debtors are compared with DebtorEqualityComparer before TrySingle picks one.
                    var debtor = voucherGroup.Where(t => t.LedgerType != LedgerType.Account)
                        .Select(t => t.Debtor).Distinct(new DebtorEqualityComparer<Debtor>())
                        .TrySingle();
                    // Precedence is invoice, then credit note, then payment. Invoice and credit
                    // note also need a resolved debtor, while payment does not; otherwise the type
                    // stays Unknown.
                    if (debtor != null && voucherGroup.Any(l => l.VoucherType == VoucherType.invoice))
                    {
                        voucherType = VoucherType.invoice;
                    }
                    else
                    {
                        if (debtor != null && voucherGroup.Any(l => l.VoucherType == VoucherType.creditNote))
                        {
                            voucherType = VoucherType.creditNote;
                        }
                        else
                        {
                            if (voucherGroup.Any(l => l.VoucherType == VoucherType.Payment))
                                voucherType = VoucherType.Payment;
                        }
                    }


                    decimal amount;

                    // Only debtor and supplier lines count toward the voucher amount.
                    var amountedTransactions = voucherGroup.Where(t => t.LedgerType != LedgerType.Account);
                    if (voucherType == VoucherType.invoice)
                    {
                        // For invoices only debtor lines with a positive debit are summed; for
                        // credit notes and payments only debtor lines with a positive credit.
                        amount = amountedTransactions.Where(t => t.LedgerType == LedgerType.Debtor && t.Debit > 0)
                            .GetAmount();
                    }
                    else if (voucherType == VoucherType.creditNote || voucherType == VoucherType.Payment)
                    {
                        amount = amountedTransactions.Where(t => t.LedgerType == LedgerType.Debtor && t.Credit > 0)
                            .GetAmount();
                    }
                    else
                    {
                        amount = amountedTransactions.GetAmount();
                    }

                    var vouch = new Voucher
                    {
                        VoucherType = voucherType,
                        Date = date,
                        LedgerTransactions = voucherGroup.ToArray(),
                        Currency = voucherGroup.Select(t => t.Currency).TrySingle(),
                        InvoiceNumber = voucherGroup.Select(t => t.InvoiceNumber).TrySingle(),
                        Amount = amount,
                        CashInvoice =
                            voucherType.IsInvoice() && voucherGroup
                                .Where(t => t.LedgerType == LedgerType.Debtor).GetAmount() == 0 &&
                            voucherGroup.Any(t => t.LedgerType == LedgerType.Debtor && t.Debit != 0),
                        Debtor = debtor,
                        Kid = voucherGroup.Where(t => t.LedgerType != LedgerType.Account).Select(t => t.Kid)
                            .TrySingle(),
                        Text = voucherGroup.Select(t => t.Text).TrySingle(),
                        DateDue = voucherGroup
                            .Where(t => t.LedgerType != LedgerType.Account && t.DateDue.HasValue).Select(t => t.DateDue)
                            .TrySingle(),
                        Remainder = voucherType.IsInvoice()
                            ? voucherGroup.Where(t => t.LedgerType == LedgerType.Debtor).GetAmount()
                            : (decimal?) null
                    };


                    // Only a non-empty voucher number is copied to NumberFormatted; the null-key
                    // group leaves it unset.
                    if (!string.IsNullOrEmpty(voucherGroup.Key))
                    {
                        vouch.NumberFormatted = voucherGroup.Key;
                    }

                    yield return vouch;
                }
            }
        }

        /// <summary>
        /// Builds the customer details from the current row. The zip code cell is read as
        /// displayed, and the address parts are combined by AddressExtractor.
        /// </summary>
        private Debtor ReadDebtor(string customerNumber, WorksheetCellCollection cells)
        {
            var debtor = new Debtor
            {
                Number = customerNumber
            };

            debtor.Name = cells.GetValue(CustomerNameColumn);

            debtor.Email = cells.GetValue(EmailColumn);

            debtor.Address = AddressExtractor.GetAddress(cells.GetValue(AddressColumn), cells.GetValue(Address2Column),
                cells.GetValue(ZipCodeColumn, TextFormatMode.AsDisplayed), cells.GetValue(CityColumn), cells.GetValue(CountryColumn)).AsAddress();

            return debtor;
        }

        /// <summary>
        /// Fills only column properties that are still null, so indexes set explicitly always win
        /// over header text. Each header lookup passes a list of candidate labels to
        /// GetColumnIndex.
        /// </summary>
        private void ReadHeaders(IEnumerable<WorksheetCell> row)
        {
            if (!VoucherNumberColumn.HasValue)
            {
                VoucherNumberColumn = GetColumnIndex(row, true, "Vouchern", "Bilagsn");
            }

            if (!InvoiceNumberColumn.HasValue)
            {
                InvoiceNumberColumn = GetColumnIndex(row, true, "Fakturan", "InvoiceNumber", "InvoiceNo", "Rechnungsn");
            }

            if (!AccountNumberColumn.HasValue)
            {
                AccountNumberColumn = GetColumnIndex(row, true, "Account Nu", "AccountNu", "Account No", "AccountNo", "Kontonr", "Kontonu");
            }

            if (!AccountNameColumn.HasValue)
            {
                AccountNameColumn = GetColumnIndex(row, true, Translations.AccountName, "Account Na", "Kontona");
            }

            if (!DescriptionColumn.HasValue)
            {
                // "Name" and "Navn" also appear among customer name labels further down, so the
                // two properties may resolve to the same column, depending on how GetColumnIndex
                // matches.
                DescriptionColumn = GetColumnIndex(row, false, "Text", "Description", "Name", "Tekst", "Beskrivelse",
                    "Navn");
            }

            if (!AmountColumn.HasValue)
            {
                AmountColumn = GetColumnIndex(row, false, "Beløp", "Amount");
            }

            if (!DebitColumn.HasValue)
            {
                DebitColumn = GetColumnIndex(row, true, "Debit", "Debet");
            }

            if (!CreditColumn.HasValue)
            {
                CreditColumn = GetColumnIndex(row, true, "Credit", "Kredit");
            }

            if (!DateColumn.HasValue)
            {
                DateColumn = GetColumnIndex(row, false, "Date", "Dato");
            }

            if (!DueDateColumn.HasValue)
            {
                DueDateColumn = GetColumnIndex(row, true, Translations.DueDate, "DueDate", "Forf", "Fällig", "Farfallo");
            }

            if (!TaxCodeColumn.HasValue)
            {
                TaxCodeColumn = GetColumnIndex(row, false, "VAT Code", "Tax Code", "MVA-kode", "MVAkode");
            }

            if (!CustomerNumberColumn.HasValue)
            {
                CustomerNumberColumn = GetColumnIndex(row, true, "Customer No", "Customer No", "Kundenu", "Kundenr");
            }

            if (!CustomerNameColumn.HasValue)
            {
                CustomerNameColumn = GetColumnIndex(row, true, "Customer Na", "Kundena", "Navn");
            }

            if (!AddressColumn.HasValue)
            {
                AddressColumn = GetColumnIndex(row, false, Translations.Address, Translations.Address + " 1", "Address",
                    "Adresse", "Fakturaadresse", "Address 1", "Adresse 1", "Adress", "Adress 1");
            }

            if (!Address2Column.HasValue)
            {
                Address2Column = GetColumnIndex(row, false, Translations.Address + " 2", "Address 2", "Adresse 2",
                    "Adress 2");
            }

            if (!ZipCodeColumn.HasValue)
            {
                ZipCodeColumn = GetColumnIndex(row, true, Translations.PostalCode, "Postn", "Zip", "Postleitzahl", "PLZ");
            }

            if (!CityColumn.HasValue)
            {
                CityColumn = GetColumnIndex(row, false, Translations.PostalCity, "Poststed", "Sted", "City",
                    "Postal Code", "Ort");
            }

            if (!CountryColumn.HasValue)
            {
                CountryColumn = GetColumnIndex(row, false, Translations.Country, "Land", "Landskode", "Country",
                    "CountryCode", "Country Code");
            }

            if (!EmailColumn.HasValue)
            {
                EmailColumn = GetColumnIndex(row, true, "Email", "E-mail", "Epost", "E-post");
            }

            if (!CurrencyColumn.HasValue)
            {
                CurrencyColumn = GetColumnIndex(row, true, "Currency", "Valuta");
            }

            if (!SupplierNumberColumn.HasValue)
            {
                SupplierNumberColumn = GetColumnIndex(row, true, "Supplier N", "Leverandørn");
            }

            if (!VoucherTypeColumn.HasValue)
            {
                VoucherTypeColumn = GetColumnIndex(row, false, "Voucher Type", "Bilagsart");
            }
            
            if (!VoucherTypeCodeColumn.HasValue)
            {
                VoucherTypeCodeColumn = GetColumnIndex(row, false, "Voucher Type Code", "Bilagsart (kode)");
            }

            if (!DepartmentCodeColumn.HasValue)
            {
                DepartmentCodeColumn = GetColumnIndex(row, true, "Avdeling", "Department");
            }

            if (!ProjectCodeColumn.HasValue)
            {
                ProjectCodeColumn = GetColumnIndex(row, true, "Prosjekt", "Project");
            }

            if (!KidColumn.HasValue)
            {
                KidColumn = GetColumnIndex(row, true, Translations.KID, "Kid", "OCR");
            }
        }

        /// <summary>
        /// Decides the debtor rule first, then the supplier rule. Each rule uses the configured
        /// ledger account when one is set, and otherwise tries the identifier-only case and then
        /// the four-digit prefix. Example: account "1500" with no DebtorLedgerAccount gives Debtor.
        /// </summary>
        private LedgerType GetLedgerType(string accountNumber, string customerNumber, string supplierNumber)
        {
            // When DebtorLedgerAccount is set and does not match, the identifier-only and prefix
            // fallbacks are skipped. A row with only a customer number then goes on to the
            // supplier checks.
            if (!string.IsNullOrEmpty(DebtorLedgerAccount))
            {
                if (accountNumber.IsNotNullOrEmpty() && DebtorLedgerAccount.EqualText(accountNumber))
                {
                    return LedgerType.Debtor;
                }
            }
            else if (customerNumber.IsNotNullOrEmpty() && accountNumber.IsNullOrEmpty())
            {
                return LedgerType.Debtor;
            }
            else if (accountNumber?.Length == 4 && accountNumber.StartsWith("15"))
            {
                // Currently only the standard kontoplan is supported
                return LedgerType.Debtor;
            }

            if (!string.IsNullOrEmpty(SupplierLedgerAccount))
            {
                if (SupplierLedgerAccount.EqualText(accountNumber))
                {
                    return LedgerType.Supplier;
                }
            }
            else if (supplierNumber.IsNotNullOrEmpty() && accountNumber.IsNullOrEmpty())
            {
                return LedgerType.Supplier;
            }
            else if (accountNumber?.Length == 4 && accountNumber.StartsWith("24"))
            {
                // Currently only the standard kontoplan is supported
                return LedgerType.Supplier;
            }

            // Reached when no debtor or supplier rule matched; an empty account at this point
            // cannot become a plain account posting.
            if (accountNumber.IsNullOrEmpty())
            {
                throw new Exception("Account number was not specified when both customer and supplier number is unspecified");
            }

            return LedgerType.Account;
        }

        /// <summary>
        /// Maps the voucher type cell to a VoucherType. A few fixed words are checked first, then
        /// every enum name and its Translate() result; anything unmatched gives Unknown.
        /// </summary>
        private static VoucherType GetVoucherType(string voucherType)
        {
            if (voucherType.EqualText("Faktura"))
            {
                return VoucherType.invoice;
            }

            if (voucherType.EqualText("Kreditnota"))
            {
                return VoucherType.creditNote;
            }

            if (voucherType.EqualText("Betaling"))
            {
                return VoucherType.Payment;
            }

            foreach (var type in (VoucherType[]) Enum.GetValues(typeof(VoucherType)))
            {
                if (voucherType.EqualText(type.ToString()) || voucherType.EqualText(type.ToString().Translate()))
                {
                    return type;
                }
            }

            return VoucherType.Unknown;
        }
    }
}
