/*
 * Reads Xledger GL02 CSV exports into vouchers. Text is decoded with the given encoding, which
 * defaults to code page 1252. It is split on '\n' into numbered line objects, and blank lines are
 * dropped. With ReadAllTransactions, lines are grouped by voucher number, date and currency into
 * one voucher carrying its ledger transactions. Otherwise each line posted to the debtor account
 * becomes an invoice. The debtor account (default "1500") and supplier account (default "2400")
 * decide which lines count as receivable or payable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats.Xledger;
using Galsarix.Ics.Library;
using Unity;

namespace Galsarix.Ics.FileFormats
{
    [DisplayName("Xledger GL02")]
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class Gl02FileReader : IInvoiceFileReader
    {
        public Gl02FileReader()
            : this(Encoding.GetEncoding(1252))
        {
        }

        /// <summary>
        /// Unity builds the reader through this constructor.
        /// </summary>
        [InjectionConstructor]
        public Gl02FileReader(Encoding encoding)
        {
            _encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));

            DebtorAccountNumber = "1500";
            SupplierAccountNumber = "2400";
        }

        public string DebtorAccountNumber { get; set; }

        public string SupplierAccountNumber { get; set; }

        [Description("If not specified, only invoices and credit notes will be read without ledger transactions.")]
        public bool ReadAllTransactions { get; set; }

		private readonly Encoding _encoding;


		public IEnumerable<IVoucher> Read(Stream stream)
		{
			// Disposing the StreamReader also disposes the passed stream. Nothing is read until
			// the result is enumerated.
			using (var reader = new StreamReader(stream, _encoding))
			{
			// Line numbers are 1-based and assigned before blank lines are removed, so they match
			// positions in the file.
			var lines = reader.ReadToEnd().Split('\n').Select((l, i) => new XledgerGL02CsvLine(i + 1, l)).Where(line => !String.IsNullOrWhiteSpace(line.GetText()));

            if (ReadAllTransactions)
            {
                foreach (var v in lines.GroupBy(r => new { r.VoucherNo, r.VoucherDate, r.Currency }))
                {
                    var ledgerTransactions = v.Select(ReadLedgerTransaction).ToArray();
                    var customerTransaction = ledgerTransactions.Where(l => l.LedgerType != LedgerType.GeneralLedger).TrySingle();
                    // Only receivable and payable lines are summed. For example, a receivable line
                    // of 1000 with general ledger lines of -800 and -200 gives 1000, which makes
                    // an Invoice. A negative sum makes a CreditNote, and a zero sum makes an
                    // Invoice.
                    var amount = ledgerTransactions.Where(l => l.LedgerType != LedgerType.GeneralLedger).Sum(l => l.GetAmount());

                    yield return new Voucher
                    {
                        Amount = amount,
                        Currency = v.Key.Currency,
                        Date = v.Key.VoucherDate,
                        InvoiceNumber = customerTransaction?.InvoiceNumber,
                        Number = v.Key.VoucherNo,
                        Debtor = customerTransaction?.Debtor,
                        DateDue = customerTransaction?.DateDue,
                        LedgerTransactions = ledgerTransactions,
                        VoucherType = !ledgerTransactions.Any() ? VoucherType.Ignored : amount < 0 ? VoucherType.CreditNote : VoucherType.Invoice
                    };
                }
                
                // Stops here so the debtor-only path below does not run as well.
                yield break;
            }

            // Only the account number is compared here; SubledgerNo plays no part in this path.
            var ivLines = lines.Where(IsDebtorLine);

            foreach (var l in ivLines)
            {
                yield return ReadInvoice(l);
            }
			}
		}

        private static IVoucher ReadInvoice(XledgerGL02CsvLine line)
        {
            try
            {
                // Amount prefers CurrencyAmount, then Amount, then 0. A missing InvoiceDate
                // throws, and the catch below reports it with the line number.
                return new Voucher
                {
                    NumberFormatted = line.InvoiceNo,
                    Date = line.InvoiceDate ?? throw new Exception(nameof(line.InvoiceDate) + " was not specified"),
                    Kid = line.XIdentifierKid,
                    DateDue = line.DueDateImp,
                    Text = line.Text,
                    Currency = line.Currency,
                    Amount = line.CurrencyAmount ?? line.Amount ?? 0,
                    DebtorReference = line.YourRef,
                    Debtor = line.Debtor.AsDebtor(),
                };
            }
            catch (Exception e)
            {
                // Keeps the original exception as the inner exception.
                throw new Exception("Failed to read line " + line.LineNumber + Environment.NewLine + line?.ToString(), e);
            }
        }

        private LedgerTransaction ReadLedgerTransaction(XledgerGL02CsvLine l)
        {
            var accountNumber = l.Account;
            LedgerType lt = LedgerType.GeneralLedger;

            // A line is a subledger line if it has a SubledgerNo or is posted to the debtor or
            // supplier account. The supplier account gives AccountsPayable, and anything else
            // gives AccountsReceivable. For example, Account 1500 with SubledgerNo "10023" becomes
            // AccountsReceivable with account number "10023". Account 1500 without a SubledgerNo
            // throws.
            if (l.SubledgerNo.IsNotNullOrEmpty() || (DebtorAccountNumber.IsNotNullOrEmpty() && l.Account == DebtorAccountNumber) || (SupplierAccountNumber.IsNotNullOrEmpty() && l.Account == SupplierAccountNumber))
            {
                lt = l.Account == SupplierAccountNumber ? LedgerType.AccountsPayable : LedgerType.AccountsReceivable;
                accountNumber = l.SubledgerNo.ThrowIfNullOrWhiteSpace($"{nameof(l.SubledgerNo)} was not specified on a {lt} record");
            }
            else if (l.SubledgerName.IsNotNullOrEmpty())
            {
                // A SubledgerName on a general ledger line has no subledger number to attach to,
                // so it is rejected.
                throw new NotSupportedException("Setting SubledgerName without setting SubledgerNo is not supported");
            }

            var transaction = new LedgerTransaction
            {
                Currency = l.Currency,
                Date = l.InvoiceDate ?? l.VoucherDate,
                Kid = l.XIdentifierKid,
                Text = l.Text,
                AccountNumber = accountNumber,
                LedgerType = lt,
                DateDue = l.DueDateImp,
                InvoiceNumber = l.InvoiceNo,
                VoucherNumber = l.VoucherNo.ToInvariantCultureString(),
                VoucherTypeCode = l.VoucherType,
                Debtor = l.Debtor.AsDebtor(),
            };
            // Uses the same amount precedence as ReadInvoice.
            transaction.SetAmount(l.CurrencyAmount ?? l.Amount ?? 0);
            return transaction;
        }

        private bool IsDebtorLine(XledgerGL02CsvLine l)
        {
            return l.Account == DebtorAccountNumber;
        }
    }
}
