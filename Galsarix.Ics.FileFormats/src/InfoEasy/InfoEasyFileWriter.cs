/*
 * Converts vouchers into an InfoEasy text import of fixed-width records written in code page 1252.
 * Write first rejects any ledger transaction whose voucher type is outside the supported list. It
 * then builds records in a fixed order: an optional start record, one account record per debtor
 * found on the transactions, and one item record per ledger transaction. Amounts are converted to
 * CreditorCurrencyCode through the injected ICurrencyRateProvider, and GetDefaultTaxCode supplies
 * a tax code when a transaction has none. An exception raised while building records leaves the
 * stream unwritten, because output only begins once every record exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.InfoEasy
{
    public class InfoEasyFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// When true, Write puts a start record first, with its year and period taken from the
        /// earliest ledger transaction.
        /// </summary>
        public bool WriteStartRecord { get; set; }
        /// <summary>
        /// Copied into the start record only; item records get their own batch number, derived from
        /// their month.
        /// </summary>
        public int BatchNumber { get; set; }
        /// <summary>
        /// Target currency for converted amounts; balance-ledger lines are written in this currency
        /// at rate 1.
        /// </summary>
        public string CreditorCurrencyCode { get; set; } = "NOK";

        readonly ICurrencyRateProvider _currencyRateProvider;


        public InfoEasyFileWriter([NotNull] ICurrencyRateProvider currencyRateProvider)
        {
            _currencyRateProvider = currencyRateProvider ?? throw new ArgumentNullException(nameof(currencyRateProvider));
        }

        /// <summary>
        /// Checked against each ledger transaction's VoucherType, not against the voucher itself.
        /// </summary>
        readonly VoucherType[] _supportedVoucherTypes = {
            VoucherType.CustomerInvoice,
            VoucherType.CustomerCreditNote,
            VoucherType.CustomerPayment,
            VoucherType.Voucher,
            VoucherType.BudgetAmount,
            VoucherType.BalanceTransfer
        };

        public void Write(Stream stream, [NotNull] IEnumerable<IVoucher> vouchers)
        {
            if (vouchers == null) throw new ArgumentNullException(nameof(vouchers));

            // Materialised once because the vouchers are enumerated several times below.
            var vouchersCollection = vouchers.ToReadOnlyCollection();

            // All distinct unsupported types are gathered, so the exception names every one of
            // them at once.
            var unsupportedVoucherTypes = vouchersCollection
                .SelectMany(v => v.LedgerTransactions)
                .Select(v => v.VoucherType)
                .Where(v => !_supportedVoucherTypes.Contains(v))
                .Distinct()
                .ToArray();
            
            if (unsupportedVoucherTypes.Any())
            {

                throw new NotSupportedException("The following voucher types are not supported: "
                                                + string.Join(", ", unsupportedVoucherTypes.Select(v => v.ToString()).ToArray()));
            }

            // This flattened list is used only to find the earliest date for the start record.
            var ledgerTransactions = vouchersCollection.SelectMany(v => v.LedgerTransactions).ToReadOnlyCollection();

            var records = new List<InfoEasyFileRecord>();

            if (WriteStartRecord)
            {
                // The start record's year and period come from the month of this earliest date.
                var start = ledgerTransactions.Min(t => t.Date);

                records.Add(new InfoEasyFileStartRecord
                {
                    BatchNumber = BatchNumber,
                    Year = start.Year,
                    Period = start.Month,
                    BatchDescription = "acct.example"
                });
            }

            // Only transactions that carry a debtor produce account records.
            var debtrs = vouchersCollection.SelectMany(v => v.LedgerTransactions).Where(v => v.Debtor != null);

            // NumberComparer decides which debtor objects count as the same, so one account record
            // is written per group, filled from the group's Key.
            foreach (var debtorTransactions in debtrs.GroupBy(v => v.Debtor, new NumberComparer<IDebtor>()))
            {
                var debtor = debtorTransactions.Key;
                string zipCode = debtor.Address.ZipCode;
                string address2 = debtor.Address.Address2;
                // Zip codes longer than six characters are kept out of the zip field; "1234567"
                // leaves ZipCode null and is appended to Address2 with a ", " separator.
                if (debtor.Address.ZipCode != null && debtor.Address.ZipCode.Length > 6)
                {
                    zipCode = null;
                    address2 = debtor.Address.Address2.Append(debtor.Address.ZipCode, ", ");
                }

                // DebtorLedgerGroup is set only when CustomerGroup is exactly one character ("A"
                // gives 'A', while "AB" or null gives null). CurrencyCode is whatever MostFrequent
                // picks from this debtor's transaction currencies.
                records.Add(new AccountRecord
                {
                    IsUpdate = null,
                    Number = debtor.Number,
                    Name = debtor.Name,
                    Reference = null,
                    Address1 = debtor.Address.Address1,
                    Address2 = address2,
                    ZipCode = zipCode,
                    City = debtor.Address.City,
                    Country = debtor.Address.Country,
                    Phone = debtor.Phone,
                    Phone2 = debtor.PrivatePhone,
                    Telefax = null,
                    CellPhone = debtor.CellPhone,
                    Email = debtor.Email,
                    Sorting = null,
                    FreeField = null,
                    OrganisationNumber = debtor.OrganisationNumber,
                    OwnerNumber = null,
                    DebtorLedgerGroup = debtor.CustomerGroup?.Length == 1 ? debtor.CustomerGroup.First() : (char?)null,
                    SortCode = null,
                    CollectionOrRemittanceSetting = null,
                    LastPaymentDate = null,
                    GiroType = null,
                    GiroNumber = null,
                    CardNumber = null,
                    ContactPerson = null,
                    CurrencyCode = debtorTransactions.MostFrequent(g => g.Currency),
                    DebtorLedgerType = '0',
                    ActiveStatus = 'J',
                    Gln = debtor.Properties.TryGet("Debtor.GLN")
                });
            }

            // Item records follow voucher order, and within a voucher the transactions are split
            // by calendar month.
            foreach (var voucher in vouchersCollection)
            {
                // The key is the first day of the transaction's month, and it is also passed to
                // each ItemRecord.
                foreach (var transactions in voucher.LedgerTransactions.GroupBy(v => new DateTime(v.Date.Year, v.Date.Month, 1)))
                {
                    // The batch number is the two-digit year of the month followed by the
                    // three-digit day of year of the group's latest transaction, so a group whose
                    // year ends in 23 and whose latest date is day 74 gets "23074".
                    var batchNumber = transactions.Key.ToString("yy") + transactions.Max(t => t.Date).DayOfYear.ToString("000");

                    foreach (var transaction in transactions)
                    {
                        // Always the amount in CreditorCurrencyCode, worked out from the voucher
                        // and the rate provider.
                        var amountNok = VoucherExtensions.ConvertToCreditorCurrency(_currencyRateProvider, voucher, transaction.GetAmount(), CreditorCurrencyCode);
                        // True for every ledger type except Balance. Those lines keep their own
                        // currency, the provider's rate and the original amount, while Balance
                        // lines carry the converted amount, CreditorCurrencyCode and rate 1.
                        var noCurrencyConversion = transaction.LedgerType != LedgerType.Balance;

                        // GetValueOrDefault supplies InvoiceNumber as the fallback for EntryNumber
                        // and CreditorCurrencyCode for a missing currency. GetDefaultTaxCode is
                        // passed as a delegate for a missing tax code.
                        var record = new ItemRecord(batchNumber, transactions.Key)
                        {
                            VoucherNumber = transaction.VoucherNumber,
                            EntryNumber = transaction.CreditInvoiceNumber.GetValueOrDefault(transaction.InvoiceNumber),
                            Date = transaction.Date,
                            DueDate = transaction.DateDue,
                            TaxCode = transaction.TaxCode.GetValueOrDefault(() => GetDefaultTaxCode(transaction)),
                            LedgerType = transaction.LedgerType,
                            AccountNumber = transaction.AccountNumber,
                            DimensionA = transaction.Properties.TryGet("InfoEasy.DimensionA"),
                            DimensionB = transaction.Properties.TryGet("InfoEasy.DimensionB"),
                            DimensionC = transaction.Properties.TryGet("InfoEasy.DimensionC"),
                            DimensionD = transaction.Properties.TryGet("InfoEasy.DimensionD"),
                            IdNumber = null,
                            RevisionArea = null,
                            ContraLedgerType = null,
                            ContraAccountNumber = null,
                            AmountNok = amountNok,
                            Currency = noCurrencyConversion ? transaction.Currency.GetValueOrDefault(CreditorCurrencyCode) : CreditorCurrencyCode,
                            CurrencyRate = noCurrencyConversion 
                                ? VoucherExtensions.GetRateToCreditorCurrency(_currencyRateProvider, voucher, CreditorCurrencyCode, transaction.Date, transaction.Currency) 
                                : 1,
                            Amount = noCurrencyConversion ? transaction.GetAmount() : amountNok,
                            Text = transaction.Text,
                            ReferenceInboundInvoice = null,
                            MainProjectNumber = 0,
                            ProjectNumber = 0,
                            TurnoverOrCostType = 0,
                            Kid = transaction.Kid
                        };

                        // A textual voucher type code takes precedence; the enum VoucherType is
                        // written only when that code is null or empty.
                        if (!string.IsNullOrEmpty(transaction.VoucherTypeCode))
                        {
                            record.VoucherTypeCode = transaction.VoucherTypeCode;
                        }
                        else
                        {
                            record.VoucherType = transaction.VoucherType;
                        }

                        records.Add(record);
                    }
                }
            }

            // Disposing the StreamWriter also closes the caller's stream, so it cannot be written
            // to after Write returns.
            using (var sw = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                foreach (var record in records)
                {
                    sw.WriteLine(record.Record);
                }
            }
        }

        /// <summary>
        /// Returns "0" for Set ledger lines and for budget amounts or balance transfers. Balance
        /// lines get "3" with VatHigh and "0" with None, VatMiddle, VatMiddle2 or VatMiddle3. Every
        /// other combination throws NotSupportedException, which aborts the whole Write before
        /// anything is output.
        /// </summary>
        string GetDefaultTaxCode(ILedgerTransaction transaction)
        {
            if (transaction.LedgerType == LedgerType.Set || transaction.VoucherType == VoucherType.BudgetAmount || transaction.VoucherType == VoucherType.BalanceTransfer) return "0";
            if (transaction.LedgerType == LedgerType.Balance)
            {
                if (transaction.VatClass == VatClass.VatHigh) return "3";
                if (transaction.VatClass == VatClass.None || transaction.VatClass == VatClass.VatMiddle || transaction.VatClass == VatClass.VatMiddle2 || transaction.VatClass == VatClass.VatMiddle3) return "0";
            }
            throw new NotSupportedException(string.Format("VatClass {0} and LedgerType {1} not supported", transaction.VatClass, transaction.LedgerType));
        }
    }
}
