/*
 * Reads invoices, invoice lines and deposits from an order database by building T-SQL text from
 * settings, and writes payment status back into the same database. The base class drives reading:
 * OnInvoiceRead divides header amounts by an exchange factor and stores that factor as a property,
 * and FetchWcfInvoices later reads it back to scale the lines the same way. ReadInvoices merges
 * rows that share an invoice number, and FetchWcfInvoices inserts a zero-amount heading line above
 * each order's lines. DeliverVouchers deletes every payment row, inserts one row per still-open
 * invoice, and then recomputes every invoice's State.
 */
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace Galsarix.Ics.Client.Sql
{
	/// <summary>
	/// Specialises the SQL base class for an order-based schema in which one invoice number can
	/// span several Orders rows, all of OrderType 2.
	/// </summary>
	public class PcKasseImplementation : SqlImplementationBase<PcKasseSettings>
	{
		/// <summary>
		/// Used only by DeliverVouchers, to convert voucher remainders and invoice amounts into
		/// Settings.SystemCurrency.
		/// </summary>
		private readonly ICurrencyRateProvider _currencyRates;

		/// <summary>
		/// Set to true only while DeliverVouchers fetches invoices, so that
		/// CreateSelectInvoicesQuery leaves out the StartDate filter during that fetch.
		/// </summary>
		private bool _disableStartDate;

		/// <summary>
		/// DeliverVouchers rejects the whole batch if any voucher has a type outside this set.
		/// </summary>
		private readonly VoucherType[] _deliverVoucherTypes;

		public PcKasseImplementation(PcKasseSettings settings, ICurrencyRateProvider currencyRates) : base(settings)
		{
			_currencyRates = currencyRates ?? throw new ArgumentNullException("currencyRates");
			_deliverVoucherTypes = new VoucherType[] { VoucherType.Debit, VoucherType.Credit, VoucherType.InterestDebit, VoucherType.Interest };
		}

		/// <summary>
		/// Printed documents are only looked up for full exports that have a path format
		/// configured; the invoices are fetched as usual and then handed to
		/// FileInvoiceReader.GetPrintedDocuments together with that format.
		/// </summary>
		protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
		{
			if (exportOpenOnly || Settings.PrintedDocumentPathFormat.IsNullOrWhiteSpace())
			{
				return base.FetchInvoiceRanges(ranges, exportOpenOnly);
			}
			return FileInvoiceReader.GetPrintedDocuments(base.FetchInvoiceRanges(ranges, exportOpenOnly: false), Settings.PrintedDocumentPathFormat);
		}

		protected override bool VatRoundingPerLine => true;

		/// <summary>
		/// Post-processes each invoice's lines in two steps: it scales their amounts by the
		/// currency factor that OnInvoiceRead stored, then regroups them by order behind a heading
		/// line.
		/// </summary>
		protected override IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly)
		{
			foreach (Invoice item in base.FetchWcfInvoices(range, exportOpenOnly))
			{
				if (item.Lines != null)
				{
					// A missing or unparsable factor becomes 0, and the scaling step is skipped.
					// Example: a factor of 10 turns a line Amount of 500 into 50, which matches
					// the header that OnInvoiceRead already divided.
					decimal currencyFactor = (item.Properties.TryGet("PcKasseCurrencyFactor").ToDecimalNullable(CultureInfo.InvariantCulture) ?? default(decimal));
					if (currencyFactor != 0m)
					{
						foreach (InvoiceLine line in item.Lines)
						{
							line.Amount = line.Amount / currencyFactor;
							line.NetAmount = line.NetAmount / currencyFactor;
							line.VatAmount = line.VatAmount / currencyFactor;
						}
					}
					List<InvoiceLine> lines = new List<InvoiceLine>();
					// LINQ GroupBy keeps groups in the order in which each key first appears.
					// Lines of one order that are interleaved with other orders' lines are
					// therefore pulled together under that order's first position.
					foreach (var orderGroup in from l in item.Lines
						group l by new
						{
							OrderNumber = l.PropertiesDictionary.TryGet("OrderNumber"),
							OrderDate = l.PropertiesDictionary.TryGet("OrderDate").ParseDateNullable(CultureInfo.InvariantCulture, null)
						})
					{
						// Lines without a parseable OrderDate or without a non-empty OrderNumber
						// pass through unchanged, with no heading line.
						if (!orderGroup.Key.OrderDate.HasValue || !orderGroup.Key.OrderNumber.IsNotNullOrEmpty())
						{
							lines.AddRange(orderGroup);
							continue;
						}
						// The order-level values come from the Order.* properties that
						// GetInvoiceLine attached. Every line of one order carries the same
						// values, so the first line is enough.
						InvoiceLine invoiceLine = orderGroup.First();
						string ourReference = invoiceLine.Properties.TryGet("Order.OurReference");
						string yourReference = invoiceLine.Properties.TryGet("Order.YourReference");
						string projectNumber = invoiceLine.Properties.TryGet("Order.ProjectNumber");
						string projectName = invoiceLine.Properties.TryGet("Order.ProjectName");
						string projectDescription = invoiceLine.Properties.TryGet("Order.ProjectDescription");
						string orderReference = invoiceLine.Properties.TryGet("Order.Reference");
						// The heading line carries zero quantity and zero amounts, so invoice
						// totals are unchanged. It copies only the properties whose keys start
						// with "Order", which covers OrderNumber, OrderDate and the Order.* keys.
						lines.Add(new InvoiceLine
						{
							Text = Translations.OrderX.FormatString(orderGroup.Key.OrderNumber).Append(orderGroup.Key.OrderDate.ToShortDateString() ?? "", " - ").Append(orderReference, "  ")
								.Append(yourReference.IsNullOrEmpty() ? null : (Translations.YourReference + ": " + yourReference), "  ")
								.Append(projectNumber.IsNullOrEmpty() ? null : (Translations.ProjectCode + ": " + projectNumber), "  ")
								.Append(projectName, "  ")
								.Append(projectDescription, ", ")
								.Append(ourReference.IsNullOrEmpty() ? null : (Translations.OurReference + ": " + ourReference), "  "),
							Quantity = 0m,
							Amount = 0m,
							NetAmount = 0m,
							VatAmount = 0m,
							Properties = invoiceLine.Properties.Where((InvoiceLineProperty prop) => prop.Key.StartsWith("Order")).ToArray()
						});
						lines.AddRange(orderGroup);
					}
					// Lines now has one heading per qualifying order, each followed by that
					// order's original lines.
					item.Lines = lines.ToArray();
				}
				yield return item;
			}
		}

		/// <summary>
		/// Used by MergeWith when invoice rows are combined: the order Info texts are joined line
		/// by line, and every other property value is joined with a comma.
		/// </summary>
		private static string GetPropertyValueSeparator(string key)
		{
			if (key == "PCK.Order.Info")
			{
				return Environment.NewLine;
			}
			return ", ";
		}

		/// <summary>
		/// The invoice query returns one row per order, so one invoice number can appear several
		/// times. Those rows are folded into the first row seen: amounts are summed and properties
		/// are merged. Example: two orders on invoice 1001 worth 200 and 300 become a single
		/// invoice of 500.
		/// </summary>
		protected override IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly)
		{
			Dictionary<string, Invoice> invoicesByNumber = new Dictionary<string, Invoice>();
			foreach (Invoice item in base.ReadInvoices(command, range, exportOpenOnly))
			{
				Invoice existing;
				if (invoicesByNumber.TryGetValue(item.NumberFormatted, out existing) && existing != null)
				{
					if (exportOpenOnly)
					{
						// Remainders are only summed in open-only mode; in a full export the first
						// row's Remainder stays as it is.
						existing.Remainder = existing.GetRemainder() + item.GetRemainder();
					}
					existing.NetAmount = existing.NetAmount + item.NetAmount;
					existing.VatAmount = existing.VatAmount + item.VatAmount;
					existing.Amount += item.Amount;
					// Every field not summed or merged here, such as dates and debtor, keeps the
					// value from the first row.
					existing.Properties = existing.Properties.MergeWith(item.Properties, GetPropertyValueSeparator);
				}
				else
				{
					invoicesByNumber[item.NumberFormatted] = item;
				}
			}
			return invoicesByNumber.Values;
		}

		/// <summary>
		/// Takes the first line of the order Info that starts with "Ref. faktura " and returns its
		/// third space-separated token after IfNumber. Example: "Ref. faktura 1234" splits into
		/// "Ref.", "faktura" and "1234", and "1234" is passed to IfNumber. Null or empty input, or
		/// no such line, gives null.
		/// </summary>
		public string ExtractCreditInvoiceNumber(string info)
		{
			if (info.IsNullOrEmpty())
			{
				return null;
			}
			string text = info.Split(Environment.NewLine).FirstOrDefault((string l) => l.StartsWith("Ref. faktura "));
			if (text == null)
			{
				return null;
			}
			return text.Split(" ")[2].IfNumber();
		}

		/// <summary>
		/// The command has no parameters; all values, range bounds included, are already written
		/// into the text.
		/// </summary>
		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			string commandText = CreateSelectInvoicesQuery(exportOpenOnly, range, connection.Database);
			IDbCommand dbCommand = connection.CreateCommand();
			dbCommand.Transaction = transaction;
			dbCommand.CommandText = commandText;
			return dbCommand;
		}

		/// <summary>
		/// Builds the header query. The settings fragments (monitoring criteria and SqlFilter) are
		/// inserted verbatim, so they must be valid T-SQL over the aliases o, c, country, l and
		/// cur.
		/// </summary>
		public string CreateSelectInvoicesQuery(bool exportOpenOnly, Range range, string database)
		{
			if (range == null)
			{
				throw new ArgumentNullException("range");
			}
			string text = "SELECT ";
			// With IgnoreExcludeReminders on, the ExcludeReminders flag on the order (for
			// NoMonitoring) or on the customer (for NoDebtorMonitoring) forces the value to 1,
			// optionally ORed with the custom criteria. Otherwise only the criteria decide, and a
			// column with no criteria is NULL.
			if (base.Settings.IgnoreExcludeReminders)
			{
				text += " CASE WHEN (ISNULL(o.ExcludeReminders, 0) = 1 ";
				if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
				{
					text = text + "OR (" + Settings.NoInvoiceMonitoringCriteria + ") ";
				}
				text += ") THEN 1 ELSE 0 END NoMonitoring, ";
				text += " CASE WHEN (ISNULL(c.ExcludeReminders, 0) = 1 ";
				if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
				{
					text = text + "OR (" + Settings.NoDebtorMonitoringCriteria + ") ";
				}
				text += ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
			}
			else
			{
				if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
				{
					text = text + "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
				}
				else
				{
					text += "NULL NoMonitoring, ";
				}
				if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
				{
					text = text + "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
				}
				else
				{
					text += "NULL NoDebtorMonitoring, ";
				}
			}
			// Net amount is the invoice fee plus the summed net of main order lines (sub-lines
			// with a MainOrderLineId are excluded). Gross adds the fee VAT, and VatAmount is gross
			// minus net. Example with no fee: lines with gross 1000 and net 800 give Amount 1000,
			// NetAmount 800 and VatAmount 200. The customer is InvoicedCustomerId, falling back to
			// CustomerID. The SynchronizationReference combines the database name (with quotes
			// doubled) and the order, customer and invoice ids.
			text = text + "o.InvoiceNo InvoiceNumber,\r\n'" + database?.Replace("'", "''") + "-O' + cast(o.OrderID AS nvarchar) + '-C' + cast(o.CustomerID AS nvarchar) + '-I' + cast(o.InvoiceNo AS nvarchar) AS SynchronizationReference, \r\nc.CustomerNo CustomerNumber,\r\nc.MailingAddress Address1,\r\nc.MailingAddress2 Address2,\r\nc.MailingZip ZipCode,\r\nc.MailingCity City,\r\ncountry.Name CountryCode,\r\nc.Name [Name],\r\nc.Email,\r\nc.Email2,\r\nc.InvoiceEmail, \r\nc.Telephone Phone,\r\nc.CompanyNo OrganisationNumber,\r\nc.GLN,\r\nc.Phone Phone2,\r\nCASE WHEN o.RefundNote = 1 THEN '' ELSE o.YourRef END Reference,\r\no.DueDate,\r\no.InvoiceDate,\r\no.KidCode KID,\r\no.InvoiceFeeAmount + l.NetAmount NetAmount,\r\n(o.InvoiceFeeAmount * (1 + (o.InvoiceFeeVat/100))) + l.GrossAmount Amount,\r\n((o.InvoiceFeeAmount * (1 + (o.InvoiceFeeVat/100))) + l.GrossAmount) - (o.InvoiceFeeAmount + l.NetAmount) VatAmount,\r\ncur.ISO CurrencyCode,\r\no.ExchangeRate,\r\no.ExchangeUnit,\r\no.Info\r\n  FROM [" + Settings.ObjectOwner + "].Orders o\r\n  LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Customers c on isnull(o.InvoicedCustomerId, o.CustomerID) = c.CustomerID\r\n  LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Countries country on c.MailingCountryId = country.CountryId \r\n  LEFT OUTER JOIN (Select \r\n  OrderId, \r\n  SUM(GrossAmount) GrossAmount, \r\n  SUM(NetAmount) NetAmount \r\n  from [" + Settings.ObjectOwner + "].OrderLines l\r\n  where MainOrderLineId is null\r\n  Group by OrderId\r\n  ) l on l.OrderID = o.OrderID\r\n  left outer join [" + Settings.ObjectOwner + "].Currencies cur on cur.CurrencyID = o.CurrencyID\r\n  where o.OrderType = 2 and ISNULL(InvoiceNo, 0) <> 0";
			if (exportOpenOnly)
			{
				// State NULL, 0 or 1 counts as open. UpdatePaymentStatusForAllInvoices sets State
				// 2 on every invoice that has no InvoicePayments row.
				text += " AND InvoiceNo IN (SELECT InvoiceNo FROM Invoices WHERE State IS NULL OR State IN (0,1))";
			}
			// Both range bounds are inclusive and compared numerically against InvoiceNo.
			if (range.From.HasValue)
			{
				text += $" and o.InvoiceNo >= {range.From.Value}";
			}
			if (range.To.HasValue)
			{
				text += $" and o.InvoiceNo <= {range.To.Value}";
			}
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				text = text + " and (" + Settings.SqlFilter + ") ";
			}
			// The date is written as a yyyy/MM/dd literal in invariant culture.
			if (Settings.StartDate.HasValue && !_disableStartDate)
			{
				text = text + " AND o.InvoiceDate >= '" + Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "'";
			}
			// Sorting keeps the rows of one invoice next to each other; ReadInvoices merges them
			// by number either way.
			text += " ORDER BY o.InvoiceNo";
			return text;
		}

		/// <summary>
		/// DeliverVouchers switches GetInvoiceLines off, so its invoice lookup skips the line query
		/// entirely.
		/// </summary>
		protected override void FetchInvoiceLinesForInvoices(IDbConnection connection, IDbTransaction transaction, IReadOnlyCollection<Invoice> invoices)
		{
			if (base.Settings.GetInvoiceLines)
			{
				base.FetchInvoiceLinesForInvoices(connection, transaction, invoices);
			}
		}

		/// <summary>
		/// Extends the base line mapping. The line Info is appended to the text, and sales-account
		/// fallbacks are applied. Order-level columns are stored as Order.* properties for
		/// FetchWcfInvoices and AddLinesToInvoice.
		/// </summary>
		protected override InvoiceLine GetInvoiceLine(IDataReader reader)
		{
			InvoiceLine invoiceLine = base.GetInvoiceLine(reader);
			invoiceLine.Text = invoiceLine.Text.Append(reader.ReadString("Info"), null);
			// Zero-VAT lines use the posting group's free account when it has one; otherwise they
			// keep the account the query chose.
			if (invoiceLine.VatPercentage == 0m)
			{
				string text = reader.ReadString("SalesAccountFree");
				if (!string.IsNullOrEmpty(text))
				{
					invoiceLine.SalesAccount = text;
				}
			}
			// If no account is set at this point, the sales account of the matching VAT code is
			// used.
			if (string.IsNullOrEmpty(invoiceLine.SalesAccount))
			{
				invoiceLine.SalesAccount = reader.ReadString("SalesAccountFallback");
			}
			invoiceLine.Properties = invoiceLine.Properties.AddArray("Order.Reference", reader.ReadString("OrderReference")).AddArray("Order.OurReference", reader.ReadString("OrderOurReference")).AddArray("Order.YourReference", reader.ReadString("OrderYourReference"))
				.AddArray("Order.ProjectNumber", reader.ReadString("ProjectNumber"))
				.AddArray("Order.ProjectName", reader.ReadString("ProjectName"))
				.AddArray("Order.ProjectDescription", reader.ReadString("ProjectDescription"));
			return invoiceLine;
		}

		/// <summary>
		/// After the base class attaches the lines, invoice-level fields that are still empty are
		/// filled from the lines' order properties through TrySingleNotNullOrWhiteSpace.
		/// </summary>
		protected override void AddLinesToInvoice(List<InvoiceLine> lines, Invoice invoice)
		{
			base.AddLinesToInvoice(lines, invoice);
			if (invoice.DebtorReference.IsNullOrEmpty())
			{
				invoice.DebtorReference = lines.TrySingleNotNullOrWhiteSpace((InvoiceLine l) => l.Properties.TryGet("Order.YourReference"));
			}
			// Project and ProjectCode are only filled when both are empty, so the two values
			// always come from the same source.
			if (invoice.Project.IsNullOrEmpty() && invoice.ProjectCode.IsNullOrEmpty())
			{
				invoice.Project = lines.TrySingleNotNullOrWhiteSpace((InvoiceLine l) => l.Properties.TryGet("Order.ProjectName"));
				invoice.ProjectCode = lines.TrySingleNotNullOrWhiteSpace((InvoiceLine l) => l.Properties.TryGet("Order.ProjectNumber"));
			}
			string ourReference = lines.TrySingleNotNullOrWhiteSpace((InvoiceLine l) => l.Properties.TryGet("Order.OurReference"));
			string orderReference = lines.TrySingleNotNullOrWhiteSpace((InvoiceLine l) => l.Properties.TryGet("Order.Reference"));
			string orderDate = lines.TrySingleNotNullOrWhiteSpace((InvoiceLine l) => l.Properties.TryGet("OrderDate"));
			// Keys are only added when the derived value is non-empty, according to the helper's
			// name.
			invoice.Properties = invoice.Properties.AddOrCreateIfNotNullOrEmpty("OurReference", ourReference).AddOrCreateIfNotNullOrEmpty("ReferenceNumber", orderReference).AddOrCreateIfNotNullOrEmpty("OrderDate", orderDate);
			if (invoice.OrderNumber.IsNullOrEmpty())
			{
				invoice.OrderNumber = lines.TrySingleNotNullOrWhiteSpace((InvoiceLine l) => l.Properties.TryGet("OrderNumber"));
			}
		}

		/// <summary>
		/// Returns null instead of a command when line fetching is turned off.
		/// </summary>
		protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
		{
			if (!base.Settings.GetInvoiceLines)
			{
				return null;
			}
			IDbCommand dbCommand = connection.CreateCommand();
			dbCommand.Transaction = transaction;
			dbCommand.CommandText = CreateSelectInvoiceLinesQuery(invoices.ToReadOnlyCollection());
			return dbCommand;
		}

		/// <summary>
		/// Combines the main order lines (sub-lines excluded, as in the header sum) with one
		/// synthetic fee line for each order whose InvoiceFeeAmount is not zero. The fee line has
		/// Number 9999, so ORDER BY Number sorts it after normal lines with lower SortOrder.
		/// Account2 and the second VAT code's account are chosen when the line's VAT percentage
		/// equals that code's percentage. The invoices argument must not be null; its numbers form
		/// the IN list.
		/// </summary>
		public string CreateSelectInvoiceLinesQuery(IReadOnlyCollection<Invoice> invoices)
		{
			return "\r\nSELECT * FROM (\r\n    SELECT \r\n        l.OrderId OrderNumber, \r\n        o.InvoiceNo InvoiceNumber, \r\n        l.GrossAmount Amount, \r\n        (l.GrossAmount - l.NetAmount) VatAmount,\r\n        l.NetAmount NetAmount,\r\n        ISNULL(l.Description, a.Name) Text, \r\n        l.Info, \r\n        l.Count Quantity,\r\n        l.OrderLineDate Date, \r\n        a.ArticleNo ProductNumber,\r\n        l.SortOrder Number,\r\n        dep.DepartmentNo DepartmentCode, \r\n        dep.Name Department, \r\n        (l.Cost*l.Count) TotalCostPrice, \r\n        l.VatPercentage, \r\n        (CASE WHEN l.VatPercentage = vat2.Percentage AND vat2.Percentage IS NOT NULL THEN p.Account2 ELSE p.Account END) SalesAccount, \r\n        p.FreeAccount SalesAccountFree,\r\n        (CASE WHEN l.VatPercentage = vat2.Percentage AND vat2.Percentage IS NOT NULL THEN vat2.SalesAccount ELSE vat1.SalesAccount END) SalesAccountFallback,\r\n        pl.Debit AS CostDebitAccount, \r\n        pl.Credit AS CostCreditAccount,\r\n        ean.EanNo AS SupplierProductNumber,\r\n        l.Discount AS DiscountPercentage,\r\n        l.Price AS NetUnitPrice,\r\n        o.OrderDate OrderDate,\r\n        o.YourRef OrderYourReference,\r\n        emp.Name OrderOurReference,\r\n        proj.ProjectNo ProjectNumber,\r\n        proj.Name ProjectName,\r\n        proj.Description ProjectDescription,\r\n        u.Name UnitCode,\r\n        (CASE WHEN LTRIM(RTRIM(ISNULL(o.Reference,''))) <> '' THEN 'Merket: ' + o.Reference ELSE NULL END) AS OrderReference,\r\n        a.ArticleCategory1ID,\r\n        a.ArticleCategory2ID,\r\n        a.ArticleCategory3ID,\r\n        a.ArticleCategory4ID,\r\n        a.ArticleCategory5ID,\r\n        a.ArticleCategory6ID,\r\n        a.ArticleCategory7ID,\r\n        a.ArticleCategory8ID,\r\n        a.ArticleCategory9ID,\r\n        a.ArticleCategory10ID,\r\n        a.ArticleCategory11ID,\r\n        a.ArticleCategory12ID,\r\n        a.ArticleCategory13ID,\r\n        o.OrderType\r\n    FROM [" + Settings.ObjectOwner + "].OrderLines l\r\n    INNER JOIN [" + Settings.ObjectOwner + "].Orders o on o.OrderID = l.OrderID\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Departments dep on dep.DepartmentID = l.DepartmentID\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Projects proj on proj.ProjectID = l.ProjectID\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Employees emp ON emp.EmployeeID = l.EmployeeID\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Articles a ON a.ArticleID = l.ArticleID\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Units u on u.UnitID = a.UnitID\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].PostingGroups p ON p.PostingGroupId = a.PostingGroupId\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].PostingGroupLines pl ON pl.PostingGroupId = p.PostingGroupId AND pl.AmountField = 2 AND pl.Factor = 1\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Vats vat1 ON vat1.VatId = p.Vat1ID\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Vats vat2 ON vat2.VatId = p.Vat2ID\r\n        LEFT OUTER JOIN [" + Settings.ObjectOwner + "].EanNos ean ON l.ArticleID = ean.ArticleID AND l.SizeColorID = ean.SizeColorID\r\n    WHERE l.MainOrderLineId is null\r\n    UNION SELECT \r\n        o.OrderId OrderNumber, \r\n        o.InvoiceNo InvoiceNumber, \r\n        (o.InvoiceFeeAmount * (1 + (o.InvoiceFeeVat/100))) Amount, \r\n        (o.InvoiceFeeAmount * (o.InvoiceFeeVat/100)) VatAmount,\r\n        o.InvoiceFeeAmount NetAmount,\r\n        'Fakturagebyr' Text,\r\n        NULL AS Info, \r\n        1 AS Quantity, \r\n        NULL AS Date, \r\n        NULL AS ProductNumber, \r\n        9999 AS Number,\r\n        NULL AS DepartmentCode, \r\n        NULL AS Department, \r\n        0 AS TotalCostPrice,\r\n        NULL AS VatPercentage, \r\n        NULL AS SalesAccount, \r\n        NULL AS SalesAccountFree,\r\n        NULL AS SalesAccountFallback,\r\n        NULL AS CostDebitAccount, \r\n        NULL AS CostCreditAccount,\r\n        NULL AS SupplierProductNumber,\r\n        NULL AS DiscountPercentage,\r\n        NULL AS NetUnitPrice,\r\n        o.OrderDate OrderDate,\r\n        o.YourRef OrderYourReference,\r\n        emp.Name OrderOurReference,\r\n        proj.ProjectNo ProjectNumber,\r\n        proj.Name ProjectName,\r\n        proj.Description ProjectDescription,\r\n        NULL AS UnitCode,\r\n        (CASE WHEN LTRIM(RTRIM(ISNULL(o.Reference,''))) <> '' THEN 'Merket: ' + o.Reference ELSE NULL END) AS OrderReference,\r\n        NULL AS ArticleCategory1ID,\r\n        NULL AS ArticleCategory2ID,\r\n        NULL AS ArticleCategory3ID,\r\n        NULL AS ArticleCategory4ID,\r\n        NULL AS ArticleCategory5ID,\r\n        NULL AS ArticleCategory6ID,\r\n        NULL AS ArticleCategory7ID,\r\n        NULL AS ArticleCategory8ID,\r\n        NULL AS ArticleCategory9ID,\r\n        NULL AS ArticleCategory10ID,\r\n        NULL AS ArticleCategory11ID,\r\n        NULL AS ArticleCategory12ID,\r\n        NULL AS ArticleCategory13ID,\r\n        o.OrderType\r\n    FROM [" + Settings.ObjectOwner + "].Orders o\r\n    LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Projects proj on proj.ProjectID = o.ProjectID\r\n    LEFT OUTER JOIN [" + Settings.ObjectOwner + "].Employees emp ON emp.EmployeeID = o.EmployeeID\r\n  WHERE InvoiceFeeAmount <> 0\r\n) line\r\nWHERE OrderType = 2 AND ISNULL(InvoiceNumber, 0) <> 0 AND InvoiceNumber IN (" + string.Join(",", (from i in ((invoices != null) ? invoices : throw new ArgumentNullException("invoices"))
				select i.Number.ToString()).ToArray()) + ")\r\n" + AddIfNotNullOrEmpty(base.Settings.InvoiceLinesSqlFilter, " AND (" + base.Settings.InvoiceLinesSqlFilter + ")") + "\r\nORDER BY Number";
		}

		/// <summary>
		/// Selects deposits with their invoice's date and currency; the range applies to DepositID
		/// and both bounds are inclusive. SqlFilter is shared with the invoice query, so it must
		/// only use names that are valid in both queries.
		/// </summary>
		protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
		{
			string text = "SELECT\r\nDepositID PaymentNumber,\r\nDepositDate PaymentDate,\r\nd.InvoiceNo InvoiceNumber,\r\no.InvoiceDate InvoiceDate,\r\no.CurrencyISO CurrencyCode,\r\nAmount,\r\nc.Name,\r\nc.CustomerNo CustomerNumber\r\nFROM [" + Settings.ObjectOwner + "].Deposits d\r\nINNER JOIN [" + Settings.ObjectOwner + "].Customers c on d.CustomerID = c.CustomerID\r\nINNER JOIN (SELECT InvoiceNo, InvoiceDate, CurrencyISO\r\n        FROM [" + Settings.ObjectOwner + "].Orders\r\n        Where OrderType = 2\r\n        GROUP BY InvoiceNo, InvoiceDate, CurrencyISO) o on o.InvoiceNo = d.InvoiceNo\r\nWHERE 1 = 1";
			if (range.From.HasValue)
			{
				text += $" and d.DepositID >= {range.From.Value}";
			}
			if (range.To.HasValue)
			{
				text += $" and d.DepositID <= {range.To.Value}";
			}
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				text = text + " and (" + Settings.SqlFilter + ") ";
			}
			text += " Order By DepositID";
			IDbCommand dbCommand = connection.CreateCommand();
			dbCommand.Transaction = transaction;
			dbCommand.CommandText = text;
			return dbCommand;
		}

		/// <summary>
		/// Rebuilds the payment table from the delivered open entries. Every voucher must carry a
		/// Remainder and have an accepted type. All InvoicePayments rows are deleted, and for each
		/// invoice number one row is inserted holding the amount paid so far. Finally the State of
		/// every invoice is recomputed. All commands run on the passed transaction.
		/// </summary>
		protected override BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
		{
			ICollection<IVoucher> voucherList = vouchers.ToCollection();
			if (voucherList.Any((IVoucher v) => !v.Remainder.HasValue))
			{
				throw new Exception("Remainder should be set on all vouchers (only open entries are supported)");
			}
			if (voucherList.Any((IVoucher v) => !_deliverVoucherTypes.Contains(v.VoucherType)))
			{
				throw new Exception("Only the following voucher types are supported: " + string.Join(", ", _deliverVoucherTypes));
			}
			// This deletes all payment rows, including those of invoices absent from the batch.
			// Those invoices then get State 2 in the final update.
			DeleteAllInvoicePayments(connection, transaction);
			ICollection<IGrouping<string, IVoucher>> vouchersByInvoiceNumber = voucherList.GroupBy((IVoucher v) => v.InvoiceNumber).ToCollection();
			// Only numeric invoice numbers become lookup ranges; the other groups are reported as
			// Skipped below.
			List<Range> ranges = (from v in vouchersByInvoiceNumber
				from x in v
				where x.InvoiceNumber.IsNumber()
				select (INumberedFormatted)new FormattedNumber(x.InvoiceNumber)).GetRanges(equalsAllowed: false, 100).AsRanges(default(RangeLastNumberMode)).ToList();
			// The lookup runs without lines and without the StartDate filter, so older invoices
			// can also be matched. Both settings are restored right after the fetch.
			bool getInvoiceLines = Settings.GetInvoiceLines;
			Settings.GetInvoiceLines = false;
			_disableStartDate = true;
			ICollection<IVoucher> invoices = FetchInvoiceRanges(ranges).ToCollection();
			Settings.GetInvoiceLines = getInvoiceLines;
			_disableStartDate = false;
			BookPaymentsResult bookPaymentsResult = new BookPaymentsResult
			{
				ExpectedAmountPerInvoice = true
			};
			// SystemCurrency is needed for every conversion and as the currency reported on each
			// result item.
			if (Settings.SystemCurrency.IsNullOrEmpty())
			{
				throw new Exception("SystemCurrency must be specified");
			}
			foreach (IGrouping<string, IVoucher> item in vouchersByInvoiceNumber)
			{
				string invoiceNumber = item.Key;
				// ReadInvoices has already merged rows by number, so at most one invoice matches
				// each group.
				IVoucher invoice = invoices.FirstOrDefault((IVoucher i) => i.NumberFormatted == invoiceNumber);
				if (!invoiceNumber.IsNumber() || invoice == null)
				{
					bookPaymentsResult.Items.AddRange(item.Select((IVoucher i) => new BookPaymentsResult.Item
					{
						InvoiceNumber = invoiceNumber,
						Action = BookPaymentAction.Skipped,
						DebtorNumber = i.Debtor.Number,
						SynchronizationReference = i.SynchronizationReference,
						DebtorName = i.Debtor.Name,
						ExpectedAmount = 0m,
						ExpectedCurrency = Settings.SystemCurrency
					}));
					continue;
				}
				try
				{
					// A voucher without a currency is treated as being in the system currency and
					// is converted at its own date.
					decimal totalRemainder = item.Sum((IVoucher i) => _currencyRates.Convert(i.GetRemainder(), i.Currency.GetValueOrDefault(Settings.SystemCurrency), Settings.SystemCurrency, i.Date));
					// A zero total remainder inserts no row. The invoice then has no payments and
					// ends up with State 2.
					if (totalRemainder != 0m)
					{
						// Paid amount is the converted invoice amount minus the open total.
						// Example: invoice 1000 with remainders 300 and 100 gives a row of 600. A
						// remainder equal to the full amount gives a row of 0, which the status
						// update turns into State 0.
						decimal paidAmount = _currencyRates.Convert(invoice.Amount, invoice.Currency.GetValueOrDefault(Settings.SystemCurrency), Settings.SystemCurrency, invoice.Date) - totalRemainder;
						// The cast needs an SqlConnection; any failure inside the try, a failed
						// cast included, is rethrown with the invoice number.
						System.Data.SqlClient.SqlCommand sqlCommand = ((SqlConnection)connection).CreateCommand();
						sqlCommand.Transaction = (SqlTransaction)transaction;
						// The row is linked to the first Invoices row with that InvoiceNo, uses
						// payment type 4, and is dated with the latest voucher date of the group.
						sqlCommand.CommandText = "INSERT INTO InvoicePayments (Datetime, InvoiceId, Amount, PaymentType, Ref, RefId) VALUES (@Date, (SELECT top 1 InvoiceId FROM Invoices WHERE InvoiceNo = @InvoiceNumber), @Amount, 4, '', 0)";
						sqlCommand.Parameters.AddWithValue("@Date", item.Max((IVoucher i) => i.Date));
						sqlCommand.Parameters.AddWithValue("@InvoiceNumber", invoiceNumber);
						sqlCommand.Parameters.AddWithValue("@Amount", paidAmount);
						sqlCommand.ExecuteNonQuery();
					}
					// Every voucher in the group is reported as Fulfilled with an expected amount
					// of 0, whether or not a row was inserted.
					bookPaymentsResult.Items.AddRange(item.Select((IVoucher i) => new BookPaymentsResult.Item
					{
						InvoiceNumber = invoiceNumber,
						Action = BookPaymentAction.Fulfilled,
						DebtorNumber = invoice.Debtor.Number,
						SynchronizationReference = i.SynchronizationReference,
						DebtorName = invoice.Debtor.Name,
						ExpectedAmount = 0m,
						ExpectedCurrency = Settings.SystemCurrency,
						InvoiceDueDate = invoice.DateDue
					}));
				}
				catch (Exception innerException)
				{
					throw new Exception("Failed to add payments for invoice " + invoiceNumber, innerException);
				}
			}
			// This has to run after all inserts, because State is derived from the InvoicePayments
			// table.
			UpdatePaymentStatusForAllInvoices(connection, transaction);
			return bookPaymentsResult;
		}

		/// <summary>
		/// Fills debtor contact details. The phone falls back to Phone2, and the email is chosen
		/// through chained GetValueOrDefault calls: InvoiceEmail first, then Email, then Email2.
		/// </summary>
		protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
		{
			if (string.IsNullOrEmpty(invoice.Debtor.Phone))
			{
				invoice.Debtor.Phone = reader.ReadString("Phone2");
			}
			string invoiceEmail = reader.ReadString("InvoiceEmail");
			string email = reader.ReadString("Email");
			string email2 = reader.ReadString("Email2");
			invoice.Debtor.Email = invoiceEmail.GetValueOrDefault(email).GetValueOrDefault(email2);
			properties.AddIfNotNullOrWhiteSpace("PCK.Customer.Email", email);
			properties.AddIfNotNullOrWhiteSpace("PCK.Customer.Email2", email2);
			decimal exchangeRate = (reader.ReadDecimal("ExchangeRate") ?? default(decimal));
			decimal exchangeUnit = (reader.ReadDecimal("ExchangeUnit") ?? default(decimal));
			// The factor is ExchangeRate divided by ExchangeUnit. Example: 1000 over 100 gives 10,
			// so an Amount of 5000 becomes 500. The factor is stored so that FetchWcfInvoices can
			// divide the lines the same way. A missing currency or a zero rate or unit leaves the
			// amounts as they are.
			if (!invoice.Currency.IsNullOrEmpty() && exchangeRate != 0m && exchangeUnit != 0m)
			{
				decimal currencyFactor = exchangeRate / exchangeUnit;
				invoice.Amount = invoice.Amount / currencyFactor;
				invoice.NetAmount = invoice.NetAmount / currencyFactor;
				invoice.VatAmount = invoice.VatAmount / currencyFactor;
				properties.Add("PcKasseCurrencyFactor", currencyFactor.ToString(CultureInfo.InvariantCulture));
			}
			string info = reader.ReadString("Info");
			properties.Add("PCK.Order.Info", info);
			// Only invoices whose amount is not at least zero look for a credit reference in the
			// raw, unmerged Info text.
			if (!(invoice.Amount >= 0m))
			{
				invoice.CreditInvoiceNumber = ExtractCreditInvoiceNumber(info);
			}
		}

		/// <summary>
		/// Deletes every row in the table, with no filter.
		/// </summary>
		private static void DeleteAllInvoicePayments(IDbConnection connection, IDbTransaction transaction)
		{
			IDbCommand dbCommand = connection.CreateCommand();
			dbCommand.Transaction = transaction;
			dbCommand.CommandText = "DELETE FROM InvoicePayments";
			dbCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// State is set to 2 when an invoice has no payment rows, 0 when its rows sum to zero, and
		/// 1 otherwise. It is recomputed for every invoice.
		/// </summary>
		private static void UpdatePaymentStatusForAllInvoices(IDbConnection connection, IDbTransaction transaction)
		{
			IDbCommand dbCommand = connection.CreateCommand();
			dbCommand.Transaction = transaction;
			dbCommand.CommandText = "UPDATE Invoices SET State = (CASE WHEN InvoiceId IN (SELECT InvoiceId FROM InvoicePayments) THEN (CASE WHEN InvoiceId IN (SELECT InvoiceId FROM InvoicePayments GROUP BY InvoiceId HAVING SUM(Amount) = 0) THEN 0 ELSE 1 END) ELSE 2 END)";
			dbCommand.ExecuteNonQuery();
		}
	}
}
