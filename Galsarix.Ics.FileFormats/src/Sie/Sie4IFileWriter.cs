/*
 * Turns a set of vouchers and their ledger transactions into an SIE type 4 file written to a
 * stream. Write checks its inputs, then builds an in-memory list of SieItem records in file order:
 * header and company data, a fiscal-year record for each year group, the accounts chart, currency,
 * dimension declarations, accounts, and one verification for each voucher type code, voucher
 * number and day. A StreamWriter is opened only after the whole list is built, so an exception
 * anywhere earlier leaves the stream untouched. GetDimensionValue supplies dimension values to
 * both the declarations and the transaction rows. GetNextVoucherNumber keeps a counter in the
 * NextVoucherNumber property between calls.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Model;
using System.Globalization;
using CodeAnalysis = System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace Galsarix.Ics.FileFormats.Sie
{
    public class Sie4IFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Replaces Creditor.Name in the company-name record when GetValueOrDefault finds a value
        /// in it.
        /// </summary>
        [Description("Used to override the creditor name")]
        public string CreditorName { get; set; }
        /// <summary>
        /// Passed together with the batch date to the SieGenItem header record.
        /// </summary>
        public string ClientNumber { get; set; }
        /// <summary>
        /// Date of the SieGenItem header record; DateTime.Now is used when this is null.
        /// </summary>
        public DateTime? BatchDate { get; set; }

        /// <summary>
        /// Required: Write throws before building anything when it is null. It supplies the company
        /// name fallback, the organisation number and the address.
        /// </summary>
        public ICreditor Creditor { get; set; }

        /// <summary>
        /// Gets or sets the currency of the transactions. Values must be specified in the ISO 4217 currency codes.
        /// </summary>
        public string Currency { get; set; }

        /// <summary>
        /// Gets or sets the accounts chart for the ledger. Default is EUBAS97.
        /// </summary>
        public string AccountsChart { get; set; }

        /// <summary>
        /// Gets or sets the account number for the customer ledger. Default is 1510. Use macro [CustomerNumber] if the customer number should be written.
        /// </summary>
        [Description("The account number used for customer ledger transactions. Default is 1510. Use macro [CustomerNumber] if the customer number should be written.")]
        public string CustomerLedgerAccountNumber { get; set; }
        /// <summary>
        /// Names given to the dimension declarations. Dimensions 1, 2, 6 and 8 fall back to
        /// built-in names when unset; the others are passed on as they are, null included.
        /// </summary>
        public string Dimension1Name { get; set; }
        public string Dimension2Name { get; set; }
        public string Dimension3Name { get; set; }
        public string Dimension4Name { get; set; }
        public string Dimension5Name { get; set; }
        public string Dimension6Name { get; set; }
        public string Dimension7Name { get; set; }
        public string Dimension8Name { get; set; }
        public string Dimension9Name { get; set; }

        /// <summary>
        /// Passed to the FiscalYear helpers that find fiscal-year starts and group transactions by
        /// year.
        /// </summary>
        public int? FiscalYearStartMonth { get; set; }

        /// <summary>
        /// When set, every verification's voucher number is replaced by a running sequence, and
        /// Write leaves this property advanced past the last number used.
        /// </summary>
        public long? NextVoucherNumber { get; set; }

        [Description(@"Text used on the #VER record. 
Macros: 
{Date:yyyy-MM-dd}
{Date} (date formatted with invariant culture)
{DateFormatted} (date formatted with the current culture)
")]
        public string VerificationText { get; set; }

        /// <summary>
        /// Skip writing the number series record (#VER A 123 "The text").
        /// </summary>
        public bool DoNotWriteNumberSeries { get; set; }

        /// <summary>
        /// Skip writing the voucher number (#VER A 123 "The text").
        /// </summary>
        public bool DoNotWriteVoucherNumber { get; set; }
        
        /// <summary>
        /// Preconditions: vouchers is not null, every voucher has a non-null LedgerTransactions
        /// collection, and Creditor is set. Disposing the StreamWriter at the end also closes the
        /// stream.
        /// </summary>
        public void Write(Stream stream, [CodeAnalysis.NotNull] IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null)
            {
                throw new ArgumentNullException(nameof(vouchers));
            }
            if (Creditor == null)
            {
                throw new Exception("Creditor must be set before writing");
            }
            // Materialised once because the vouchers are enumerated several times below.
            var vouchersCollection = vouchers.ToCollection();
            if (vouchersCollection.Any(v => v.LedgerTransactions == null))
            {
                throw new Exception("Ledger transactions must be specified on all vouchers");
            }

            // Flattened once for the fiscal-year and dimension checks; the verification loop
            // flattens the vouchers again on its own.
            var allLedgerTransactions = vouchersCollection.SelectMany(v => v.LedgerTransactions).ToCollection();
            // Header records that every file gets, in this order; the program record carries the
            // first three parts of this assembly's version.
            var items = new List<SieItem>
            {
                new SieFlaggaItem(false),
                new SieProgramItem("iizy", GetType().Assembly.GetName().Version.ToString(3)),
                new SieFormatItem("PC8"),
                new SieGenItem(BatchDate ?? DateTime.Now, ClientNumber),
                new SieTypItem("4"),
                new SieProsaItem("Exported by iizy"),
                new SieCompanyNameItem(CreditorName.GetValueOrDefault(Creditor.Name))
            };

            // The organisation-number record is left out when the creditor has none.
            if (!string.IsNullOrEmpty(Creditor.OrganisationNumber))
            {
                items.Add(new SieOrganisationNumberItem(Creditor.OrganisationNumber));
            }

            // The address record is written without a phone number.
            if (Creditor.Address != null)
            {
                items.Add(new SieAddressItem(Creditor.Address, null));
            }

            // The latest transaction date decides which fiscal year counts as year 0. At least one
            // transaction is needed, because Max throws on an empty sequence.
            DateTime currentFiscalYearStart = FiscalYear.GetFiscalYearStart(allLedgerTransactions.Max(t => t.Date), FiscalYearStartMonth);
            
            // Group by fiscal year
            var financialYears = new List<SieFinancialYearItem>();

            // Each group returned by the helper yields exactly one fiscal-year record.
            foreach (var fiscalYearTransactions in FiscalYear.GroupByFiscalYear(allLedgerTransactions.Select(t => (t.Date, t)), FiscalYearStartMonth))
            {
                // The group's earliest date is moved back to its fiscal-year start, so the record
                // covers the whole year even when the first transaction falls later.
                DateTime startDate = FiscalYear.GetFiscalYearStart(fiscalYearTransactions.Min(t => t.Date), FiscalYearStartMonth);
                // Example: if the current year starts 2024-01-01 and this group starts 2022-01-01,
                // yearNumber is -2, the second previous year.
                int yearNumber = startDate.Year - currentFiscalYearStart.Year; // 0 means the current fiscal year, -1 the previous fiscal year
                // Last instant of the fiscal year: a start of 2024-07-01 gives an end of
                // 2025-06-30 23:59:59.999.
                DateTime endDate = startDate.AddYears(1).AddMilliseconds(-1);
                financialYears.Add(new SieFinancialYearItem(yearNumber, startDate, endDate));
            }

            // Write #RAR in descending order (largest first)
            var orderedFinancialYears = financialYears.OrderByDescending(y => y.YearNumber);

            // Descending year number puts the current year (0) first, then -1, -2 and so on.
            items.AddRange(orderedFinancialYears);

            // EUBAS97 is used when AccountsChart has no value.
            items.Add(new SieAccountsChartItem(AccountsChart.GetValueOrDefault("EUBAS97")));

            // The currency record is omitted when Currency is null or empty.
            if (!string.IsNullOrEmpty(Currency))
            {
                items.Add(new SieCurrencyItem(Currency));
            }

            // Each of these stays null unless some transaction has a value for its dimension. That
            // is the same test the row loop uses before it attaches a value for the dimension.
            SieDimensionNumberItem dimension1SieItem = null;
            SieDimensionNumberItem dimension2SieItem = null, dimension3SieItem = null, dimension4SieItem = null, dimension5SieItem = null;

            SieDimensionNumberItem dimension7SieItem = null, dimension9SieItem = null;

            // Dimension 1 is declared only when it is used, with "Cost centre" as the fallback
            // name.
            if (allLedgerTransactions.Any(t => !GetDimensionValue(t, 1).IsNullOrEmpty()))
            {
                dimension1SieItem = new SieDimensionNumberItem(1, Dimension1Name.GetValueOrDefault("Cost centre"));
                items.Add(dimension1SieItem);
            }

            if (allLedgerTransactions.Any(t => !GetDimensionValue(t, 2).IsNullOrEmpty()))
            {
                // Dimension 2 becomes a sub-dimension of dimension 1, named "Costs bearer", only
                // when dimension 1 is declared and Dimension2Name is empty. A configured name, or
                // a missing dimension 1, gives a plain declaration named by Dimension2Name.
                if (dimension1SieItem != null && string.IsNullOrEmpty(Dimension2Name))
                {
                    items.Add(dimension2SieItem = new SieSubDimensionNumberItem(
                        2, 
                        Dimension2Name.GetValueOrDefault("Costs bearer"), 
                        dimension1SieItem));
                }
                else
                {
                    items.Add(dimension2SieItem = new SieDimensionNumberItem(2, Dimension2Name));
                }
            }

            // Dimensions 3, 4, 5, 7 and 9 follow the same rule. They are declared only when used
            // and are named only by their property.
            if (allLedgerTransactions.Any(t => !GetDimensionValue(t, 3).IsNullOrEmpty()))
            {
                items.Add(dimension3SieItem = new SieDimensionNumberItem(3, Dimension3Name));
            }

            if (allLedgerTransactions.Any(t => !GetDimensionValue(t, 4).IsNullOrEmpty()))
            {
                items.Add(dimension4SieItem = new SieDimensionNumberItem(4, Dimension4Name));
            }

            if (allLedgerTransactions.Any(t => !GetDimensionValue(t, 5).IsNullOrEmpty()))
            {
                items.Add(dimension5SieItem = new SieDimensionNumberItem(5, Dimension5Name));
            }

            // Is always written
            var dimension6SieItem = new SieDimensionNumberItem(6, Dimension6Name.GetValueOrDefault("Project"));
            // Dimension 6 is declared even when no transaction has a project value.
            items.Add(dimension6SieItem);

            if (allLedgerTransactions.Any(t => !GetDimensionValue(t, 7).IsNullOrEmpty()))
            {
                items.Add(dimension7SieItem = new SieDimensionNumberItem(7, Dimension7Name));
            }

            // Dimension 8 is always declared and is named "Customer" by default; its row values
            // come from GetDebtorNumber.
            var dimension8SieItem = new SieDimensionNumberItem(8, Dimension8Name.GetValueOrDefault("Customer"));
            items.Add(dimension8SieItem);

            if (allLedgerTransactions.Any(t => !GetDimensionValue(t, 9).IsNullOrEmpty()))
            {
                items.Add(dimension9SieItem = new SieDimensionNumberItem(9, Dimension9Name));
            }

            // Dimension 10 is always declared and carries the invoice number of every row that has
            // one.
            var dimension10SieItem = new SieDimensionNumberItem(10, "Invoice");
            items.Add(dimension10SieItem);

            // Add accounts in voucher file
            var accounts = new Dictionary<string, string>();
            // One account record per account number. When the same number appears with different
            // names, the last transaction read sets the name. Lines without a number or a name add
            // no record.
            foreach (var ledgerTransaction in vouchersCollection.SelectMany(v => v.LedgerTransactions)
                .Where(l => !string.IsNullOrEmpty(l.AccountName) && !string.IsNullOrEmpty(l.AccountNumber)))
            {
                accounts[ledgerTransaction.AccountNumber] = ledgerTransaction.AccountName;
            }

            // Account records come after all dimension declarations and before the first
            // verification.
            items.AddRange(accounts.Select(account => new SieAccountItem(account.Key, account.Value)));

            // Each verification is one group of transactions that share voucher type code, voucher
            // number and calendar day; time of day is ignored. A line without a VoucherTypeCode
            // takes the code from GetVoucherTypeCode. Numbers from NextVoucherNumber are handed
            // out in grouping order, before sorting. For example, with NextVoucherNumber 500,
            // groups (I, 7, March 1) and (I, 7, March 2) become 500 and 501.
            foreach (var verificationDate in vouchersCollection.SelectMany(v => v.LedgerTransactions).ToCollection()
                .GroupBy(l => new
                {
                    VoucherTypeCode = l.VoucherTypeCode.GetValueOrDefault(() => GetVoucherTypeCode(l.VoucherType)),
                    VoucherNumber = l.VoucherNumber,
                    Date = l.Date.Date
                }).Select(g => new
                {
                    VoucherTypeCode = g.Key.VoucherTypeCode,
                    VoucherNumber = GetNextVoucherNumber().GetValueOrDefault(g.Key.VoucherNumber),
                    Transactions = g.ToCollection(),
                    VoucherDate = g.Key.Date
                })
                .ToCollection()
                .OrderBy(v => v.VoucherTypeCode)
                .ThenBy(v => v.VoucherNumber, new NumberSortComparer())
                .ThenBy(v => v.VoucherDate))
            {
                // Rows of the current verification.
                var verifiedItems = new List<SieTransactionItem>();

                // Lines of one verification that agree on account, dimensions, invoice number,
                // text, exact date and the other key fields are merged into one row carrying the
                // group's amount. Groups whose amount is zero are dropped. Because dimension
                // values come from GetDimensionValue, a property override is part of the key.
                foreach (var t in from l in verificationDate.Transactions
                        group l by new
                        {
                            DepartmentCode = l.DepartmentCode,
                            CostsBearer = l.CostsBearer,
                            ProjectCode = l.ProjectCode,
                            DebtorNumber = GetDebtorNumber(l),
                            LedgerType = l.LedgerType,
                            AccountNumber = l.LedgerType == LedgerType.Customer && CustomerLedgerAccountNumber != "[CustomerNumber]" ? CustomerLedgerAccountNumber.GetValueOrDefault("1510") : l.AccountNumber,
                            InvoiceNumber = l.InvoiceNumber,
                            Date = l.Date,
                            Text = l.Text,
                            Dimension1 = GetDimensionValue(l, 1),
                            Dimension2 = GetDimensionValue(l, 2),
                            Dimension3 = GetDimensionValue(l, 3),
                            Dimension4 = GetDimensionValue(l, 4),
                            Dimension5 = GetDimensionValue(l, 5),
                            Dimension6 = GetDimensionValue(l, 6),
                            Dimension7 = GetDimensionValue(l, 7),
                            Dimension8 = GetDimensionValue(l, 8),
                            Dimension9 = GetDimensionValue(l, 9)
                        } into g
                        select new
                        {
                            DepartmentCode = g.Key.DepartmentCode,
                            CostsBearer = g.Key.CostsBearer,
                            ProjectCode = g.Key.ProjectCode,
                            DebtorNumber = g.Key.DebtorNumber,
                            LedgerType = g.Key.LedgerType,
                            AccountNumber = g.Key.AccountNumber,
                            InvoiceNumber = g.Key.InvoiceNumber,
                            Amount = g.GetAmount(),
                            Date = g.Key.Date,
                            Text = g.Key.Text,

                            Dimension1 = g.Key.Dimension1,
                            Dimension2 = g.Key.Dimension2,
                            Dimension3 = g.Key.Dimension3,
                            Dimension4 = g.Key.Dimension4,
                            Dimension5 = g.Key.Dimension5,
                            Dimension6 = g.Key.Dimension6,
                            Dimension7 = g.Key.Dimension7,
                            Dimension8 = g.Key.Dimension8,
                            Dimension9 = g.Key.Dimension9
                        } into g
                        where g.Amount != 0
                        select g)
                {
                    // Only dimensions that have a value on this row are attached.
                    var dimensionValues = new List<SieDimensionValue>();

                    if (!string.IsNullOrEmpty(t.Dimension1)) { dimensionValues.Add(new SieDimensionValue(dimension1SieItem, t.Dimension1)); }
                    if (!string.IsNullOrEmpty(t.Dimension2)) { dimensionValues.Add(new SieDimensionValue(dimension2SieItem, t.Dimension2)); }
                    if (!string.IsNullOrEmpty(t.Dimension3)) { dimensionValues.Add(new SieDimensionValue(dimension3SieItem, t.Dimension3)); }
                    if (!string.IsNullOrEmpty(t.Dimension4)) { dimensionValues.Add(new SieDimensionValue(dimension4SieItem, t.Dimension4)); }
                    if (!string.IsNullOrEmpty(t.Dimension5)) { dimensionValues.Add(new SieDimensionValue(dimension5SieItem, t.Dimension5)); }
                    // Dimensions 6 and 8 are declared unconditionally, so their items always exist
                    // here.
                    if (!string.IsNullOrEmpty(t.Dimension6)) { dimensionValues.Add(new SieDimensionValue(dimension6SieItem, t.Dimension6)); }
                    if (!string.IsNullOrEmpty(t.Dimension7)) { dimensionValues.Add(new SieDimensionValue(dimension7SieItem, t.Dimension7)); }
                    if (!string.IsNullOrEmpty(t.Dimension8)) { dimensionValues.Add(new SieDimensionValue(dimension8SieItem, t.Dimension8)); }
                    if (!string.IsNullOrEmpty(t.Dimension9)) { dimensionValues.Add(new SieDimensionValue(dimension9SieItem, t.Dimension9)); }

                    // This check runs after merging and zero filtering, so a supplier line whose
                    // group nets to zero is dropped without an exception. Any other supplier row
                    // stops the whole write before the stream is touched.
                    if (t.LedgerType == LedgerType.Supplier)
                    {
                        throw new NotSupportedException("Supplier transactions are not supported");
                    }

                    // The invoice number is taken straight from the line, not through
                    // GetDimensionValue, so a "Dimension10" property has no effect here.
                    if (!string.IsNullOrEmpty(t.InvoiceNumber))
                    {
                        dimensionValues.Add(new SieDimensionValue(dimension10SieItem, t.InvoiceNumber));
                    }

                    verifiedItems.Add(new SieTransactionItem(
                        t.AccountNumber,
                        t.Amount,
                        t.Date,
                        t.Text,
                        null,
                        null,
                        new SieDimensionValues(dimensionValues)));
                }

                // Fills in VerificationText's macros with this verification's date: for example,
                // "Sales {Date:yyyy-MM-dd}" on 5 March 2024 gives "Sales 2024-03-05". A null
                // VerificationText leaves the text null.
                var transText = VerificationText?
                    .Replace("{Date:yyyy-MM-dd}", verificationDate.VoucherDate.ToString("yyyy-MM-dd"))
                    .Replace("{Date}", verificationDate.VoucherDate.ToShortDateString(CultureInfo.InvariantCulture))
                    .Replace("{DateFormatted}", verificationDate.VoucherDate.ToShortDateString(CultureInfo.CurrentCulture));

                // The two flags blank the series code or the number on the record only; grouping
                // and sorting still used them.
                items.Add(new SieVerifiedTransactionsItem(verifiedItems, 
                    DoNotWriteNumberSeries ? null : verificationDate.VoucherTypeCode,
                    DoNotWriteVoucherNumber ? null : verificationDate.VoucherNumber,
                    verificationDate.VoucherDate, 
                    transText));
            }

            // Items are written in list order using SieDefinition.Encoding. Each record's text
            // comes from its ToString through TextWriter.Write(object).
            using (var writer = new StreamWriter(stream, SieDefinition.Encoding))
            {
                foreach (var item in items)
                {
                    writer.Write(item);
                }
            }
        }

        /// <summary>
        /// Debtor number used for dimension 8 and for the row key. It is the debtor's Number when
        /// present; otherwise it is the account number for customer-ledger lines and null for all
        /// others.
        /// </summary>
        private static string GetDebtorNumber(ILedgerTransaction l)
        {
            return (l.Debtor?.Number).GetValueOrDefault(l.LedgerType == LedgerType.Customer ? l.AccountNumber : null);
        }

        /// <summary>
        /// Returns the current value as text and then increments the property, so the count
        /// continues across Write calls on the same instance. For example, starting at 100 with
        /// three verifications gives "100", "101" and "102" and leaves 103. It returns null when
        /// the property is unset, so the caller keeps the transaction's own number.
        /// </summary>
        private string GetNextVoucherNumber()
        {
            if (!NextVoucherNumber.HasValue)
            {
                return null;
            }

            string value = NextVoucherNumber.ToString();
            NextVoucherNumber = NextVoucherNumber + 1;
            return value;
        }

        /// <summary>
        /// Series code for lines without an explicit VoucherTypeCode. Billing and Rebilling share
        /// "I", and any unlisted type throws.
        /// </summary>
        private static string GetVoucherTypeCode(VoucherType voucherType)
        {
            switch (voucherType)
            {
                case VoucherType.Billing: return "I";
                case VoucherType.Rebilling: return "I";
                case VoucherType.PayableVoucher: return "P";
                case VoucherType.Receipt: return "IN";
                case VoucherType.Column: return "V";
                case VoucherType.Invoice: return "SI";
                case VoucherType.CreditInvoice: return "SCN";
                case VoucherType.Payment: return "SP";
                default: throw new NotSupportedException("No code has been defined for " + voucherType);
            }
        }

        /// <summary>
        /// Gets the transaction dimension value. Gets dimension from properties if exists (DimensionX, X is the dimension number).
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        /// <param name="dimensionNumber">The dimension number (1-10).</param>
        /// <returns></returns>
        public string GetDimensionValue([CodeAnalysis.NotNull] ILedgerTransaction transaction, int dimensionNumber)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
            if (dimensionNumber <= 0 || dimensionNumber > 10)
            {
                throw new ArgumentOutOfRangeException(nameof(dimensionNumber));
            }

            string value = transaction.Properties.TryGet("Dimension" + dimensionNumber);
            if (value != null)
            {
                return value;
            }

            switch (dimensionNumber)
            {
                case 1:
                    return transaction.DepartmentCode;
                case 2:
                    return transaction.CostsBearer;
                case 6:
                    return transaction.ProjectCode;
                case 8:
                    return GetDebtorNumber(transaction);
                case 10:
                    return transaction.InvoiceNumber;
                default:
                    return null;
            }
        }
    }
}
