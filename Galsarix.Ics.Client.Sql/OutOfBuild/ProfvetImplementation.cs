/*
 * Reads invoices from a schema that uses T-SQL functions (ISNULL, CONVERT, RIGHT), taking
 * receivable amounts and remainders from signed sums of tbl_BillSub rows for account key
 * Kundefordring (18). OnInvoiceRead runs per row and records the row's accounting client in
 * _accountClients. FetchInvoiceRanges checks that map after the base fetch returns and throws when
 * it holds more than one client. Rows read outside open-only export with a zero remainder become
 * cash invoices, and invoices with negative amounts get no remainder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using VT = Galsarix.Ics.Library.VoucherType;

namespace Galsarix.Ics.Client.Sql
{
    public class ProfvetImplementation : SqlImplementationBase<ProfvetSettings>
    {
        /// <summary>
        /// Maps AccountClientId to "Name (InvoiceName)". Because it is keyed by id, many rows from
        /// the same client collapse into one entry, so a count above one means rows from different
        /// clients were read.
        /// </summary>
        readonly Dictionary<int, string> _accountClients = new Dictionary<int, string>();

        public ProfvetImplementation(ProfvetSettings settings) : base(settings)
        {
        }

        /// <summary>
        /// Values match tbl_BillSub.col_AccountKeyEnumID; the query here uses only Kundefordring
        /// (18).
        /// </summary>
        enum AccountKey
        {
            Kasse = 17,
            Kundefordring = 18,
            Kredittkortfordring = 19,
            KostnadVedInkassoinnkreving = 20,
            Honorar = 20,
            Medisin = 21,
            RenterOgPurregebyr = 22,
            TapPåKundefordring = 23,
            Bank = 24,
            Salg = 96,
            Fakturagebyr = 158,
            Forsikringsoppgjør = 453,
            Utstyr = 97,
            UtgåendeMva = 108,
            Øreavrunding = 112
        }

        /// <summary>
        /// Besides recording the accounting client, marks cash invoices. The ExportOpenOnly column
        /// is 1 or 0 from the query, and a null value counts as false. When it is 0 and the
        /// remainder is exactly 0, the invoice becomes a cash invoice. A null remainder (no
        /// remaindersub rows) leaves the invoice unchanged.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, IList<InvoiceProperty> properties, Range range)
        {
            var accountClientName = ReadString(reader, "AccountClientName");
            var accountInvoiceClientName = ReadString(reader, "AccountClientInvoiceName");
            _accountClients[ReadInt(reader, "AccountClientId")] = accountClientName + " (" + accountInvoiceClientName + ")";
            properties.Add("AccountClientName", accountClientName);
            properties.Add("AccountInvoiceClientName", accountInvoiceClientName);

            // Hack: Profvet always creates a payment in full. If the invoice is fully paid, then the invoice is
            // actually a cash invoice.
            if (!ReadBoolean(reader, "ExportOpenOnly").GetValueOrDefault())
            {
                if (invoice.Remainder.HasValue)
                {
                    if (invoice.Remainder.Value == 0M)
                    {
                        invoice.CashInvoice = true;
                    }
                }
            }
        }

        /// <summary>
        /// The exception message lists one line per client, for example "3 Name (InvoiceName)", so
        /// the user can pick a value for AccountClientId.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            IEnumerable<IVoucher> result = base.FetchInvoiceRanges(ranges, exportOpenOnly);

            // Detect multiple accounting clients, and add them to the error message
            if (_accountClients.Count > 1)
            {
                throw new Exception("More than one accounting client was detected. Specify AccountClientId for one of them. " +
                    Environment.NewLine + string.Join(Environment.NewLine, _accountClients.Select(c => c.Key + " " + c.Value)));
            }

            return result;
        }

        /// <summary>
        /// Any invoice with an amount below zero has its remainder cleared to null, whatever the
        /// query returned for it.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            Invoice invoice = base.GetInvoice(reader, debtor, range);

            // Set remainder to null since original remainder is negative (credit note)
            if (invoice.Amount < 0M)
            {
                invoice.Remainder = null;
            }
            return invoice;
        }

        /// <summary>
        /// Any Version that IsNullOrDefault does not accept for "Sanimalis" is rejected before a
        /// command is created.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (!Settings.Version.IsNullOrDefault("Sanimalis", StringComparison.Ordinal)) throw new NotSupportedException(
                "Version " + Settings.Version + " is not supported");

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            // Each optional criterion becomes a 1/0 flag column (NoMonitoring, NoDebtorMonitoring,
            // CashInvoice). Each ends in a comma because the fixed column list follows.
            string sql = "SELECT ";
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                sql += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            }

            // In open-only mode Remainder is the bill's stored unpaid amount; otherwise it is the
            // dated remaindersub sum. ExportOpenOnly tells OnInvoiceRead which mode produced the
            // row.
            if (exportOpenOnly)
            {
                sql += "i.col_AmountUnpaid Remainder, 1 as ExportOpenOnly, ";
            }
            else
            {
                sql += "remaindersub.Amount Remainder, 0 AS ExportOpenOnly, ";
            }

            // InvoiceNumber is the prefix, then the last two digits of the year, then the number
            // left-padded to four digits. For example, prefix "A", a year ending in 19 and number
            // 7 give "A190007". Numbers above 9999 keep only their last four digits.
            sql += @"i.col_ID SourceEntryId, 
            i.col_InvoicePrefix + RIGHT(cast(i.col_InvoiceYear as nvarchar),2) + RIGHT('0000' + cast(i.col_InvoiceNo as nvarchar), 4) AS InvoiceNumber,
            i.col_AccountingDate InvoiceDate,
            i.col_InvoiceDueDate DueDate,
            i.col_InvoiceKID Kid,
            c.col_CustomerNumber CustomerNumber, 
            c.col_Customer Name, 
            c.col_OrgNumber OrganisationNumber,
            c.col_Address Address1, 
            zip.col_City City,
            zip.col_ZipCode ZipCode, 
            ac.col_InvoiceName AccountClientInvoiceName, 
            ac.col_Name AccountClientName, 
            ac.col_ID AccountClientId, 
            sub.Amount
            FROM tbl_Bill i
            INNER JOIN tbl_Customer c ON i.col_CustomerID = c.col_ID
            INNER JOIN tbl_AccountClient ac ON ac.col_ID = i.col_AccountClientID
            LEFT OUTER JOIN tbl_ZipCode zip ON zip.col_ID = c.col_ZipCodeID " + Environment.NewLine;
            const AccountKey accountKeyKundefordring = AccountKey.Kundefordring;
            // sub sums the Kundefordring rows per bill, with debit (enum 1) positive and others
            // negative; debit 500 and credit 200 give 300. Which col_Event values count depends on
            // whether the bill is a non-insurance bill with a reference bill. The inner join drops
            // bills that have no qualifying rows.
            sql += @"INNER JOIN (SELECT SUM(CASE WHEN col_DebitCreditEnumID = 1 THEN col_Amount ELSE -col_Amount END) AS Amount, col_BillID FROM tbl_BillSub s INNER JOIN tbl_Bill j ON j.col_ID = s.col_BillID WHERE col_AccountKeyEnumID = "
                + (int)accountKeyKundefordring + @" AND (((ISNULL(j.col_IsInsuranceBill,0) = 0 and j.col_RefBillID is not null) AND col_Event IN ('Kundefordring','Ettergitte kundefordringer, kreditnota')) OR (NOT (ISNULL(j.col_IsInsuranceBill,0) = 0 and j.col_RefBillID is not null) AND col_Event = 'Fakturabeløp')) GROUP BY col_BillID) AS sub ON sub.col_BillID = i.col_ID " + Environment.NewLine;

            // remaindersub uses the same signed sum but only over rows dated on or before the
            // bill's accounting date, with both dates compared as yyyymmdd text (style 112).
            // Because this join is a LEFT join, a bill with no such rows gets a null Remainder.
            sql += @"LEFT OUTER JOIN (SELECT SUM(CASE WHEN col_DebitCreditEnumID = 1 THEN col_Amount ELSE -col_Amount END) AS Amount, col_BillID FROM tbl_BillSub s INNER JOIN tbl_Bill j ON j.col_ID = s.col_BillID WHERE col_AccountKeyEnumID = "
                + (int)accountKeyKundefordring + @" AND CONVERT(varchar(8), s.col_RDate, 112) <= CONVERT(varchar(8), j.col_AccountingDate, 112) GROUP BY col_BillID) AS remaindersub ON remaindersub.col_BillID = i.col_ID " + Environment.NewLine;
            // Bills without an invoice number and discarded bills are excluded.
            sql += @"WHERE i.col_InvoiceNo <> '' AND NOT i.col_InvoiceNo IS NULL AND i.col_InvoiceDiscardedReason IS NULL" + Environment.NewLine;

            // Restricting to one accounting client keeps _accountClients at one entry, which
            // avoids the exception in FetchInvoiceRanges.
            if (Settings.AccountClientId != null)
            {
                sql += " AND ac.col_ID = " + Settings.AccountClientId.Value;
            }
            if (exportOpenOnly)
            {
                sql += " and i.col_AmountUnpaid <> 0";
            }
            if (!string.IsNullOrEmpty(((SqlSettings)Settings).SqlFilter))
            {
                sql += " and (" + ((SqlSettings)Settings).SqlFilter + ")";
            }
            if (Settings.StartDate != null)
            {
                // Invariant culture fixes the "/" separators whatever the current culture.
                sql += string.Format(" AND i.col_AccountingDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
            }
            // NumberFormat formatted with an empty string gives the prefix to match, with quotes
            // doubled. From and To are compared against the six-character year-plus-number part,
            // so 190001 selects from number 1 of the year ending in 19.
            if (range.From != null || range.To != null)
            {
                if (!string.IsNullOrEmpty(range.NumberFormat))
                {
                    sql += " and i.col_InvoicePrefix = '" + (range.NumberFormat.FormatString(string.Empty) ?? string.Empty).Replace("'", "''") + "'";
                }
                if (range.From != null)
                {
                    sql += " and RIGHT(cast(i.col_InvoiceYear as nvarchar),2) + RIGHT('0000' + cast(i.col_InvoiceNo as nvarchar), 4) >= " + range.From.Value;
                }
                if (range.To != null)
                {
                    sql += " and RIGHT(cast(i.col_InvoiceYear as nvarchar),2) + RIGHT('0000' + cast(i.col_InvoiceNo as nvarchar), 4) <= " + range.To.Value;
                }
            }

            command.CommandText = sql;
            return command;
        }
    }
}
