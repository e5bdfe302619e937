/*
 * Reads invoices, invoice lines and payments from an SQL Server order database and writes open
 * balances back as invoice payments. Invoice headers are summed per invoice number from Orders and
 * their top-level OrderLines. GetInvoice divides foreign-currency amounts by the order's exchange
 * factor and stores that factor in the invoice properties, where FetchWcfInvoices picks it up to
 * scale the lines. DeliverVouchers clears InvoicePayments and re-fetches the affected invoices
 * with line fetching and the start-date filter switched off. It then inserts one payment for each
 * known invoice with a non-zero remainder and recomputes the state of every invoice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class PcKasseImplementation : SqlImplementationBase<PcKasseSettings>
    {
        private readonly ICurrencyRateProvider _currencyRates;
        /// <summary>
        /// Set from settings at construction. DeliverVouchers turns it off for its own invoice
        /// fetch and resets it from settings afterwards. Both line-fetching overrides check it.
        /// </summary>
        private bool _getInvoiceLines;
        /// <summary>
        /// True only while DeliverVouchers re-fetches invoices, so StartDate cannot hide invoices
        /// that vouchers refer to.
        /// </summary>
        private bool _disableStartDate;
        /// <summary>
        /// DeliverVouchers rejects any voucher whose type is not in this set, before it changes any
        /// table.
        /// </summary>
        private readonly VoucherType[] _deliverVoucherTypes = { VoucherType.Debit, VoucherType.Credit, VoucherType.InterestDebit, VoucherType.Interest }; 

        public PcKasseImplementation(PcKasseSettings settings, ICurrencyRateProvider currencyRates) : base(settings)
        {
            _currencyRates = currencyRates ?? throw new ArgumentNullException("currencyRates");

            _getInvoiceLines = settings.GetInvoiceLines;
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            // The query maps c.Telephone to Phone and c.Phone to Phone2, so the customer's Phone
            // column is the fallback.
            if (string.IsNullOrEmpty(invoice.Debtor.Phone))
            {
                invoice.Debtor.Phone = reader.ReadString("Phone2");
            }

            // The first non-empty value of InvoiceEmail, Email and Email2, in that order, wins,
            // replacing whatever the base set.
            invoice.Debtor.Email = reader.ReadString("InvoiceEmail");
            if (string.IsNullOrEmpty(invoice.Debtor.Email))
            {
                invoice.Debtor.Email = reader.ReadString("Email");
            }
            if (string.IsNullOrEmpty(invoice.Debtor.Email))
            {
                invoice.Debtor.Email = reader.ReadString("Email2");
            }

            // A missing rate or unit reads as 0, which skips conversion below.
            var exchangeRate = reader.ReadDecimal("ExchangeRate") ?? 0;
            var exchangeUnit = reader.ReadDecimal("ExchangeUnit") ?? 0;
            if (invoice.Currency.IsNotNullOrEmpty() && exchangeRate != 0 && exchangeUnit != 0)
            {
                // pckasse support foreign currency, convert to NOK
                var currencyFactor = exchangeRate / exchangeUnit;
                invoice.Amount = invoice.Amount / currencyFactor;
                invoice.NetAmount = invoice.NetAmount / currencyFactor;
                invoice.VatAmount = invoice.VatAmount / currencyFactor;

                // The factor is stored as an invariant-culture string because lines are scaled
                // later in FetchWcfInvoices, which reads it back with the same culture.
                invoice.Properties = invoice.Properties.AddOrCreate("PcKasseCurrencyFactor", currencyFactor.ToString(CultureInfo.InvariantCulture));
            }

            return invoice;
        }

        protected override IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly)
        {
            // Runs lazily: lines are scaled only as the caller enumerates, and only for invoices
            // whose stored factor parses to a non-zero value.
            var invoices = base.FetchWcfInvoices(range, exportOpenOnly);

            foreach (var i in invoices)
            {
                if (i.Lines != null)
                {
                    var currencyFactor = (((decimal?)i.Properties.TryGet("PcKasseCurrencyFactor").ToDecimalNullable(CultureInfo.InvariantCulture)) ?? 0);
                    if (currencyFactor != 0)
                    {
                        foreach (var l in i.Lines)
                        {
                            l.Amount = l.Amount / currencyFactor;
                            l.NetAmount = l.NetAmount / currencyFactor;
                            l.VatAmount = l.VatAmount / currencyFactor;
                        }
                    }
                }

                yield return i;
            }
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // A range is required, and exportOpenOnly is rejected before any SQL is built.
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }


            if (exportOpenOnly)
            {
                throw new NotSupportedException("'Open only' is not yet supported");
            }

            // The outer query groups the inner per-order rows on every header column and sums the
            // amounts. Several orders with the same invoice number therefore collapse into one
            // invoice row. Inner rows are limited to OrderType 2 with a non-zero InvoiceNo. The
            // inner amounts add the invoice fee to the summed top-level line amounts. Example: fee
            // 50 at 25% VAT, with lines gross 1000 and net 800, gives Amount 1062.5, NetAmount 850
            // and VatAmount 212.5.
            string select =
                @"SELECT InvoiceNumber,
CustomerNumber,
Address1,
Address2,
ZipCode,
City,
CountryCode,
Name,
Email,
Email2,
InvoiceEmail,
Phone,
Phone2,
OrganisationNumber,
Reference,
DueDate,
InvoiceDate,
KID,
SUM(NetAmount) NetAmount,
SUM(GrossAmount) Amount,
SUM(VatAmount) VatAmount,
CurrencyCode,
NoMonitoring, 
NoDebtorMonitoring,
ExchangeRate, 
ExchangeUnit
 from
(SELECT ";

            // When set, each flag is 1 if the ExcludeReminders column is 1 or the configured
            // criteria holds. Otherwise only the criteria count, and with no criteria the column
            // is NULL.
            if (Settings.IgnoreExcludeReminders)
            {
                select += " CASE WHEN (ISNULL(o.ExcludeReminders, 0) = 1 ";

                if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                {
                    select += "OR (" + Settings.NoInvoiceMonitoringCriteria + ") ";
                };

                select += ") THEN 1 ELSE 0 END NoMonitoring, ";

                select += " CASE WHEN (ISNULL(c.ExcludeReminders, 0) = 1 ";

                if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                {
                    select += "OR (" + Settings.NoDebtorMonitoringCriteria + ") ";
                };

                select += ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }
            else
            {
                if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                {
                    select += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
                }
                else
                {
                    select += "NULL NoMonitoring, ";
                };

                if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                {
                    select += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
                }
                else
                {
                    select += "NULL NoDebtorMonitoring, ";
                };
            }

            select +=
@"o.InvoiceNo InvoiceNumber,
c.CustomerNo CustomerNumber,
c.MailingAddress Address1,
c.MailingAddress2 Address2,
c.MailingZip ZipCode,
c.MailingCity City,
country.Name CountryCode,
c.Name,
c.Email,
c.Email2,
c.InvoiceEmail, 
c.Telephone Phone,
c.CompanyNo OrganisationNumber,
c.Phone Phone2,
CASE WHEN o.RefundNote = 1 THEN '' ELSE o.YourRef END Reference,
o.DueDate,
o.InvoiceDate,
o.KidCode KID,
o.InvoiceFeeAmount + l.NetAmount NetAmount,
(o.InvoiceFeeAmount * (1 + (o.InvoiceFeeVat/100))) + l.GrossAmount GrossAmount,
((o.InvoiceFeeAmount * (1 + (o.InvoiceFeeVat/100))) + l.GrossAmount) - (o.InvoiceFeeAmount + l.NetAmount) VatAmount,
cur.ISO CurrencyCode,
o.ExchangeRate,
o.ExchangeUnit
  FROM [dbo].[Orders] o
  LEFT OUTER JOIN [dbo].[Customers] c on isnull(o.InvoicedCustomerId, o.CustomerID) = c.CustomerID
  LEFT OUTER JOIN [dbo].[Countries] country on c.MailingCountryId = country.CountryId 
  LEFT OUTER JOIN 
  (Select 
  OrderId, 
  SUM(GrossAmount) GrossAmount, 
  SUM(NetAmount) NetAmount 
  from [dbo].OrderLines l
  where MainOrderLineId is null
  Group by OrderId
  ) l on l.OrderID = o.OrderID
  left outer join dbo.Currencies cur on cur.CurrencyID = o.CurrencyID
  where o.OrderType = 2 and ISNULL(InvoiceNo, 0) <> 0";

            // Range bounds are inclusive invoice numbers and go into the inner WHERE clause,
            // before grouping.
            if (range.From.HasValue)
            {
                select += string.Format(" and o.InvoiceNo >= {0}", range.From.Value);
            }

            if (range.To.HasValue)
            {
                select += string.Format(" and o.InvoiceNo <= {0}", range.To.Value);
            }

            // The filter is ANDed in parentheses and can use the inner aliases o, c, country, l
            // and cur. The payments query appends the same filter, but there the aliases are d, c
            // and o.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                select += " and (" + Settings.SqlFilter + ") ";
            }

            // The date is written as a yyyy/MM/dd literal and compared against o.InvoiceDate.
            if (Settings.StartDate.HasValue && !_disableStartDate)
            {
                select += string.Format(" AND o.InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            select += @") details
Group By 
InvoiceNumber,
CustomerNumber,
Address1,
Address2,
ZipCode,
City,
CountryCode,
Name,
Email,
Email2,
InvoiceEmail, 
Phone,
Phone2,
OrganisationNumber,
Reference,
DueDate,
InvoiceDate,
KID,
CurrencyCode,
NoMonitoring,
NoDebtorMonitoring,
ExchangeRate, 
ExchangeUnit

order by InvoiceNumber";

            // The command is returned unexecuted, bound to the given transaction.
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = select;
            return command;
        }

        protected override void FetchInvoiceLinesForInvoices(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            // With lines disabled the base is never called, so invoices keep the lines they
            // already have.
            if (!_getInvoiceLines)
            {
                return;
            }

            base.FetchInvoiceLinesForInvoices(connection, transaction, invoices);
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            // Returns null when lines are disabled, matching the early return in
            // FetchInvoiceLinesForInvoices.
            if (!_getInvoiceLines)
            {
                return null;
            }

            // Top-level order lines are united with one synthetic fee line per order that has a
            // fee. The fee line gets Number 9999 so ordering by Number puts it after normal lines.
            // Example: fee 50 at 25% gives Amount 62.5, VatAmount 12.5 and NetAmount 50. UNION
            // also drops exact duplicate rows.
            string select =
@"SELECT * FROM (
SELECT 
  l.OrderId, 
  o.InvoiceNo InvoiceNumber, 
  l.GrossAmount Amount, 
  (l.GrossAmount - l.NetAmount) VatAmount,
  l.NetAmount NetAmount,
  ISNULL(l.Description, a.Name) Text, 
  l.Count Quantity,
  l.OrderLineDate Date, 
  a.ArticleNo ProductNumber,
  l.SortOrder Number
  FROM [dbo].OrderLines l
  INNER JOIN [dbo].Orders o on o.OrderID = l.OrderID
  LEFT OUTER JOIN [dbo].Articles a ON a.ArticleID = l.ArticleID
  WHERE l.MainOrderLineId is null

    UNION SELECT 
        o.OrderId, 
        o.InvoiceNo InvoiceNumber, 
        (o.InvoiceFeeAmount * (1 + (o.InvoiceFeeVat/100))) Amount, 
        (o.InvoiceFeeAmount * (o.InvoiceFeeVat/100)) VatAmount,
        o.InvoiceFeeAmount NetAmount,
        'Fakturagebyr' Text,
        1 AS Quantity, 
        NULL AS Date, 
        NULL AS ProductNumber, 
        9999 AS Number
        FROM [dbo].Orders o
        WHERE InvoiceFeeAmount <> 0
) line

  WHERE ISNULL(InvoiceNumber, 0) <> 0 AND InvoiceNumber IN (" + string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()) + ") ORDER BY Number";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = select;
            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            // The Orders subquery groups by invoice number, date and currency, so each deposit
            // joins once per distinct combination rather than once per order. WHERE 1 = 1 lets
            // every optional filter start with "and".
            string select =
@"SELECT
DepositID PaymentNumber,
DepositDate PaymentDate,
d.InvoiceNo InvoiceNumber,
o.InvoiceDate InvoiceDate,
o.CurrencyISO CurrencyCode,
Amount,
c.Name,
c.CustomerNo CustomerNumber
FROM dbo.Deposits d
INNER JOIN dbo.Customers c on d.CustomerID = c.CustomerID
INNER JOIN (SELECT InvoiceNo, InvoiceDate, CurrencyISO
        FROM dbo.Orders
        Where OrderType = 2
        GROUP BY InvoiceNo, InvoiceDate, CurrencyISO) o on o.InvoiceNo = d.InvoiceNo
WHERE 1 = 1";

            // Here the range bounds are inclusive DepositID values, not invoice numbers.
            if (range.From.HasValue)
            {
                select += string.Format(" and d.DepositID >= {0}", range.From.Value);
            }

            if (range.To.HasValue)
            {
                select += string.Format(" and d.DepositID <= {0}", range.To.Value);
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                select += " and (" + Settings.SqlFilter + ") ";
            }

            select += " Order By DepositID";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = select;
            return command;
        }

        protected override BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
        {
            // Materialized once because the vouchers are enumerated several times below.
            var vList = vouchers.ToCollection();
            
            // Both checks run before DeleteAllInvoicePayments, so rejected input leaves the tables
            // untouched.
            if (vList.Any(v => v.Remainder == null))
            {
                throw new Exception("Remainder should be set on all vouchers (only open entries are supported)");
            }
            if (vList.Any(v => !_deliverVoucherTypes.Contains(v.VoucherType)))
            {
                throw new Exception("Only the following voucher types are supported: " + string.Join(", ", _deliverVoucherTypes));
            }

            // first delete all InvoicePayments
            DeleteAllInvoicePayments(connection, transaction);

            // Vouchers are grouped by invoice number. Only numeric numbers are turned into
            // contiguous ranges, so the invoices can be fetched in one call.
            var usedInvoices = vList.GroupBy(v => v.InvoiceNumber).ToCollection();
            var ranges = usedInvoices
                .SelectMany(v => v.Where(x => Galsarix.Ics.Library.StringExtensions.IsNumber(x.InvoiceNumber)).Select(u => new FormattedNumber(u.InvoiceNumber)))
                .GetRanges()
                .AsRanges()
                .ToList();

            // The flags are reset after the fetch so later normal exports use the settings again.
            _getInvoiceLines = false;
            _disableStartDate = true; // do not filter on start date in this query (we want to fetch invoices currently delivered)
            var invoices = FetchInvoiceRanges(ranges).ToCollection();
            _getInvoiceLines = Settings.GetInvoiceLines;
            _disableStartDate = false;

            // ExpectedAmount is 0 in NOK for every item this method returns.
            var result = new BookPaymentsResult { ExpectedAmountPerInvoice = true };
            foreach (var group in usedInvoices)
            {
                var invoiceNumber = group.Key; // invoice number or "inkasso excess payment"
                // Matching uses string equality between the voucher's invoice number and the
                // fetched invoice's NumberFormatted.
                var invoice = invoices.FirstOrDefault(i => i.NumberFormatted == invoiceNumber);

                // A non-numeric key or an invoice not found in the database yields items marked as
                // transfer to unknown invoice, and no payment row.
                if (!invoiceNumber.IsNumber() || invoice == null)
                {
                    result.Items.AddRange(group.Select(i => new BookPaymentsResult.Item
                    {
                        InvoiceNumber = invoiceNumber,
                        Action = BookPaymentAction.ExpectTransferToUnknownInvoice,
                        DebtorNumber = i.Debtor.Number,
                        SynchronizationReference = i.SynchronizationReference,
                        DebtorName = i.Debtor.Name,
                        ExpectedAmount = 0,
                        ExpectedCurrency = "NOK",
                    }));
                    continue;
                }

                try
                {
                    // Each voucher remainder is converted to NOK at the voucher's date, with
                    // currency defaulting to NOK.
                    var totalRemainder =
                        group
                            .Sum(
                                i =>
                                _currencyRates.Convert(i.GetRemainder(), i.Currency.GetValueOrDefault("NOK"), "NOK", i.Date));

                    // The inserted amount is the invoice amount in NOK minus the open remainder,
                    // which is the part already paid. Example: amount 1000 with remainder 400
                    // inserts 600. A zero total inserts nothing, so that invoice gets State 2 in
                    // the final update.
                    if (totalRemainder != 0)
                    {
                        // invoice.Amount was already divided by the currency factor in GetInvoice
                        // before this conversion.
                        var diff = _currencyRates.Convert(invoice.Amount, invoice.Currency.GetValueOrDefault("NOK"), "NOK", invoice.Date) - totalRemainder;

                        // The casts give access to AddWithValue and fail if the connection is not
                        // an SQL Server one.
                        var payment = ((SqlConnection)connection).CreateCommand();
                        payment.Transaction = (SqlTransaction)transaction;
                        // InvoiceId is looked up by InvoiceNo with TOP 1. PaymentType 4 and an
                        // empty reference are fixed values.
                        payment.CommandText = "INSERT INTO InvoicePayments (Datetime, InvoiceId, Amount, PaymentType, Ref, RefId) VALUES (@Date, (SELECT top 1 InvoiceId FROM Invoices WHERE InvoiceNo = @InvoiceNumber), @Amount, 4, '', 0)";
                        // The payment is dated with the newest voucher date in the group.
                        payment.Parameters.AddWithValue("@Date", group.Max(i => i.Date)); // the newest payment
                        payment.Parameters.AddWithValue("@InvoiceNumber", invoiceNumber);
                        payment.Parameters.AddWithValue("@Amount", diff);
                        payment.ExecuteNonQuery();
                    }

                    result.Items.AddRange(group.Select(i => new BookPaymentsResult.Item
                    {
                        InvoiceNumber = invoiceNumber,
                        Action = BookPaymentAction.Booked,
                        DebtorNumber = invoice.Debtor.Number,
                        SynchronizationReference = i.SynchronizationReference,
                        DebtorName = invoice.Debtor.Name,
                        ExpectedAmount = 0,
                        ExpectedCurrency = "NOK",
                        InvoiceDueDate = invoice.DateDue,
                    }));
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown with the invoice number attached, which stops
                    // processing of the remaining groups.
                    throw new Exception("Failed to add payments for invoice " + invoiceNumber, ex);
                }
            }

            // Runs after all inserts, because state depends on the whole InvoicePayments table.
            UpdatePaymentStatusForAllInvoices(connection, transaction);

            return result;
        }

        /// <summary>
        /// Removes every row in InvoicePayments, so after delivery the table holds only the
        /// payments inserted by this call.
        /// </summary>
        private static void DeleteAllInvoicePayments(IDbConnection connection, IDbTransaction transaction)
        {
            var deletePayments = connection.CreateCommand();
            deletePayments.Transaction = transaction;
            deletePayments.CommandText = "DELETE FROM InvoicePayments";
            deletePayments.ExecuteNonQuery();
        }

        /// <summary>
        /// Invoices whose payments sum to 0 get State 0, invoices with a non-zero sum get State 1,
        /// and invoices with no payment rows get State 2.
        /// </summary>
        private static void UpdatePaymentStatusForAllInvoices(IDbConnection connection, IDbTransaction transaction)
        {
            var updateState = connection.CreateCommand();
            updateState.Transaction = transaction;
            updateState.CommandText = "UPDATE Invoices SET State = (CASE WHEN InvoiceId IN (SELECT InvoiceId FROM InvoicePayments) THEN (CASE WHEN InvoiceId IN (SELECT InvoiceId FROM InvoicePayments GROUP BY InvoiceId HAVING SUM(Amount) = 0) THEN 0 ELSE 1 END) ELSE 2 END)";
            updateState.ExecuteNonQuery();
        }
    }
}
