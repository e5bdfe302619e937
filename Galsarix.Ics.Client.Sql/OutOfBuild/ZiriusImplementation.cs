/*
 * Reads invoices and payments from a MySQL ledger, either from the invoice journal table or from
 * ledger transaction rows, depending on the open-only flag and UseTransactions. The SQL is built
 * by appending optional criteria and filters from the settings. Rows mapped by the base class are
 * then adjusted here: currency defaults, sign correction from a second amount column, and
 * voucher-type classification against the configured type-code lists. For open-only exports with
 * no ContraEntryTypes, remainders are not computed by the database. Instead, invoices are grouped
 * by contra entry number and debtor while they are read, and matched in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using MySql.Data.MySqlClient;

namespace Galsarix.Ics.Client.Sql
{
    public class ZiriusImplementation : SqlImplementationBase<ZiriusSettings>
    {
        #region Constructors

        /// <summary>
        /// The three code lists are parsed once here into readonly fields. GetVoucherType checks
        /// every row's VoucherTypeCode against them, so settings changed after construction do not
        /// affect classification.
        /// </summary>
        public ZiriusImplementation(ZiriusSettings settings)
            : base(settings)
        {
            _invoiceTransactionTypes = ParseVoucherTypes(Settings.InvoiceTransactionTypes);
            _paymentTransactionTypes = ParseVoucherTypes(Settings.PaymentTransactionTypes);
            _interestNoteTransactionTypes = ParseVoucherTypes(Settings.InterestNoteTransactionTypes);
        }

        #endregion

        #region Methods

        protected override IDbConnection CreateConnection()
        {
            return new MySqlConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// The currency is normalised first, because FixAmount tests it right after. An empty code
        /// becomes NOK, and any code that is not three characters long becomes null.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range);
            // Use default currency for Zirius.
            if (String.IsNullOrEmpty(invoice.Currency))
                invoice.Currency = "NOK";
            else if (invoice.Currency.Length != 3)
                invoice.Currency = null;

            // Amount2 exists only in the transaction query, so correction and grouping happen only
            // in this mode. The dictionary is non-null only inside the open-only branch of
            // FetchInvoices.
            if (Settings.UseTransactions)
            {
                decimal? amount2 = ReadDecimal(reader, "Amount2");
                FixAmount(invoice, reader, amount2.GetValueOrDefault());
                if (_invoicesByContraEntryNumber != null)
                {
                    List<Invoice> vouchers;
                    // The key joins the contra entry number and debtor number, so the same contra
                    // number under two debtors forms two groups. For example, "5001" with debtor
                    // "42" gives "5001_42". A missing contra number falls back to a new GUID,
                    // giving that invoice a group of its own.
                    string contraEntryNumber = ReadString(reader, "ContraEntryNumber").GetValueOrDefault(Guid.NewGuid().ToString) + "_" + invoice.Debtor.Number;
                    if (!_invoicesByContraEntryNumber.TryGetValue(contraEntryNumber, out vouchers))
                        _invoicesByContraEntryNumber.Add(contraEntryNumber, vouchers = new List<Invoice>());
                    vouchers.Add(invoice);
                }
            }
            return invoice;
        }

        /// <summary>
        /// Amount is replaced when it equals the negated Amount2. For example, Amount 100 and
        /// Amount2 -100 make Amount -100. When Amount is replaced, the voucher type is re-derived,
        /// since it may depend on the new row data. A null Amount2 arrives here as 0, so a zero
        /// Amount still satisfies the first test.
        /// </summary>
        void FixAmount(Invoice invoice, IDataReader reader, decimal amount2)
        {
            // Use Amount2 if Amount has the opposite sign, or is zero and the currency is NOK.
            if (invoice.Amount == -amount2 || invoice.Amount == decimal.Zero && invoice.Currency.IsNullOrDefault("NOK", StringComparison.InvariantCultureIgnoreCase))
            {
                invoice.Amount = amount2;
                invoice.VoucherType = GetVoucherType(reader, invoice);
            }
        }

        /// <summary>
        /// Payments get the same sign correction as invoices, whether or not UseTransactions is
        /// set.
        /// </summary>
        protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
        {
            Invoice payment = base.GetPayment(reader, debtor);
            // The payment query already selects -BELOP as Amount2, so this negation hands
            // FixAmount the column's own sign. A null value stays null and becomes 0 below.
            decimal? amount2 = -ReadDecimal(reader, "Amount2");
            FixAmount(payment, reader, amount2.GetValueOrDefault());
            return payment;
        }

        /// <summary>
        /// Codes of zero, negative or null defer to the base class. Otherwise the interest-note
        /// test runs first, so a code listed as both interest note and invoice is classed as
        /// interest note. A positive code in none of the three lists throws.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            int? voucherTypeCode = ReadInt(reader, "VoucherTypeCode");
            if (voucherTypeCode > 0)
            {
                string accountNumber = null;
                string accountingCustomerNumber = null;
                var voucherType = VoucherType.InterestNote;
                // The conditions short-circuit. If the text starts with the prefix,
                // IsIcsBookedVoucher is not called, so the account numbers stay null and
                // voucherType stays InterestNote. If the booked-voucher check fails, the
                // interest-note list must have matched, so the out value is ignored below.
                if ((invoice.Text ?? "").StartsWith("Renter/purregebyr") || LocalizationUtilities.IsIcsBookedVoucher(invoice.Text, out accountNumber, out accountingCustomerNumber, out voucherType) || _interestNoteTransactionTypes.Contains(voucherTypeCode.Value))
                {
                    // Renter/purregebyr.
                    if (accountNumber != null && accountingCustomerNumber != null)
                    {
                        // References are overwritten only when both numbers were recovered from
                        // the text.
                        invoice.SynchronizationReference = accountingCustomerNumber;
                        invoice.InvoiceNumber = accountNumber;
                    }

                    if (_interestNoteTransactionTypes.Contains(voucherTypeCode.Value))
                        return VoucherType.InterestNote;
                    else
                        return voucherType;
                }
                else if (_invoiceTransactionTypes.Contains(voucherTypeCode.Value))
                    return base.GetVoucherType(reader, invoice);
                else if (_paymentTransactionTypes.Contains(voucherTypeCode.Value))
                    return VoucherType.Payment;
                else
                    throw new Exception("Unknown voucher type " + voucherTypeCode + " for voucher " + invoice.NumberFormatted + " " + invoice.Text);
            }
            else
                return base.GetVoucherType(reader, invoice);
        }

        /// <summary>
        /// With open-only and no ContraEntryTypes, the query returns candidate rows without any
        /// balance. Each invoice therefore starts with a remainder equal to its amount, and the
        /// in-memory matching within contra groups reduces it. Only invoices with a nonzero
        /// remainder are returned.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            if (exportOpenOnly && String.IsNullOrEmpty(Settings.ContraEntryTypes))
            {
                _invoicesByContraEntryNumber = new Dictionary<string, List<Invoice>>();
                // ToList forces every row to be read while the dictionary exists. GetInvoice adds
                // to it only while the field is set, so the list must be built before the matching
                // and before the field is cleared.
                List<Invoice> invoices = base.FetchInvoices(range, true).Select(i =>
                {
                    Invoice wcfInvoice = i.AsWcfVoucher(true, true);
                    // Assume invoice is not settled until we can verify it from our payments.
                    wcfInvoice.Remainder = wcfInvoice.Amount;
                    return wcfInvoice;
                }).ToList();
                // The setter writes each matched remainder back to the voucher, and the predicate
                // admits every voucher into matching.
                CustomerLedgerMatchingUtility.MatchVouchersWithinMatchingGroup(invoices, _invoicesByContraEntryNumber.Values, (voucher, remainder) => { voucher.Remainder = remainder; }, voucher => true);
                _invoicesByContraEntryNumber = null;
                return invoices.Where(l => l.GetRemainder() != decimal.Zero);
            }
            // Every other path goes straight to the base fetch, wrapped in Deduplicator only when
            // reading transactions.
            if (Settings.UseTransactions)
                return new Deduplicator(base.FetchInvoices(range, exportOpenOnly));
            else
                return base.FetchInvoices(range, exportOpenOnly);
        }

        /// <summary>
        /// Open-only or transaction mode is delegated to the ledger query. Otherwise this builds a
        /// query on faktjournal joined to kunde. The range bounds apply to invoice numbers and are
        /// inclusive.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            if (exportOpenOnly || Settings.UseTransactions)
                return CreateSelectInvoicesFromTransactionsCommand(connection, transaction, exportOpenOnly, range);

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // The transaction must not be null, because its connection supplies the database name
            // used by the final format step.
            IDbConnection dbConnection = transaction.Connection;
            string commandText = @"select ";
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                commandText += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                commandText += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                commandText += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            commandText += @"f.KUNDEID CustomerNumber, f.FAKTURANR InvoiceNumber, f.NAVN Name, f.ADRESSE1 Address1, f.ADRESSE2 Address2, f.ADRESSE2 Address3, f.POSTNRID ZipCode, f.POSTSTED City, (CASE WHEN CHAR_LENGTH(f.VALUTAID) = 3 THEN f.VALUTAID ELSE NULL END) CurrencyCode, k.TELEFON Phone, k.ORGNR OrganisationNumber, k.MOBIL CellPhone, k.EMAIL Email, k.LANDID CountryCode, f.FAKTURADATO InvoiceDate, f.FORFALLSDATO DueDate, f.VALUTABELOP Amount, f.SELGERID SalesPerson, f.KIDREFERANSE KID, f.KONTANTFAKTURA CashInvoice " +
               @" from faktjournal f inner join kunde k on f.KUNDEID = k.KUNDEID ";
            // The always-true condition lets each optional filter be appended with a leading
            // "and".
            commandText += " where 1=1";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                commandText += " and (" + Settings.SqlFilter + ") ";
            // With From 1000 and To 1999, this appends " and f.FAKTURANR >= 1000 and f.FAKTURANR
            // <= 1999".
            if (range.From != null)
                commandText += " and f.FAKTURANR >= " + range.From.Value;
            if (range.To != null)
                commandText += " and f.FAKTURANR <= " + range.To.Value;
            if (Settings.StartDate != null)
                commandText += string.Format(" and f.FAKTURADATO >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            commandText += " order by f.FAKTURANR";

            // Any {0} or {1} in the appended setting fragments is replaced with the database name
            // and ObjectOwner.
            command.CommandText = string.Format(commandText, dbConnection.Database, Settings.ObjectOwner);
            return command;
        }

        /// <summary>
        /// Reads from reskontroposter joined to kunde. Only rows whose REFERANSENR is above zero
        /// are selected; the range applies to REFERANSENR and is inclusive. MaximumRows, when set,
        /// caps the result with a limit clause.
        /// </summary>
        protected virtual IDbCommand CreateSelectInvoicesFromTransactionsCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            IDbConnection dbConnection = transaction.Connection;
            string commandText = @"select ";
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                commandText += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                commandText += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                commandText += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            // The Remainder column exists only when the open-only subquery is joined and
            // ContraEntryTypes is set. In that case the database supplies the balance, and
            // FetchInvoices skips its in-memory matching.
            commandText += @"t.RESKONTRONR CustomerNumber, t.BILAGSNR VoucherNumber, t.REFERANSENR InvoiceNumber, t.MOTPOSTNR ContraEntryNumber, t.Tekst Text, t.ART VoucherTypeCode, k.NAVN Name, k.ADRESSE1 Address1, k.ADRESSE2 Address2, k.ADRESSE2 Address3, k.POSTNRID ZipCode, k.POSTSTED City, k.TELEFON Phone, k.ORGNR OrganisationNumber, k.MOBIL CellPhone, k.EMAIL Email, k.LANDID CountryCode, t.FORINGSDATO InvoiceDate, t.FORFALLSDATO DueDate, " + (exportOpenOnly && !String.IsNullOrEmpty(Settings.ContraEntryTypes) ? "r.SALDO Remainder, " : "") + "t.VALUTABELOP Amount, t.BELOP Amount2, t.VALUTAKODE CurrencyCode, t.KID KID" +
               @" from reskontroposter t inner join kunde k on t.RESKONTRONR = k.KUNDEID ";

            // The subquery sums BELOP per contra entry number and customer, optionally narrowed by
            // ContraEntryTypes and ContraEntriesSqlFilter. Each transaction row is then joined to
            // the balance of its own group.
            if (exportOpenOnly)
            {
                commandText += " left join (select MOTPOSTNR, RESKONTRONR, SUM(BELOP) SALDO from reskontroposter where 1 = 1";
                if (!String.IsNullOrEmpty(Settings.ContraEntryTypes))
                    commandText += " and art in (" + Settings.ContraEntryTypes + ")";
                if (!string.IsNullOrEmpty(Settings.ContraEntriesSqlFilter))
                    commandText += " and (" + Settings.ContraEntriesSqlFilter + ")";
                commandText += " group by MOTPOSTNR, RESKONTRONR ORDER BY MOTPOSTNR) r on r.MOTPOSTNR = t.MOTPOSTNR AND r.RESKONTRONR = t.RESKONTRONR";
            }
            commandText += " where t.REFERANSENR > 0";
            // The type filter is skipped only for open-only without ContraEntryTypes, because that
            // path needs all rows for the in-memory matching. If TransactionTypes is not set, the
            // types default to "1,2".
            if (!exportOpenOnly || !string.IsNullOrEmpty(Settings.ContraEntryTypes))
                commandText += " AND t.ART in (" + Settings.TransactionTypes.GetValueOrDefault("1,2") + ")";
            // A row with no matching group has a NULL SALDO, and NULL <> 0 is not true in SQL, so
            // such rows are excluded as well.
            if (exportOpenOnly)
                commandText += " and r.SALDO <> 0";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                commandText += " and (" + Settings.SqlFilter + ") ";
            if (range.From != null)
                commandText += " and t.REFERANSENR >= " + range.From.Value;
            if (range.To != null)
                commandText += " and t.REFERANSENR <= " + range.To.Value;
            if (Settings.StartDate != null)
                commandText += string.Format(" and t.FORINGSDATO >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            commandText += " order by t.REFERANSENR";
            if (Settings.MaximumRows != null)
                commandText += " limit " + Settings.MaximumRows.Value;

            command.CommandText = string.Format(commandText, dbConnection.Database, Settings.ObjectOwner);
            return command;
        }

        /// <summary>
        /// The payment query bounds the range on BILAGSNR but orders by REFERANSENR. The range must
        /// not be null, since its bounds are read without a check.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            IDbConnection dbConnection = transaction.Connection;
            // Both amounts are negated in SQL. A three-character currency code is kept, an empty
            // or null one becomes NOK, and anything else becomes NULL.
            string commandText = @"select t.RESKONTRONR CustomerNumber, t.BILAGSNR PaymentNumber, t.REFERANSENR InvoiceNumber, t.Tekst Text, t.ART VoucherTypeCode, k.NAVN Name, k.ADRESSE1 Address1, k.ADRESSE2 Address2, k.ADRESSE2 Address3, k.POSTNRID ZipCode, k.POSTSTED City, k.TELEFON Phone, k.ORGNR OrganisationNumber, k.MOBIL CellPhone, k.EMAIL Email, k.LANDID CountryCode, t.FORINGSDATO PaymentDate, -t.VALUTABELOP Amount, -t.BELOP Amount2, (CASE WHEN CHAR_LENGTH(t.VALUTAKODE) = 3 THEN t.VALUTAKODE ELSE (CASE WHEN t.VALUTAKODE IS NULL OR t.VALUTAKODE='' THEN 'NOK' ELSE NULL END) END) CurrencyCode, t.KID KID" +
               @" from reskontroposter t inner join kunde k on t.RESKONTRONR = k.KUNDEID ";
            commandText += " where t.REFERANSENR > 0";
            // PaymentTransactionTypes is inserted as given, with no default list.
            commandText += " AND t.ART in (" + Settings.PaymentTransactionTypes + ")";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                commandText += " and (" + Settings.SqlFilter + ") ";
            if (range.From != null)
                commandText += " and t.BILAGSNR >= " + range.From.Value;
            if (range.To != null)
                commandText += " and t.BILAGSNR <= " + range.To.Value;
            if (Settings.StartDate != null)
                commandText += string.Format(" and t.FORINGSDATO >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            commandText += " order by t.REFERANSENR";
            if (Settings.MaximumRows != null)
                commandText += " limit " + Settings.MaximumRows.Value;

            command.CommandText = string.Format(commandText, dbConnection.Database, Settings.ObjectOwner);
            return command;
        }

        /// <summary>
        /// An empty database query yields null instead of a base lookup.
        /// </summary>
        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (String.IsNullOrEmpty(databaseQuery))
                return null;
            else
                return base.FetchDatabases(connection, databaseQuery);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Groups of invoices keyed by contra entry number and debtor. It is set only for the
        /// duration of an open-only fetch without ContraEntryTypes, and is null otherwise.
        /// </summary>
        Dictionary<string, List<Invoice>> _invoicesByContraEntryNumber;
        /// <summary>
        /// Type-code lists parsed from the settings in the constructor and used only by
        /// GetVoucherType.
        /// </summary>
        readonly int[] _invoiceTransactionTypes;
        readonly int[] _paymentTransactionTypes;
        readonly int[] _interestNoteTransactionTypes;

        #endregion
    }
}
