/*
 * Reads invoices, payments, cash payments and invoice lines from a SQL Server billing database by
 * building T-SQL text and adjusting the rows through overrides of SqlImplementationBase. The
 * Create*Query builders choose columns, joins and filters from ProfvetSettings, and the read hooks
 * (OnInvoiceRead, GetInvoice, GetPayment, GetInvoiceLine) rely on the column aliases those
 * builders produce. ReadAccountClient records every account client seen in _accountClients, and
 * FetchInvoiceRanges checks that map after the base fetch. FetchWcfInvoices then recomputes totals
 * from invoice lines and attaches cash payments, which it queries in batches on the same
 * connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using CashPayment = Galsarix.Ics.ServiceContracts.CashPayment;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

namespace Galsarix.Ics.Client.Sql
{
    public class SanimalisImplementation : SqlImplementationBase<ProfvetSettings>
    {
        /// <summary>
        /// Maps AccountClientId to "Name (InvoiceName)". A repeated id overwrites its entry, so
        /// Count is the number of distinct ids read. Entries are never removed, so the count covers
        /// every row read over this instance's lifetime.
        /// </summary>
        private readonly Dictionary<int, string> _accountClients = new Dictionary<int, string>();

        public SanimalisImplementation(ProfvetSettings settings) : base(settings)
        {
        }

        /// <summary>
        /// Cash sales also need lines, because FetchWcfInvoices derives their Amount from the lines
        /// and throws when Lines is null.
        /// </summary>
        private bool GetInvoiceLines => Settings.GetInvoiceLines || Settings.GetCashSales;

        /// <summary>
        /// Adjusts one invoice row. The columns read here must exist in the text from
        /// CreateSelectInvoicesQuery, whose column set depends on the same settings and on
        /// exportOpenOnly.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            ReadAccountClient(reader, properties);
            // A missing or NULL column counts as false, as do the other ReadBoolean calls below.
            var isCreditNote = reader.ReadBoolean("IsCreditNote") ?? false;

            // The open-only query selects 1 AS ExportOpenOnly and has no CreditedInvoiceRemainder
            // or CreditedInvoiceDueDate columns, so the reads below must stay inside this guard.
            if (!(reader.ReadBoolean("ExportOpenOnly") ?? false))
            {
                // A credit note is judged by the credited bill (the ci join), not by its own
                // remainder or due date.
                var invoiceRemainder = isCreditNote
                                           ? reader.ReadDecimal("CreditedInvoiceRemainder")
                                           : invoice.Remainder;
                var invoiceDueDate = isCreditNote
                                    ? ReadDate(reader, "CreditedInvoiceDueDate")
                                    : invoice.DateDue;

                // decimal? compared with 0 is false for null. A missing remainder therefore skips
                // this branch and only the due-date rule can set CashInvoice. Example: a credited
                // bill whose receivable entries sum to 0 marks the credit note as cash.
                if (invoiceRemainder == 0)
                {
                    invoice.CashInvoice = true;
                }
                else if (!invoiceDueDate.HasValue)
                {
                    invoice.CashInvoice = true;
                }
            }
            if (Settings.GetCashSales)
            {
                // IsReceipt is 1 when the bill has no col_InvoiceNo. The column is selected only
                // when GetCashSales is set, which matches this guard.
                if ((reader.ReadBoolean("IsReceipt") ?? false))
                {
                    invoice.CashInvoice = true;
                }
                // Stored as text. A NULL Amount (possible under the LEFT OUTER join used for cash
                // sales) gives a null property value.
                properties.Add("ProfVet.InvoiceAmount", reader.ReadDecimal("Amount")?.ToString());
            }

            var numberPrefix = reader.ReadString("InvoiceNumberPrefix");
            var invoiceYear = reader.ReadString("InvoiceYear");
            var invoiceNumberCounter = reader.ReadString("InvoiceNumberCounter");
            // Added only when all three parts are present. Example: prefix "P", year "Y", counter
            // "117" gives "P-Y-117".
            if (numberPrefix.IsNotNullOrEmpty() && invoiceYear.IsNotNullOrEmpty() && invoiceNumberCounter.IsNotNullOrEmpty())
            {
                var formattedNumber = $"{numberPrefix}-{invoiceYear}-{invoiceNumberCounter}";

                properties.Add("FormattedNumber", formattedNumber);
            }

            var birthdate = ReadDate(reader, "BirthDate");
            // The property is added even when BirthDate is NULL, with a null value.
            properties.Add("Debtor.BirthDate", birthdate?.ToShortDateString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Shared by invoice rows and payment rows. Both queries select AccountClientName,
        /// AccountClientInvoiceName and AccountClientId.
        /// </summary>
        private void ReadAccountClient(IDataReader reader, List<InvoiceProperty> properties)
        {
            var accountClientName = reader.ReadString("AccountClientName");
            var accountClientInvoiceName = reader.ReadString("AccountClientInvoiceName");
            _accountClients[reader.ReadInt("AccountClientId")] = $"{accountClientName} ({accountClientInvoiceName})";
            properties.Add("AccountClientName", accountClientName);
            properties.Add("AccountInvoiceClientName", accountClientInvoiceName);
        }

        /// <summary>
        /// Properties is an array, so it is copied to a list, extended, and written back. A null
        /// array starts an empty list.
        /// </summary>
        protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
        {
            var invoice = base.GetPayment(reader, debtor);
            var properties = invoice.Properties?.ToList() ?? new List<InvoiceProperty>();
            ReadAccountClient(reader, properties);
            invoice.Properties = properties.ToArray();
            return invoice;
        }

        /// <summary>
        /// Fails the whole fetch when rows from more than one account client were read. The message
        /// lists each as "id Name (InvoiceName)". Setting AccountClientId adds an ac.col_ID filter
        /// to both the invoice and payment queries, which limits what gets recorded.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            var invoices = base.FetchInvoiceRanges(ranges, exportOpenOnly);
            if (_accountClients.Count > 1)
            {
                throw new Exception("More than one accounting client was detected. Specify AccountClientId for one of them. " + Environment.NewLine + string.Join(Environment.NewLine, _accountClients.Select(c => c.Key + " " + c.Value)));
            }
            return invoices;
        }

        /// <summary>
        /// The steps run in order. With cash sales, Amount is first set to the raw line sum. Cash
        /// payments are attached next. When not open-only and lines are wanted, Net, VAT and Amount
        /// are recomputed and Amount is passed through RoundTotal, replacing the earlier sum.
        /// </summary>
        protected override IReadOnlyCollection<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly, IDbConnection connection, IDbTransaction transaction)
        {
            var invoices = base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);

            if (Settings.GetCashSales)
            {
                foreach (var invoice in invoices)
                {
                    if (invoice.Lines == null) throw new Exception("Lines should be specified when getting cash sales");
                    // A line with a null Amount counts as 0. For example, lines of 40 and null
                    // give 40.
                    invoice.Amount = invoice.Lines.Sum(l => l.Amount ?? 0);
                }
            }

            if (Settings.GetCashPayments)
            {
                GetCashPayments(invoices, connection, transaction);
            }

            if (!exportOpenOnly && GetInvoiceLines)
            {
                foreach (var invoice in invoices)
                {
                    // Lines come only from CreateSelectInvoiceLinesCommand, which returns null
                    // unless GetInvoiceLines holds.
                    if (invoice.Lines == null) throw new Exception("Lines was null on " + invoice.GetName());
                    invoice.NetAmount = invoice.Lines.Sum(l => l.NetAmount);
                    invoice.VatAmount = invoice.Lines.Sum(l => l.VatAmount);
                    invoice.Amount = RoundTotal(invoice.Lines.Sum(l => l.Amount ?? 0));
                }
            }

            return invoices;
        }

        /// <summary>
        /// Runs one query per batch of invoices and sets CashPayments only on invoices that have at
        /// least one returned row. Other invoices keep whatever CashPayments they had.
        /// </summary>
        private void GetCashPayments([NotNull] IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction)
        {
            if (invoices == null)
            {
                throw new ArgumentNullException(nameof(invoices));
            }

            // Batches of 50 keep each IN list short. For example, 120 invoices give three queries
            // with 50, 50 and 20 ids.
            foreach (var invoicesChunk in invoices.Chunk(50))
            {

                var selectCommand = connection.CreateCommand();
                selectCommand.Transaction = transaction;
                // Ids are converted with ToInt32 and written straight into the IN list. The
                // database and owner names are bracket-escaped inside the builder.
                selectCommand.CommandText = GetCashPaymentsForInvoicesQuery(invoicesChunk.Select(v => v.SourceEntryId.ToInt32()), connection.Database, Settings.ObjectOwner);
                try
                {
                    using (var payReader = selectCommand.ExecuteReader())
                    {
                        var cashPayments = new List<(decimal Amount, string SourceEntryId, string AccountNumber, string PaymentMethodName)>();
                        while (payReader.Read())
                        {
                            // SourceEntryId and Amount are required. A NULL throws, and the catch
                            // below wraps it together with the query text.
                            var sourceEntryId = payReader.ReadString("SourceEntryId") ?? throw new Exception("Failed to read SourceEntryId");
                            var amount = payReader.ReadDecimal("Amount") ?? throw new Exception("Failed to read Amount");
                            cashPayments.Add((amount, sourceEntryId, payReader.ReadString("AccountNumber"), payReader.ReadString("PaymentMethodName")));
                        }

                        // The anonymous key has one member, so this groups by SourceEntryId alone.
                        foreach (var paymentGroup in cashPayments.GroupBy(p => new { p.SourceEntryId }))
                        {

                            // Single throws if no invoice, or more than one, in this batch has the
                            // id. Such an exception is also wrapped by the catch below.
                            var invoice = invoicesChunk.Single(v => v.SourceEntryId == paymentGroup.Key.SourceEntryId);
                            var payments = new List<CashPayment>();
                            // Zero amounts are dropped. A group that contains only zeros leaves
                            // the invoice with an empty array, not null.
                            foreach (var item in paymentGroup.Where(p => p.Amount != 0))
                            {
                                payments.Add(new CashPayment
                                {
                                    LedgerType = LedgerType.Invoice,
                                    Amount = item.Amount,
                                    AccountNumber = item.AccountNumber,
                                    PaymentMethodName = item.PaymentMethodName,
                                    PaymentMethodCode = item.PaymentMethodName,
                                });
                            }
                            invoice.CashPayments = payments.ToArray();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in executing, reading or matching is rethrown with the full SQL
                    // text and the original exception as InnerException.
                    throw new Exception($"Failed to execute the following query{Environment.NewLine}{selectCommand.CommandText}", ex);
                }
            }
        }

        /// <summary>
        /// Static and parameter-driven, so it can be built without a connection. Doubling "]" keeps
        /// each name inside its brackets: a database named a]b becomes [a]]b]. The amount is
        /// positive for debit entries (col_DebitCreditEnumID = 1) and negated otherwise. Style 112
        /// turns both dates into yyyymmdd text, so only entries dated on or before the bill's
        /// accounting day match, whatever their time of day. The card name is used as the method
        /// name when a card is linked; otherwise col_Event is used.
        /// </summary>
        [return: NotNull]
        public static string GetCashPaymentsForInvoicesQuery([NotNull] IEnumerable<int> sourceEntryIds, [NotNull] string database, [NotNull] string objectOwner)
        {
            if (sourceEntryIds == null)
            {
                throw new ArgumentNullException(nameof(sourceEntryIds));
            }
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }
            if (objectOwner == null)
            {
                throw new ArgumentNullException(nameof(objectOwner));
            }
            database = database.Replace("]", "]]");
            objectOwner = objectOwner.Replace("]", "]]");
            var cashPaymentAccountKeys = new[] { AccountKey.Kredittkortfordring, AccountKey.Kasse, AccountKey.Forskuddsbetaling };
            var query1 = $@"SELECT
                            (CASE WHEN sub.col_DebitCreditEnumID = 1 THEN sub.col_Amount ELSE -sub.col_Amount END) Amount,
                            sub.col_BillID SourceEntryId, 
                            sub.col_AccountNo AS AccountNumber, 
                            ISNULL(card.col_CardName, sub.col_Event) PaymentMethodName 
                        FROM [{database}].[{objectOwner}].tbl_BillSub sub
                        INNER JOIN [{database}].[{objectOwner}].tbl_Bill b ON b.col_ID = sub.col_BillID 
                        LEFT OUTER JOIN [{database}].[{objectOwner}].tbl_CreditCard card ON card.col_ID = sub.col_CardID
                        WHERE CONVERT(varchar(8), sub.col_RDate, 112) <= CONVERT(varchar(8), b.col_AccountingDate, 112) AND sub.col_AccountKeyEnumID IN ({cashPaymentAccountKeys.Select(t => (int)t).Implode(",")}) AND b.col_ID IN ({string.Join(",", sourceEntryIds)})";
            return query1;
        }

        /// <summary>
        /// A negative Amount clears Remainder, leaving it null rather than a value.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            if (invoice.Amount < 0) invoice.Remainder = null;
            return invoice;
        }

        /// <summary>
        /// Builds the text with the static builder and binds it to the caller's connection and
        /// transaction.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var query = CreateSelectPaymentsCommandQuery(Settings, range);
            var selectCommand = connection.CreateCommand();
            selectCommand.Transaction = transaction;
            selectCommand.CommandText = query;
            return selectCommand;
        }

        /// <summary>
        /// Returns one row per bill entry posted to the Bank, Kredittkortfordring, Kasse or
        /// Forskuddsbetaling keys on bills without a discard reason. Table names are unqualified
        /// here, unlike the cash-payments query, so they resolve in the connection's current
        /// database. CashInvoice is 1 only for Kasse entries. Email is the first contact containing
        /// "@", and CellPhone is the first SMS-enabled contact without one.
        /// </summary>
        public static string CreateSelectPaymentsCommandQuery([NotNull] ProfvetSettings settings, [NotNull] Range range)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }
            // The second tuple element is the prefixed number, so InvoiceNumber is InvoicePrefix
            // plus invoice number when col_InvoiceNo is set, and BillPrefix plus bill number
            // otherwise. The first element is not used in this query.
            var (invoiceNumberPartForFiltering, invoiceNumberParts) = GetInvoiceNumberQueryParts("b", settings.InvoiceNumberLength, true);

            var query = new StringBuilder();
            query.AppendLine("SELECT");
            if (settings.MaximumRows.HasValue) query.AppendLine($"TOP {settings.MaximumRows}");
            query.AppendLine($@"sub.col_ID PaymentNumber,
    {invoiceNumberParts} AS InvoiceNumber,
	CASE WHEN b.col_InvoiceNo IS NOT NULL THEN b.col_InvoicePrefix ELSE b.col_BillPrefix END AS InvoiceNumberPrefix,
	CASE WHEN b.col_InvoiceNo IS NOT NULL THEN b.col_InvoiceYear ELSE b.col_BillYear END AS InvoiceYear,
	sub.col_AccountName AccountName,
	sub.col_AccountNo SalesAccount,
	(CASE WHEN sub.col_DebitCreditEnumID = 1 THEN sub.col_Amount ELSE -sub.col_Amount END) AS Amount,
	sub.col_Text [Text],
	sub.col_RDate PaymentDate,
    c.col_CustomerNumber CustomerNumber, 
    c.col_Customer Name, 
    c.col_OrgNumber OrganisationNumber,
    c.col_Address Address1, 
    zip.col_City City,
    zip.col_ZipCode ZipCode, 
    email.col_ContactValue Email, 
    sms.col_ContactValue CellPhone,
    ac.col_InvoiceName AccountClientInvoiceName, 
    ac.col_Name AccountClientName, 
    ac.col_ID AccountClientId, 
    IIF(sub.col_AccountKeyEnumID = {(int)AccountKey.Kasse}, 1, 0) CashInvoice,
    ev.col_ID PaymentMethodCode,
    evt.col_EnumText PaymentMethod
FROM tbl_Billsub sub
INNER JOIN tbl_Bill b on b.col_ID = sub.col_BillID
INNER JOIN tbl_AccountClient ac ON ac.col_ID = b.col_AccountClientID
LEFT OUTER JOIN tbl_Customer c ON b.col_CustomerID = c.col_ID
INNER JOIN tbl_EnumValue ev ON ev.col_ID = sub.col_AccountKeyEnumID AND ev.col_EnumType = 'AccountKey'
INNER JOIN tbl_EnumValueTranslation evt ON ev.col_ID = evt.col_RefEnumValueID AND evt.col_Languagecode = 'en'
LEFT OUTER JOIN tbl_ContactCustomer email ON email.col_ID = (SELECT top 1 col_ID FROM tbl_ContactCustomer em WHERE em.col_CustomerID = b.col_CustomerID AND col_ContactValue like '%@%')
LEFT OUTER JOIN tbl_ContactCustomer sms ON sms.col_ID = (SELECT top 1 col_ID FROM tbl_ContactCustomer sm WHERE sm.col_CustomerID = b.col_CustomerID AND NOT col_ContactValue like '%@%' AND sm.col_IsUsingSMS = 1)
LEFT OUTER JOIN tbl_ZipCode zip ON zip.col_ID = c.col_ZipCodeID
WHERE sub.col_AccountKeyEnumID IN (
		{(int)AccountKey.Bank},
		{(int)AccountKey.Kredittkortfordring},
		{(int)AccountKey.Kasse},
		{(int)AccountKey.Forskuddsbetaling}
		)
	    AND b.col_InvoiceDiscardedReason IS NULL
");

            // This is a strict "greater than", while the invoice query uses ">=" on the accounting
            // date. The custom format puts "-" in as a literal.
            if (settings.StartDate.HasValue)
                query.AppendLine($" AND sub.col_RDate > '{settings.StartDate:yyyy-MM-dd}'");

            if (settings.AccountClientId != null)
            {
                query.AppendLine($" AND ac.col_ID = {settings.AccountClientId}");
            }

            // The filter is inserted as is, in parentheses, so it can refer to the aliases sub, b,
            // ac, c, ev, evt, email, sms and zip.
            if (settings.SqlFilter.IsNotNullOrEmpty()) query.AppendLine(" AND (" + settings.SqlFilter + ")");
            // Range bounds apply to the entry id (PaymentNumber) and are inclusive, not to the
            // invoice number.
            if (range.From != null)
            {
                query.AppendLine($" AND sub.col_ID >= {range.From.Value}");
            }
            if (range.To != null)
            {
                query.AppendLine($" AND sub.col_ID <= {range.To.Value}");
            }
            return query.ToString();
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            var query = CreateSelectInvoicesQuery(exportOpenOnly, range);
            var selectCommand = connection.CreateCommand();
            selectCommand.Transaction = transaction;
            selectCommand.CommandText = query;
            return selectCommand;
        }

        /// <summary>
        /// Which columns appear depends on exportOpenOnly and the settings, and OnInvoiceRead reads
        /// them by alias. When changing a column here, check that reader too. sub.Amount is the
        /// signed sum of Kundefordring entries, and Remainder comes either from col_AmountUnpaid
        /// (open-only) or from the remaindersub join.
        /// </summary>
        public string CreateSelectInvoicesQuery(bool exportOpenOnly, Range range)
        {
            // The first element is the unprefixed number used in range filters, and the second is
            // the prefixed number selected as a column. Example with the default length 4: invoice
            // number 57, a year ending in 31 and prefix "A" give "310057" for filtering and
            // "A310057" as InvoiceNumber.
            var (invoiceNumberPartForFiltering, invoiceNumberParts) = GetInvoiceNumberQueryParts("i", Settings.InvoiceNumberLength, Settings.GetCashSales);
            var (creditInvoiceNumberPartForFiltering, creditInvoiceNumberParts) = GetInvoiceNumberQueryParts("ci", Settings.InvoiceNumberLength, Settings.GetCashSales);

            var select = "SELECT ";

            if (Settings.MaximumRows != null)
            {
                select += $"TOP {Settings.MaximumRows} ";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                select += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                select += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                select += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            }

            if (exportOpenOnly)
            {
                // Open-only mode takes the stored unpaid amount, so the remainder joins are still
                // added but none of their columns are selected.
                select += "i.col_AmountUnpaid Remainder, 1 as ExportOpenOnly, ";
            }
            else
            {
                // CreditedInvoiceRemainder and CreditedInvoiceDueDate are NULL for bills without a
                // credited bill, because ci is a LEFT OUTER join.
                select += "remaindersub.Amount Remainder, remaindersub_ci.Amount CreditedInvoiceRemainder, "
                    + "ci.col_InvoiceDueDate AS CreditedInvoiceDueDate, 0 AS ExportOpenOnly, ";
            }
            if (Settings.GetPersonNumber)
            {
                select += "c.col_PersonalNumber PersonNumber, ";
            }

            if (Settings.GetCashSales)
            {
                select += "CASE WHEN i.col_InvoiceNo IS NULL THEN 1 ELSE 0 END AS IsReceipt, ";
            }

            select += $@"{invoiceNumberParts} AS InvoiceNumber, 
            CASE WHEN i.col_InvoiceNo IS NOT NULL THEN i.col_InvoicePrefix ELSE i.col_BillPrefix END AS InvoiceNumberPrefix,
            CASE WHEN i.col_InvoiceNo IS NOT NULL THEN i.col_InvoiceYear ELSE i.col_BillYear END AS InvoiceYear,
            CASE WHEN i.col_InvoiceNo IS NOT NULL THEN i.col_InvoiceNo ELSE i.col_BillNo END AS InvoiceNumberCounter,
            CASE WHEN {"ISNULL(j.col_IsInsuranceBill,0) = 0 and j.col_RefBillID is not null".Replace("j.", "i.")} THEN 1 ELSE 0 END AS IsCreditNote, 
            i.col_ID SourceEntryId, 
            i.col_AccountingDate InvoiceDate,
            i.col_InvoiceDueDate DueDate,
            i.col_InvoiceKID Kid,
            c.col_CustomerNumber CustomerNumber, 
            c.col_Customer Name, 
            c.col_OrgNumber OrganisationNumber,
            c.col_Address Address1, 
            zip.col_City City,
            zip.col_ZipCode ZipCode, 
            c.col_BirthDate BirthDate, 
            ac.col_InvoiceName AccountClientInvoiceName, 
            ac.col_Name AccountClientName, 
            ac.col_ID AccountClientId, 
            sub.Amount,
            {creditInvoiceNumberParts} AS CreditInvoiceNumber, 
            CASE WHEN ci.col_InvoiceInfo = '#CASHINVOICE#' OR (ci.col_ID IS NOT NULL AND ci.col_InvoiceNo IS NULL) THEN 1 ELSE NULL END AS CashInvoice,
            email.col_ContactValue Email, 
            sms.col_ContactValue CellPhone
            FROM tbl_Bill i
            INNER JOIN tbl_Customer c ON i.col_CustomerID = c.col_ID
            INNER JOIN tbl_AccountClient ac ON ac.col_ID = i.col_AccountClientID
            LEFT OUTER JOIN tbl_ContactCustomer email ON email.col_ID = (SELECT top 1 col_ID FROM tbl_ContactCustomer em WHERE em.col_CustomerID = i.col_CustomerID AND col_ContactValue like '%@%')
            LEFT OUTER JOIN tbl_ContactCustomer sms ON sms.col_ID = (SELECT top 1 col_ID FROM tbl_ContactCustomer sm WHERE sm.col_CustomerID = i.col_CustomerID AND NOT col_ContactValue like '%@%' AND sm.col_IsUsingSMS = 1)
            LEFT OUTER JOIN tbl_ZipCode zip ON zip.col_ID = c.col_ZipCodeID 
            LEFT OUTER JOIN tbl_Bill ci ON ISNULL(i.col_IsInsuranceBill,0) = 0 AND i.col_RefBillID = ci.col_ID {Environment.NewLine}";
            // With cash sales, bills with no matching receivable entries are kept, with a NULL
            // Amount. Otherwise the INNER join drops them.
            if (Settings.GetCashSales)
            {
                select += "LEFT OUTER";
            }
            else
            {
                select += "INNER";
            }

            select += " JOIN (SELECT SUM(CASE WHEN col_DebitCreditEnumID = 1 THEN col_Amount ELSE -col_Amount END) AS Amount, col_BillID " +
                      $"FROM tbl_BillSub s INNER JOIN tbl_Bill j ON j.col_ID = s.col_BillID " +
                      $"WHERE col_AccountKeyEnumID = {(int)AccountKey.Kundefordring} AND (((ISNULL(j.col_IsInsuranceBill,0) = 0 and j.col_RefBillID is not null) AND col_Event IN ('Kundefordring','Ettergitte kundefordringer, kreditnota')) OR (NOT (ISNULL(j.col_IsInsuranceBill,0) = 0 and j.col_RefBillID is not null) AND col_Event = 'Fakturabeløp')) " +
                      $"GROUP BY col_BillID) AS sub ON sub.col_BillID = i.col_ID {Environment.NewLine}";

            // Both joins are always added, for the bill itself and for the bill it credits,
            // because the non-open-only select reads remaindersub.Amount and
            // remaindersub_ci.Amount.
            select += GetRemainderSubQuery("remaindersub", "i") + Environment.NewLine;
            select += GetRemainderSubQuery("remaindersub_ci", "ci") + Environment.NewLine;

            // "1=1" lets every later condition start with AND.
            select += "WHERE 1=1 ";
            // Bills without an invoice number (receipts) are kept only when cash sales are wanted
            // and the mode is not open-only.
            if (exportOpenOnly || !Settings.GetCashSales)
            {
                select += " AND i.col_InvoiceNo <> '' AND NOT i.col_InvoiceNo IS NULL ";
            }
            select += " AND i.col_InvoiceDiscardedReason IS NULL" + Environment.NewLine;

            if (Settings.AccountClientId != null)
            {
                select += @" AND ac.col_ID = " + Settings.AccountClientId.Value;
            }

            if (exportOpenOnly)
            {
                select += " and i.col_AmountUnpaid <> 0";
            }
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                select += " and (" + Settings.SqlFilter + ")";
            }
            if (Settings.StartDate != null)
            {
                // The invariant culture makes "/" a literal slash; under other cultures the date
                // separator could change.
                select += $" AND i.col_AccountingDate >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";
            }
            else
            {
                // Without a start date, bills that have no accounting date are left out.
                select += @" AND i.col_AccountingDate IS NOT NULL ";
            }

            if (range.From != null || range.To != null)
            {
                if (!string.IsNullOrEmpty(range.NumberFormat))
                {
                    if (!Settings.GetCashSales)
                    {
                        // The prefix comes from the range's NumberFormat and has its single quotes
                        // doubled. With cash sales, ISNULL falls back to the bill prefix for
                        // receipts.
                        select += " and i.col_InvoicePrefix = '" + range.NumberFormat.FormatString(string.Empty).Replace("'", "''") + "'";
                    }
                    else
                    {
                        select += " and ISNULL(i.col_InvoicePrefix,i.col_BillPrefix) = '" + range.NumberFormat.FormatString(string.Empty).Replace("'", "''") + "'";
                    }
                }
                if (range.From != null)
                {
                    // The filter expression is nvarchar and the bound is a number, so SQL Server
                    // converts the text to a number before comparing. From 310001 to 319999 keeps
                    // "310057". A bill with no col_InvoiceNo makes the expression NULL, so it
                    // drops out whenever a bound is set.
                    select += " and " + invoiceNumberPartForFiltering + " >= " + range.From.Value.ToString();
                }

                if (range.To != null)
                {
                    select += " and " + invoiceNumberPartForFiltering + " <= " + range.To.Value.ToString();
                }
            }

            return select;
        }

        /// <summary>
        /// Casting a member to int gives the id that the queries compare with col_AccountKeyEnumID.
        /// </summary>
        private enum AccountKey
        {
            Kundefordring = 18,
            Kredittkortfordring = 19,
            TapPåKundefordring = 23,
            Bank = 24,
            Honorar = 20,
            RenterOgPurregebyr = 22,
            Salg = 96,
            Forsikringsoppgjør = 453,
            Forskuddsbetaling = 454,
            Medisin = 21,
            UtgåendeMva = 108,
            Øreavrunding = 112,
            Fakturagebyr = 158,
            Utstyr = 97,
            Kasse = 17
        }

        /// <summary>
        /// Sums the signed Kundefordring entries per bill, dated on or before that bill's
        /// accounting day (yyyymmdd text comparison), and joins the sum under the given alias to
        /// the given bill alias. Bills with no such entries get a NULL Amount.
        /// </summary>
        private static string GetRemainderSubQuery(string subQueryName, string invoiceTableName)
        {
            return $@"LEFT OUTER JOIN (SELECT SUM(CASE WHEN col_DebitCreditEnumID = 1 THEN col_Amount ELSE -col_Amount END) AS Amount, col_BillID 
                   FROM tbl_BillSub s INNER JOIN tbl_Bill j ON j.col_ID = s.col_BillID 
                   WHERE col_AccountKeyEnumID = {(int)AccountKey.Kundefordring}
                   AND CONVERT(varchar(8), s.col_RDate, 112) <= CONVERT(varchar(8), j.col_AccountingDate, 112) 
                   GROUP BY col_BillID) AS {subQueryName} ON {subQueryName}.col_BillID = {invoiceTableName}.col_ID ";
        }

        /// <summary>
        /// Pads the number with zeros to the given length (4 when null) and prefixes it with the
        /// last two characters of the year. With getCashSales, both parts switch to the bill year,
        /// number and prefix when col_InvoiceNo is NULL. The first part is always built from the
        /// invoice columns only. The returned tuple is (unprefixed, prefixed), and callers
        /// deconstruct it by position, not by the element names.
        /// </summary>
        private static (string invoiceNumberPartForFiltering, string invoiceNumberParts) GetInvoiceNumberQueryParts(string tableName, int? invoiceNumberLength, bool getCashSales)
        {
            var invoiceNumberLengthValue = invoiceNumberLength ?? 4;
            var maskChars = new string('0', invoiceNumberLengthValue);
            var invoiceNumberPartForFiltering = $"RIGHT(cast({tableName}.col_InvoiceYear as nvarchar),2) + RIGHT('{maskChars}' + cast({tableName}.col_InvoiceNo as nvarchar), {invoiceNumberLengthValue}) ";
            var billNumberPartForFiltering = $"RIGHT(cast({tableName}.col_BillYear as nvarchar),2) + RIGHT('{maskChars}' + cast({tableName}.col_BillNo as nvarchar), {invoiceNumberLengthValue}) ";
            string invoiceNumberParts;
            string billNumberParts;
            if (!getCashSales)
            {
                invoiceNumberParts = invoiceNumberPartForFiltering;
                billNumberParts = tableName + ".col_InvoicePrefix + " + invoiceNumberParts;
            }
            else
            {
                invoiceNumberParts = "CASE WHEN " + tableName + ".col_InvoiceNo IS NOT NULL THEN " + invoiceNumberPartForFiltering + "ELSE " + billNumberPartForFiltering + "END";
                billNumberParts = "CASE WHEN " + tableName + ".col_InvoiceNo IS NOT NULL THEN " + tableName + ".col_InvoicePrefix + " + invoiceNumberPartForFiltering + "ELSE " + tableName + ".col_BillPrefix + " + billNumberPartForFiltering + "END";
            }

            return (invoiceNumberParts, billNumberParts);
        }

        /// <summary>
        /// Matches on the integer id selected as InvoiceSourceEntryId. Single throws when no
        /// invoice, or more than one, has that id.
        /// </summary>
        protected override Invoice FindInvoiceByLine(IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
        {
            var sourceEntryId = invoiceLineReader.ReadInt("InvoiceSourceEntryId");
            return invoices.Single(i => i.SourceEntryId.ToInt32() == sourceEntryId);
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var line = base.GetInvoiceLine(reader);
            // VatPercentage is a percentage, and a NULL counts as 0. Example: NetAmount 100 at 25
            // gives VatAmount 25 and Amount 125.
            var vatRate = (reader.ReadDecimal("VatPercentage") ?? 0m) / 100;

            line.VatAmount = line.NetAmount * vatRate;
            line.Amount = line.NetAmount + line.VatAmount;
            // A zero quantity on a nonzero line becomes 1, or -1 when the Amount is negative (for
            // example -125 gives -1), so the quantity follows the amount's sign.
            if (line.Quantity == 0 && line.Amount != 0)
            {
                line.Quantity = line.Amount < 0 ? -1 : 1;
            }

            return line;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            // Returns no command when neither invoice lines nor cash sales are requested.
            if (!GetInvoiceLines)
                return null;

            var selectCommand = connection.CreateCommand();
            selectCommand.Transaction = transaction;
            var query = CreateSelectInvoiceLinesQuery(invoices.Select(i => i.SourceEntryId.ToInt32()));

            selectCommand.CommandText = query;
            return selectCommand;
        }

        /// <summary>
        /// NetAmount has the opposite sign to the payment queries: debit entries become negative
        /// and credit entries positive. Receivable, bank, card and cash keys are excluded, and so
        /// is Forskuddsbetaling unless cash payments are requested. Entries with the two listed
        /// payment events are always excluded.
        /// </summary>
        public string CreateSelectInvoiceLinesQuery(IEnumerable<int> invoiceIds)
        {
            var excludedAccountKeys = new List<AccountKey>()
                {
                    AccountKey.Kundefordring,
                    AccountKey.Bank,
                    AccountKey.Kredittkortfordring,
                    AccountKey.Kasse,
                };
            if (!Settings.GetCashPayments)
            {
                excludedAccountKeys.Add(AccountKey.Forskuddsbetaling);
            }
            return
                $"SELECT sub.col_BillID InvoiceSourceEntryId, col_AccountName AccountName, col_AccountNo SalesAccount, (CASE WHEN col_DebitCreditEnumID = 1 THEN -col_Amount ELSE col_Amount END) AS NetAmount, col_TaxRate VatPercentage, col_Text Text, col_Number Quantity, col_RDate Date, col_DiscountPercent DiscountPercentage FROM tbl_Billsub sub WHERE sub.col_BillId IN ({string.Join(", ", invoiceIds)}) AND NOT col_AccountKeyEnumID IN ({string.Join(",", excludedAccountKeys.Select(e => (int)e))}) AND NOT col_Event IN ('Betaling, kort','Betaling, kontanter')";
        }

    }
}
