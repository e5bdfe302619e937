/*
 * Reads invoices, their lines and their addresses from a SQL database by overriding hooks of
 * SqlImplementationBase. The two command builders produce the invoice header query and the line
 * query, with the database and owner names filled in. GetInvoice and GetAddress refine each header
 * row that the base class maps. FetchWcfInvoices then takes the fetched invoices and, using their
 * lines, flips the signs on credits and recomputes the totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.ServiceContracts;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Client.Files;

namespace Galsarix.Ics.Client.Sql
{
	public class EasyJobImplementation : SqlImplementationBase<EasyJobSettings>
	{
		public EasyJobImplementation(EasyJobSettings settings)
			: base(settings)
		{
		}

		/// <summary>
		/// Checks that both currency ids on the row equal 1 and throws otherwise, so a row with
		/// target 1 and base 2 is rejected. It then maps the InvoiceType caption "Invoice" or
		/// "Credit" to VoucherType, and any other caption throws.
		/// </summary>
		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
		{
			var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

			var currencyTarget = reader.ReadInt("IdCurrencyTarget");
			var currencyBase = reader.ReadInt("IdCurrencyBase");
			if (currencyTarget != 1 || currencyBase != 1)
			{
				throw new NotImplementedException("Have to implement currency handling in order to read " + invoice);
			}

			var invoiceType = reader.ReadString("InvoiceType");
			if (invoiceType == "Invoice")
			{
				invoice.VoucherType = VoucherType.Invoice;
			}
			else if (invoiceType == "Credit")
			{
				invoice.VoucherType = VoucherType.Credit;
			}
			else if (invoiceType != "Invoice")
			{
				throw new NotImplementedException("Invoice type '" + invoiceType + " is unknown for " + invoice);
			}

			return invoice;
		}

		/// <summary>
		/// Every invoice must have its Lines set, because the totals are rebuilt from them. The
		/// signs are negated before the sums are taken, so the header and the line totals share a
		/// sign.
		/// </summary>
		protected override IReadOnlyCollection<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly, IDbConnection connection, IDbTransaction transaction)
		{
			var invoices = base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);
			foreach (var invoice in invoices)
			{
				if (invoice.Lines == null)
				{
					throw new Exception(@"Lines are required to do calculations. They were missing for " + invoice);
				}

				if (invoice.VoucherType == VoucherType.Credit)
				{
					invoice.NetAmount = -invoice.NetAmount;

					foreach (var line in invoice.Lines)
					{
						line.Quantity = -line.Quantity;
						line.NetAmount = -line.NetAmount;
						line.VatAmount = -line.VatAmount;
						line.Amount = -line.Amount;
					}
				}

				// The rounding is the header net minus the sum of the line nets. For example, a
				// header of 100.00 and lines of 99.60 give 0.40, which is added to the summed line
				// amounts. Any difference above 1 in magnitude throws.
				var calcNet = invoice.Lines.Sum(l => l.NetAmount.GetValueOrDefault());
				var rounding = invoice.NetAmount.GetValueOrDefault() - calcNet;
				if (Math.Abs(rounding) > 1)
				{
					throw new Exception(@"Invalid calculated rounding " + rounding + " for " + invoice);
				}

				invoice.Rounding = rounding;
				invoice.VatAmount = invoice.Lines.Sum(l => l.VatAmount);
				invoice.Amount = invoice.Lines.Sum(l => l.Amount.GetValueOrDefault()) + rounding;
			}

			return invoices;
		}

		/// <summary>
		/// When open invoices are not requested and a printed-document path format is configured,
		/// the full base result is handed to FileInvoiceReader.GetPrintedDocuments together with
		/// that format.
		/// </summary>
		protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
		{
			if (!exportOpenOnly && !string.IsNullOrEmpty(Settings.PrintedDocumentPathFormat))
			{
				return FileInvoiceReader.GetPrintedDocuments(base.FetchInvoiceRanges(ranges, false), Settings.PrintedDocumentPathFormat);
			}

			return base.FetchInvoiceRanges(ranges, exportOpenOnly);
		}

		/// <summary>
		/// Keeps the non-empty values of Name2, Street, Street2 and Street3 in that order. The
		/// first becomes Address1 and the rest are joined with newlines into Address2. If all are
		/// empty, Address1 is null and Address2 is empty.
		/// </summary>
		protected override Address GetAddress(IDataReader reader)
		{
			var address = base.GetAddress(reader);

			var lines = new List<string>
			{
				reader.ReadString("Name2"),
				reader.ReadString("Street"),
				reader.ReadString("Street2"),
				reader.ReadString("Street3")
			}.Where(l => !l.IsNullOrEmpty()).ToList();

			address.Address1 = lines.FirstOrDefault();
			address.Address2 = string.Join(Environment.NewLine, lines.Skip(1));

			return address;
		}

		/// <summary>
		/// Only closed invoices that have a CustomNumber are selected, ordered by that number. Each
		/// optional criteria setting adds a 1/0 CASE column named NoMonitoring, NoDebtorMonitoring
		/// or CashInvoice.
		/// </summary>
		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			var cmd = connection.CreateCommand();
			cmd.Transaction = transaction;
			var transactionConnection = transaction.Connection;
			var sql = @"SELECT ";
			if (Settings.MaximumRows.HasValue)
			{
				sql += @"TOP " + Settings.MaximumRows.Value.ToString() + @" ";
			}
			if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
			{
				sql += @"CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
			}
			if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
			{
				sql += @"CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
			}
			if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
			{
				sql += @" CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
			}
			// Email, the organisation number and the customer number each come from the invoice or
			// its invoice address first, and fall back to the main address.
			sql += @"i.IdInvoice SourceEntryId, i.CustomNumber InvoiceNumber, i.InvoiceDate, i.PayDate DueDate, i.InvoiceSum NetAmount, i.Name1 Name, i.Name2, i.Street, i.Street2, i.Street3, i.ZipCode,i.City,i.Country,ISNULL(i.VatId, a.VatId) OrganisationNumber, ISNULL(i.CustomerCustomNumber, a.CustomNumber) CustomerNumber, i.IdCurrencyTarget, i.IdCurrencyBase, i.Caption Text, ISNULL(ia.Email, a.Email) Email, t.Caption InvoiceType ";
			sql += @"FROM [{0}].[{1}].[Invoice] i INNER JOIN [{0}].[{1}].[Address] a ON a.IdAddress = i.IdAddress INNER JOIN [{0}].[{1}].[InvoiceType] t ON t.IdInvoiceType = i.IdInvoiceType LEFT OUTER JOIN [{0}].[{1}].[Address] ia ON ia.IdAddress = a.IdInvoiceAddress ";
			sql += @"WHERE i.Closed = 1 AND i.CustomNumber IS NOT NULL";
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				sql += @" AND (" + Settings.SqlFilter + ")";
			}
			if (Settings.StartDate.HasValue)
			{
				// The start date is written as an invariant-culture literal such as '2020/01/31'
				// (yyyy/MM/dd).
				sql += string.Format(@" AND i.InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
			}
			sql += @" ORDER BY i.CustomNumber";
			// {0} becomes the database of the transaction's connection and {1} becomes
			// Settings.ObjectOwner, in every table reference.
			sql = string.Format(sql, transactionConnection.Database, Settings.ObjectOwner);
			cmd.CommandText = sql;
			return cmd;
		}

		/// <summary>
		/// Matches a line row to an invoice by both the formatted number and the debtor number. No
		/// match returns null, and more than one match throws.
		/// </summary>
		protected override Invoice FindInvoiceByLine(IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
		{
			string invoiceNumber = invoiceLineReader.ReadString("InvoiceNumber");
			string customerNumber = invoiceLineReader.ReadString("CustomerNumber");

			var matches = invoices.Where(i => i.NumberFormatted == invoiceNumber && i.Debtor.Number == customerNumber).ToCollection();
			
			if (matches.Count > 1)
			{
				throw new Exception(@"Found " + matches.Count + " matches for invoice " + invoiceNumber + @", customer number " + customerNumber);
			}

			return matches.SingleOrDefault();
		}

		/// <summary>
		/// The line amounts are computed in SQL. For example, Price 50, Factor 2, CommitmentDays 3,
		/// AllowanceFactor 0.9 and TaxFactor 0.25 give Quantity 6, a DiscountPercentage of 10,
		/// NetAmount 270, VatAmount 67.5 and Amount 337.5.
		/// </summary>
		protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, params Invoice[] invoices)
		{
			var cmd = connection.CreateCommand();
			cmd.Transaction = transaction;
			var transactionConnection = transaction.Connection;
			// Invoice numbers are quoted with any single quotes doubled, and a null number becomes
			// ''. The rows are ordered by invoice number, then by SortOrder.
			var sql = "SELECT i.CustomNumber AS InvoiceNumber, ISNULL(i.CustomerCustomNumber, a.CustomNumber) CustomerNumber, l.Caption AS Text, l.Price AS NetUnitPrice, Factor*CommitmentDays AS Quantity, Price AS NetUnitPrice, (1-AllowanceFactor)*100 AS DiscountPercentage, (Price*Factor*CommitmentDays*AllowanceFactor) AS NetAmount, (Price*Factor*CommitmentDays*AllowanceFactor*TaxFactor) AS VatAmount, (Price*Factor*CommitmentDays*AllowanceFactor*(1+TaxFactor)) AS Amount FROM [{0}].[{1}].[InvoiceItem] l INNER JOIN [{0}].[{1}].[Invoice] i ON i.IdInvoice = l.IdInvoice INNER JOIN [{0}].[{1}].[Address] a ON a.IdAddress = i.IdAddress WHERE i.CustomNumber IN ('" + string.Join("','", invoices.Select(i => (i.NumberFormatted ?? string.Empty).Replace("'", "''"))) + "') ORDER BY i.CustomNumber, l.SortOrder";
			sql = string.Format(sql, transactionConnection.Database, Settings.ObjectOwner);
			cmd.CommandText = sql;
			return cmd;
		}
	}
}
