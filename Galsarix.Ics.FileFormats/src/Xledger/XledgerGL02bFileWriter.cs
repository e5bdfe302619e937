/*
 * Turns a sequence of ledger transactions into a GL02b CSV file. WriteTransactions opens a
 * StreamWriter on the caller's stream, optionally writes the fixed header row, then writes each
 * XledgerGL02bCsvLine as soon as ToCsvLines yields it. ToCsvLines groups transactions by voucher
 * number, numbers lines from 1 across all groups, and fills each line from the transaction, its
 * Debtor and its Properties map. Where those are missing, it falls back to the writer's settable
 * defaults for source system name, currency and account numbers. GetGeneralLedgerAccountNumber
 * chooses the Account column by ledger type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Library;
using Unity;

namespace Galsarix.Ics.FileFormats.Xledger
{
    [DisplayName("Xledger GL02b File Writer")]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class XledgerGL02bFileWriter : ITransactionsFileWriter
    {
        /// <summary>
        /// Used for every byte written. The parameterless constructor supplies code page 1252.
        /// </summary>
        private readonly Encoding _encoding;

        /// <summary>
        /// Column names in the same order as the line's indexes 0 to 60, joined by semicolons to
        /// match the line's default delimiter. The row is written verbatim, and only when
        /// WriteHeader is true.
        /// </summary>
        protected const string HeaderRow = "ImpSystem;ImpSystemRef;Entity Code;Voucher Type;Voucher No (Imp);Fiscal Year (imp);Period No (imp);Voucher Date (imp);Account;Account Ledger (imp);Posting 1;Posting 2;XGL;Our Ref (Imp);Period Start (Imp);No of Periods;Pay Method (Imp);Pay Code Int;Pay Doc Code (Imp);Pay Doc Text;Subledger No;Subledger Name;InvoiceDate;Invoice No;XIdentifier (KID);Due Date (imp);Subledger BankAccount;Payment Terms;Text;TaxRule ;Currency;Curr.Amount;Amount;Amount 3 (Imp);Amount 4 (Imp);Amount 5 (Imp);Update Ledger;Subledger Group;Company No;Street Address 1;Street Address 2;Postnr;Place;State;Country;Billing Street Address 1;Billing Street Address 2;Billing ZipCode;Billing Place;Billing State;Billing Country;Phone;E-mail;Your ref;Archive No;Workflow;Posting 3;Posting 4;Posting 5;Dummy 5;EOL";

        /// <summary>
        /// Account value for receivable transactions that have no CustomerLedgerAccountNumber
        /// property.
        /// </summary>
        [Description("Default: 1500")] public string DebtorGeneralLedgerAccountNumber { get; set; } = "1500";

        /// <summary>
        /// Account value for payable transactions that have no SupplierLedgerAccountNumber
        /// property.
        /// </summary>
        [Description("Default: 2400")] public string SupplierGeneralLedgerAccountNumber { get; set; } = "2400";

        /// <summary>
        /// Unity resolves the writer through this constructor, so the container must supply an
        /// Encoding, and null is rejected.
        /// </summary>
        [InjectionConstructor]
        public XledgerGL02bFileWriter(Encoding encoding)
        {
            _encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
        }

        public XledgerGL02bFileWriter() : this(Encoding.GetEncoding(1252))
        {
            
        }

        /// <summary>
        /// Goes to the ImpSystemRef column of every line. The described default is substituted in
        /// ToCsvLines when this is left unset.
        /// </summary>
        [Description("Defaults to ledger-source.example")]
        public string SourceSystemName { get; set; }

        public string DefaultCurrencyCode { get; set; }

        /// <summary>
        /// Copied unchanged to every line's EntityCode column; null stores no value there.
        /// </summary>
        [Description("Allows for importing on Group/Domain level. Use Entity Code (Eier id) as identifier")]
        public long? EntityCode { get; set; }

        /// <summary>
        /// Becomes the Update Ledger flag on every line.
        /// </summary>
        public bool UpdateCustomersAndSuppliers { get; set; }

        /// <summary>
        /// Inverted into the Workflow flag, so leaving this false writes Workflow as true on every
        /// line.
        /// </summary>
        public bool SkipWorkflow { get; set; }

        public bool WriteHeader { get; set; }

        public void WriteTransactions([NotNull] Stream stream, [NotNull] IEnumerable<ILedgerTransaction> transactions)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (transactions == null) throw new ArgumentNullException(nameof(transactions));

            // Disposing this StreamWriter also closes the caller's stream. Because lines are
            // produced lazily, an exception partway through leaves the header and earlier lines in
            // the stream when the using block exits.
            using (var writer = new StreamWriter(stream, _encoding))
            {
                if (WriteHeader)
                    writer.WriteLine(HeaderRow);

                // The input is materialized once before grouping. Each line is written through its
                // string form as soon as ToCsvLines yields it.
                foreach (var line in ToCsvLines(transactions.ToReadOnlyCollection()))
                    writer.WriteLine(line);
            }
        }

        private IEnumerable<XledgerGL02bCsvLine> ToCsvLines(IEnumerable<ILedgerTransaction> transactions)
        {
            // One provider serves every GeneralLedger transaction in this call.
            var taxCodeProvider = new XledgerVatCodeProvider();
            var lineNumber = 0;
            // Group by voucher number
            foreach (var transactionGroup in transactions.GroupBy(t => t.VoucherNumber))
            {
                // LINQ GroupBy keeps keys in order of first appearance and transactions in input
                // order. Lines of one voucher therefore come out together even when the input
                // interleaves vouchers. The whole group is passed to GetDefaultVoucherType below.
                var transactionGroupCollection = transactionGroup.ToReadOnlyCollection();
                
                // The voucher type fallback is evaluated for every transaction, even one that has
                // a VoucherTypeCode. It is passed as a value, unlike the TaxRule fallback, which
                // is a lambda and runs only when TaxCode gives no value.
                foreach (var transaction in transactionGroup)
                {
                    // A missing VoucherNumber throws NotSupportedException. That error and any
                    // other failure while filling the line are caught below and rewrapped.
                    XledgerGL02bCsvLine result;
                    // C# forbids yield return inside a try block that has a catch, so the line is
                    // built here and yielded after the block.
                    try
                    {
                        // Line numbers start at 1 and keep counting across voucher groups.
                        // InvoiceDate is set only for invoice voucher types, and DueDateImp uses
                        // Date when DateDue is null. SubledgerNo falls back to AccountNumber only
                        // for payable and receivable ledgers. Posting1 and Posting2 take the
                        // Properties entry when its key exists. Since ?? binds tighter than ?:, a
                        // null Properties map falls back to DepartmentCode or ProjectCode.
                        result = new XledgerGL02bCsvLine(++lineNumber)
                        {
                            ImpSystem = "x",
                            ImpSystemRef = SourceSystemName.GetValueOrDefault("ledger-source.example"),
                            EntityCode = EntityCode,

                            VoucherType = transaction.VoucherTypeCode.GetValueOrDefault(Xledger.GetDefaultVoucherType(transactionGroupCollection)),
                            VoucherNoImp = (transaction.VoucherNumber ?? throw new NotSupportedException("VoucherNumber cannot be null or empty.")).ToInt64(),
                            VoucherDateImp = transaction.Date,

                            InvoiceNo = transaction.InvoiceNumber,
                            InvoiceDate = transaction.VoucherType.IsInvoice() ? (DateTime?)transaction.Date : null,
                            Account = GetGeneralLedgerAccountNumber(transaction),
                            AccountLedger = transaction.Properties.TryGet("Xledger.AccountLedger"),

                            CurrAmount = transaction.GetAmount(),
                            Currency = transaction.Currency.GetValueOrDefault(DefaultCurrencyCode),
                            Text = transaction.Text, //Posting text
                            Phone = transaction.Debtor?.Phone.GetValueOrDefault(transaction.Debtor?.CellPhone),
                            Email = transaction.Debtor?.Email,
                            UpdateLedger = UpdateCustomersAndSuppliers,

                            StreetAddress1 = transaction.Debtor?.Address?.Address1,
                            StreetAddress2 = transaction.Debtor?.Address?.Address2,
                            ZipCode = transaction.Debtor?.Address?.ZipCode,
                            Place = transaction.Debtor?.Address?.City,
                            Country = transaction.Debtor?.Address?.CountryCode,
                            Workflow = !SkipWorkflow,

                            DueDateImp = transaction.DateDue ?? transaction.Date,
                            SubledgerBankAccount = transaction.Properties.TryGet("SupplierBankAccountNumber"),
                            XIdentifierKid = transaction.Kid,
                            OurRefImp = transaction.Properties.TryGet("OurReference"),
                            CompanyNo = transaction.Debtor?.OrganisationNumber,
                            YourRef = transaction.Debtor?.DebtorReference,
                            //Only use VatCode on GeneralLedger
                            TaxRule = transaction.TaxCode.GetValueOrDefault(() => transaction.LedgerType != LedgerType.GeneralLedger ? null : taxCodeProvider.GetTaxCode(transaction.VatClass).ToInvariantCultureString()),

                            SubledgerName = transaction.Debtor?.Name,

                            SubledgerGroup = transaction.Debtor?.CustomerGroup,
                            SubledgerNo = (transaction.Debtor?.Number).GetValueOrDefault(transaction.LedgerType == LedgerType.AccountsPayable || transaction.LedgerType == LedgerType.AccountsReceivable ? transaction.AccountNumber : null),
                            Posting1 = transaction.Properties?.ContainsKey("Xledger.GLObject1ValueCode") ?? false ? transaction.Properties["Xledger.GLObject1ValueCode"] : transaction.DepartmentCode,
                            Posting2 = transaction.Properties?.ContainsKey("Xledger.GLObject2ValueCode") ?? false ? transaction.Properties["Xledger.GLObject2ValueCode"] : transaction.ProjectCode,
                            Posting3 = transaction.Properties.TryGet("Xledger.GLObject3ValueCode"),
                            Posting4 = transaction.Properties.TryGet("Xledger.GLObject4ValueCode"),
                            Posting5 = transaction.Properties.TryGet("Xledger.GLObject5ValueCode")
                        };
                    }
                    catch (Exception exception)
                    {
                        // Keeps the original error as InnerException and adds the transaction's
                        // string form, so the failing input can be identified.
                        throw new Exception("Failed to create a GL02b line for LedgerTransaction: " + transaction?.ToString(), exception);
                    }
                    
                    yield return result;
                }
            }
        }
        
        /// <summary>
        /// Receivable and payable transactions use a per-transaction property when present,
        /// otherwise the writer's configured account numbers. General-ledger transactions use their
        /// own AccountNumber. For example, a receivable transaction without
        /// CustomerLedgerAccountNumber yields "1500" unless DebtorGeneralLedgerAccountNumber was
        /// changed. Any other ledger type throws NotSupportedException, which ToCsvLines wraps.
        /// </summary>
        public string GetGeneralLedgerAccountNumber(ILedgerTransaction t)
        {
            return t.LedgerType switch
            {
                LedgerType.AccountsReceivable => t.Properties.TryGet("CustomerLedgerAccountNumber").GetValueOrDefault(DebtorGeneralLedgerAccountNumber),
                LedgerType.AccountsPayable => t.Properties.TryGet("SupplierLedgerAccountNumber").GetValueOrDefault(SupplierGeneralLedgerAccountNumber),
                LedgerType.GeneralLedger => t.AccountNumber,
                _ => throw new NotSupportedException($"Ledger type {t.LedgerType} is not supported")
            };
        }
    }
}
