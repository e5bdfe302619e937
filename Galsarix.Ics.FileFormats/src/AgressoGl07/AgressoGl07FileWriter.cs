/*
 * Turns vouchers into fixed-width GL07 record lines: every ledger transaction of every voucher
 * becomes one AgressoGl07FileRecord, built in full before anything is written. Write collects all
 * records in a list and only then opens a StreamWriter over the stream with code page 1252, so an
 * exception raised while building leaves the stream untouched by this method. Amounts are
 * converted into NOK through the injected ICurrencyRateProvider at each transaction's date.
 * Transaction types and the seven dimensions come from the settable properties, with the voucher's
 * own properties taking precedence for dimensions.
 */
namespace Galsarix.Ics.FileFormats.AgressoGl07
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Contracts;
    using Library;

    public class AgressoGl07FileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Used for every amount conversion, both directly in Write and through the Convert helper;
        /// the constructor refuses null, so these calls need no check.
        /// </summary>
        private readonly ICurrencyRateProvider _currencyRates;

        public AgressoGl07FileWriter(ICurrencyRateProvider currencyRates)
        {
            _currencyRates = currencyRates ?? throw new ArgumentNullException(nameof(currencyRates));
        }

        /// <summary>
        /// Copied unchanged into each record's BatchId; ClientNumber below is treated the same way.
        /// </summary>
        public string BatchId { get; set; }
        /// <summary>
        /// The defaults named in these Description attributes match the fallback strings passed to
        /// GetValueOrDefault in Write and GetTransactionType.
        /// </summary>
        [System.ComponentModel.Description("Default: melvilio.no")]
        public string SourceSystemName { get; set; }
        public string ClientNumber { get; set; }
        [System.ComponentModel.Description("Default: AR")]
        public string CustomerLedgerTransactionType { get; set; }
        [System.ComponentModel.Description("Default: TX")]
        public string VatTransactionType { get; set; }
        [System.ComponentModel.Description("Default: GL")]
        public string GeneralLedgerTransactionType { get; set; }
        /// <summary>
        /// Fallback dimension values, used only when a voucher's properties hold no matching entry;
        /// see GetDimension1.
        /// </summary>
        public string Dimension1 { get; set; }
        public string Dimension2 { get; set; }
        public string Dimension3 { get; set; }
        public string Dimension4 { get; set; }
        public string Dimension5 { get; set; }
        public string Dimension6 { get; set; }
        public string Dimension7 { get; set; }

        /// <summary>
        /// Builds one record per ledger transaction in voucher order, then writes them one per
        /// line; an empty voucher sequence still creates the writer and writes nothing. Disposing
        /// the StreamWriter at the end also closes the stream passed in.
        /// </summary>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var records = new List<RecordBase>();

            foreach (var voucher in vouchers)
            {
                // A voucher with null LedgerTransactions stops the whole write with a plain
                // Exception naming the voucher.
                if (voucher.LedgerTransactions == null) throw new Exception("Ledger transactions was null on " + voucher.GetName());

                foreach (var transaction in voucher.LedgerTransactions) // melvilio only supports a single debtor currently
                {
                    // The invoice check sits inside the loop, so it runs once per transaction and
                    // a voucher with no transactions is never checked. Non-invoice vouchers may
                    // lack NetAmount, but a VAT line on such a voucher then fails in Convert.
                    if (voucher.NetAmount == null && voucher.VoucherType.IsInvoice()) throw new Exception("NetAmount must be specified for invoices");

                    // Stays null except on general-ledger VAT lines, where it becomes the single
                    // sales account found below.
                    string baseAccount = null;

                    // For a VAT line, the base account is the account used by this voucher's
                    // general-ledger net-amount lines with the same VatClass. Example: net lines
                    // on accounts 3000 and 3000 give one distinct account, 3000, while lines on
                    // 3000 and 3010, or no matching line at all, give a count of 2 or 0 and throw.
                    if (transaction.AmountClass == AmountClass.VatAmount && transaction.LedgerType == LedgerType.GeneralLedger)
                    {
                        var distinctSalesAccounts = voucher.LedgerTransactions
                            .Where(t => t.LedgerType == LedgerType.GeneralLedger && t.AmountClass == AmountClass.NetAmount && t.VatClass == transaction.VatClass)
                            .Select(t => t.AccountNumber)
                            .Distinct()
                            .ToCollection();

                        if (distinctSalesAccounts.Count != 1) throw new Exception($"Found {distinctSalesAccounts.Count} sales accounts with VAT class {transaction.VatClass} for {voucher}, expected 1");

                        baseAccount = distinctSalesAccounts.Single();
                    }

                    // Properties are assigned in the order listed, and the record's setters throw
                    // ArgumentNullException when VoucherTypeCode is null or empty or Currency is
                    // blank. IsDebitRecord is true for amounts of zero or more, CurrencyAmount
                    // keeps the transaction's own amount and Amount is its NOK conversion.
                    // CustomerSupplierNumber falls back to the account number only for sub-ledger
                    // lines without a debtor, and DueDate defaults to the transaction date. On VAT
                    // lines NetAmount and CurrencyNetAmount carry the voucher's NetAmount with its
                    // sign flipped, so 1000 becomes -1000 before conversion.
                    var record = new AgressoGl07FileRecord
                    {
                        BatchId = BatchId,
                        Interface = SourceSystemName.GetValueOrDefault("melvilio.no"),
                        VoucherType = transaction.VoucherTypeCode,
                        TransactionType = GetTransactionType(transaction),
                        Dimension1 = GetDimension1(voucher),
                        Dimension2 = GetDimension2(voucher),
                        Dimension3 = GetDimension3(voucher),
                        Dimension4 = GetDimension4(voucher),
                        Dimension5 = GetDimension5(voucher),
                        Dimension6 = GetDimension6(voucher),
                        Dimension7 = GetDimension7(voucher),
                        TaxCode = transaction.TaxCode,
                        TaxSystem = null,
                        Currency = transaction.Currency,
                        AccountNumber = transaction.LedgerType == LedgerType.GeneralLedger ? transaction.AccountNumber : null, // Leave account empty if the transaction is subledger
                        ClientNumber = ClientNumber,
                        IsDebitRecord = transaction.GetAmount() >= 0,
                        CurrencyAmount = transaction.GetAmount(),
                        // ExchangeRate / OrginalCurrencyAmount / OrginalExchangeRate = Will be set on the server side
                        Amount = _currencyRates.Convert(transaction.GetAmount(), transaction.Currency, "NOK", transaction.Date),
                        Description = transaction.Text,
                        TransactionDate = transaction.Date,
                        VoucherDate = transaction.Date,
                        VoucherNumber = transaction.VoucherNumber.ToInt64(),
                        ExternalInvoiceReference = transaction.InvoiceNumber,
                        ExternalReference = transaction.Debtor?.OrganisationNumber,
                        DueDate = transaction.DateDue ?? transaction.Date,
                        DiscountDate = null, // Used for VAT purposes
                        Discount = null,
                        Commitment = null,
                        OrderNumber = null,
                        Kid = transaction.Kid,
                        PaymentTransferMethod = null, // Internal code, not yet in IVoucher
                        InvoiceStatus = null, // Not yet implemented - will be the subject of a change request
                        CustomerOrSupplierType = "R",
                        CustomerSupplierNumber = transaction.Debtor?.Number ?? (transaction.LedgerType == LedgerType.SubLedger ? transaction.AccountNumber : null),
                        PaymentFlag = null,
                        VoucherReference = null,
                        SequenceReference = null,
                        InterestRuleId = null,
                        FactorShort = null, // Factor is an external financial party
                        Responsible = null,
                        Name = transaction.Debtor?.Name,
                        Address = (transaction.Debtor?.Address?.Address1).Append(transaction.Debtor?.Address?.Address2, ", "),
                        Province = null,
                        Place = transaction.Debtor?.Address?.City,
                        BankAccount = null,
                        PaymentMethod = null,
                        VatRegistrationNumber = transaction.Debtor?.OrganisationNumber,
                        ZipCode = transaction.Debtor?.Address?.ZipCode,
                        CurrencyLicense = null, // Not yet implemented
                        BaseAccount = baseAccount,
                        NetAmount = transaction.AmountClass == AmountClass.VatAmount ? -Convert(voucher.NetAmount, transaction.Currency, "NOK", transaction.Date) : (decimal?)null,
                        CurrencyNetAmount = transaction.AmountClass == AmountClass.VatAmount ? -voucher.NetAmount : null,
                        PaymentPlanTemplateId = null,
                        AllocationKey = null,
                        PeriodNumber = null,
                        ClearingCode = null,
                        Swift = null,
                        ArriveId = null,
                        BankAccountType = null,
                        PaymentCurrency = null,
                        ArrivalDate = null, // Not yet implemented
                        OriginalInvoiceReference = voucher.CreditInvoiceNumber.ToInt64Nullable(),
                        ComplaintCode = null,
                        ComplaintDelayDate = null,
                    };

                    records.Add(record);
                }
            }

            // Code page 1252 uses one byte per character, and WriteLine(object) writes each
            // record's ToString result followed by the writer's line terminator, which is
            // Environment.NewLine by default.
            using var writer = new StreamWriter(stream, Encoding.GetEncoding(1252));

            foreach (var record in records)
            {
                writer.WriteLine(record);
            }
        }

        /// <summary>
        /// Converts a nullable amount, throwing ArgumentNullException when it is null, as happens
        /// for a VAT line on a voucher whose NetAmount is missing.
        /// </summary>
        private decimal Convert(decimal? amount, string fromCurrency, string toCurrency, DateTime date)
        {
            return _currencyRates.Convert(amount ?? throw new ArgumentNullException(nameof(amount)), fromCurrency, toCurrency, date);
        }

        /// <summary>
        /// Sub-ledger lines get CustomerLedgerTransactionType with fallback AR; general-ledger
        /// lines get VatTransactionType with fallback TX for VAT amounts and
        /// GeneralLedgerTransactionType with fallback GL otherwise. Any other LedgerType value
        /// throws, which aborts Write for the whole batch.
        /// </summary>
        public string GetTransactionType(ILedgerTransaction t)
        {
            switch (t.LedgerType)
            {
                case LedgerType.SubLedger:
                    // Customer ledger transactions.
                    // Leave blank for sales vouchers,
                    // set to for example "AR" for customer receipts
                    return CustomerLedgerTransactionType.GetValueOrDefault("AR");

                case LedgerType.GeneralLedger:
                    // Default to "GL" (general ledger) if the product doesn't specify a transaction type explicitly
                    // and the ledger transaction type is GL is not VAT
                    return t.AmountClass == AmountClass.VatAmount ? VatTransactionType.GetValueOrDefault("TX") : GeneralLedgerTransactionType.GetValueOrDefault("GL");

                default:
                    throw new Exception("Failed to determine transaction type for " + t);
            }
        }

        /// <summary>
        /// Each dimension reads the voucher property named after it through TryGet and uses the
        /// writer's matching property as the fallback through GetValueOrDefault; the same pattern
        /// repeats for dimensions 2 to 7.
        /// </summary>
        public string GetDimension1(IVoucher voucher) => voucher.Properties.TryGet("Agresso.Dimension1").GetValueOrDefault(Dimension1); // Department
        public string GetDimension2(IVoucher voucher) => voucher.Properties.TryGet("Agresso.Dimension2").GetValueOrDefault(Dimension2);
        public string GetDimension3(IVoucher voucher) => voucher.Properties.TryGet("Agresso.Dimension3").GetValueOrDefault(Dimension3);
        public string GetDimension4(IVoucher voucher) => voucher.Properties.TryGet("Agresso.Dimension4").GetValueOrDefault(Dimension4);
        public string GetDimension5(IVoucher voucher) => voucher.Properties.TryGet("Agresso.Dimension5").GetValueOrDefault(Dimension5);
        public string GetDimension6(IVoucher voucher) => voucher.Properties.TryGet("Agresso.Dimension6").GetValueOrDefault(Dimension6);
        public string GetDimension7(IVoucher voucher) => voucher.Properties.TryGet("Agresso.Dimension7").GetValueOrDefault(Dimension7); // "Oppgaver"
    }
}
