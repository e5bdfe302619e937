/*
 * Builds the SQL that reads invoices and invoice lines from InvoiceHeader, Customer and
 * InvoiceDetail tables, and refines totals once the lines are loaded. CreateSelectInvoicesCommand
 * passes the settings to the static FetchInvoicesQuery, which adds open-invoice joins, the custom
 * filter, the number range and the start date. CreateSelectInvoiceLinesCommand collects the
 * formatted numbers of the fetched invoices and has FetchInvoiceLinesQuery select their lines.
 * AddLinesToInvoice then fills any header totals left at zero or null from the summed lines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using System.Linq;
using System.Globalization;

namespace Galsarix.Ics.Client.Sql
{
	public class BestValueHipImplementation : SqlImplementationBase<BestValueHipSettings>
	{
		public BestValueHipImplementation(BestValueHipSettings settings)
			: base(settings)
		{
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (range == null) throw new ArgumentNullException(nameof(range));

			var cmd = connection.CreateCommand();
			cmd.Transaction = transaction;
			string query = FetchInvoicesQuery(Settings, exportOpenOnly, range);

			cmd.CommandText = query;
			return cmd;
		}

		[return: NotNull]
		public static string FetchInvoicesQuery([NotNull] BestValueHipSettings settings, bool exportOpenOnly, [NotNull] Range range)
		{
			if (settings == null) throw new ArgumentNullException(nameof(settings));
			if (range == null) throw new ArgumentNullException(nameof(range));

			string query = "SELECT";
			if (settings.MaximumRows.HasValue)
			{
				// TOP N goes straight after SELECT and before the column list, so it caps the
				// invoice rows returned.
				query += " TOP " + settings.MaximumRows.Value;
			}

			var openJoins = "";
			if (exportOpenOnly)
			{
				// Lines and payments are summed per header in derived tables, so each invoice
				// still yields one row. Outer joins keep invoices that have no lines or payments,
				// with nulls in these columns.
				openJoins = @"
LEFT OUTER JOIN (SELECT 
    SUM(l.netPayed) as NetAmount,
    SUM(l.mvaThisSale) as VatAmount,
    SUM(l.totalThisSale) as Amount,
    l.InvoiceHeaderId
FROM InvoiceDetail l
GROUP BY l.InvoiceHeaderId) lines ON lines.InvoiceHeaderId = i.InvoiceHeaderId

LEFT OUTER JOIN (SELECT 
    SUM(p.Amount) as PaidAmount, 
    p.InvoiceHeaderId
FROM InvoicePayment p
GROUP BY p.InvoiceHeaderId) payments ON payments.InvoiceHeaderId = i.InvoiceHeaderId
";
			}

			// In open mode, Amount is bankAmount unless it is zero, then the line total, then
			// bankAmount again. For example, bankAmount 0 with lines summing to 250 gives 250.
			// Remainder subtracts payments, with none counted as 0, so 250 - 100 gives 150.
			query += @"
    i.InvoiceDate InvoiceDate, 
    i.InvoiceNo InvoiceNumber, 
    i.DueDate DueDate, 
" + (exportOpenOnly ?
		@"
    COALESCE(NULLIF(i.bankAmount, 0), lines.Amount, i.bankAmount) Amount, 
    lines.NetAmount NetAmount,
    lines.VatAmount VatAmount,
    COALESCE(NULLIF(i.bankAmount, 0), lines.Amount, i.bankAmount) - ISNULL(payments.PaidAmount, 0) AS Remainder, 
" : "i.bankAmount Amount,") +
	@"
    i.YourRef Reference, 
    c.custKeyIn CustomerNumber, 
    RTRIM(LTRIM(ISNULL(c.custFirstName,'') + ' ' + ISNULL(c.custLastName,''))) Name, 
    c.custAdress1 Address1, 
    c.custAdress2 Address2, 
    c.custPostNr ZipCode, 
    c.custPostSted City, 
    c.custEmail Email, 
    c.custPhonePrivate PrivatePhone, 
    c.custPhoneAtWork Phone, 
    c.custMobPhone CellPhone, 
    c.custOrgNo OrganisationNumber,
    STR(i.InvoiceHeaderId) SourceEntryId
FROM InvoiceHeader i
INNER JOIN Customer c ON c.CustId = i.CustId
" + openJoins + @"
WHERE 1=1";

			if (exportOpenOnly)
			{
				query += " AND i.InvoiceStatus = 10";
			}

			if (!String.IsNullOrEmpty(settings.SqlFilter))
			{
				// The filter is inserted verbatim inside parentheses, so an OR within it cannot
				// widen the other conditions.
				query += " AND (" + settings.SqlFilter + ") ";
			}

			// Both range bounds are inclusive on InvoiceNo, and either one may be absent.
			if (range.From.HasValue)
			{
				query += " AND i.InvoiceNo >= " + range.From.Value;
			}
			if (range.To.HasValue)
			{
				query += " AND i.InvoiceNo <= " + range.To.Value;
			}
			if (settings.StartDate.HasValue)
			{
				// The invariant culture keeps the date literal in yyyy/MM/dd form whatever the
				// machine's locale.
				query += " AND i.InvoiceDate >= '" + settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "'";
			}

			return query;
		}

		[return: NotNull]
		protected override IDbCommand CreateSelectInvoiceLinesCommand([NotNull] IDbConnection connection, [NotNull] IDbTransaction transaction, [NotNull] Invoice[] invoices)
		{
			if (connection == null) throw new ArgumentNullException(nameof(connection));
			if (transaction == null) throw new ArgumentNullException(nameof(transaction));
			if (invoices == null) throw new ArgumentNullException(nameof(invoices));

			// When line fetching is off, no command is created and null is returned.
			if (!Settings.GetInvoiceLines)
			{
				return null;
			}

			var cmd = connection.CreateCommand();
			cmd.Transaction = transaction;

			// The lines query matches on the formatted invoice number, not on the header id.
			var invoiceNumbers = invoices
				.Select(i => i.NumberFormatted)
				.ToReadOnlyList();

			var query = FetchInvoiceLinesQuery(Settings, invoiceNumbers);

			cmd.CommandText = query;
			return cmd;
		}

		protected override void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
		{
			// Header totals are filled only after the base call. With Amount 0 and line amounts of
			// 100 and 50, Amount becomes 150, and lines with no amount count as 0. Amount is
			// checked for exactly zero, while the net and VAT totals are also filled when null.
			base.AddLinesToInvoice(lines, invoice);

			// bank amount can be zero when the invoice looks like this
			// i.niceAmount != i.expectedPayment and i.bankAmount is zero

			if (invoice.Amount == 0)
			{
				invoice.Amount = lines.Sum(l => l.Amount.GetValueOrDefault());
			}
			if (invoice.NetAmount.IsNullOrZero())
			{
				invoice.NetAmount = lines.Sum(l => l.NetAmount.GetValueOrDefault());
			}
			if (invoice.VatAmount.IsNullOrZero())
			{
				invoice.VatAmount = lines.Sum(l => l.VatAmount.GetValueOrDefault());
			}
		}

		public static string FetchInvoiceLinesQuery([NotNull] BestValueHipSettings settings, [NotNull]IReadOnlyList<string> invoiceNumbers)
		{
			if (settings == null) throw new ArgumentNullException(nameof(settings));
			if (invoiceNumbers == null) throw new ArgumentNullException(nameof(invoiceNumbers));

#pragma warning disable S1192 // String literals should not be duplicated

			// Each number is quoted, with its single quotes doubled, and joined with "', '" into
			// the IN list. Ordering by invoice number and then Linjenr keeps each invoice's lines
			// together and in order.
			return @"
SELECT 
    i.InvoiceNo InvoiceNumber, 
    STR(l.InvoiceDetailId) As SourceEntryId, 
    l.articleId ProductNumber, 
    l.noOfArticles Quantity, 
    l.usedPricePerUnit NetUnitPrice, 
    l.usedVatPercent VatPercentage, 
    l.totalThisSale Amount, 
    l.disCount DiscountAmount, 
    l.mvaThisSale VatAmount, 
    l.netPayed NetAmount, 
    RTRIM(LTRIM(ISNULL(l.work_produsent,'') + ' ' + ISNULL(l.work_articlename,''))) [Text] 
FROM InvoiceDetail l 
INNER JOIN InvoiceHeader i on i.InvoiceHeaderId = l.InvoiceHeaderId  
WHERE i.InvoiceNo IN ('" + invoiceNumbers.Select(n => n?.Replace("'", "''")).Implode("', '") + @"') 
ORDER BY i.InvoiceNo, l.Linjenr ";

#pragma warning restore S1192 // String literals should not be duplicated
		}
	}
}
