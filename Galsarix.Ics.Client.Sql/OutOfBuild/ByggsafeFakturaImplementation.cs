/*
 * Builds the OLE DB queries that read invoices, credit notes and their lines from the [Faktura]
 * and [Post] tables, on top of SqlImplementationBase. Both queries use the same IIF expression for
 * the invoice number: [KreditNotaNr] for credit notes and [FakturaNr] otherwise. Because of this,
 * numbers chosen by range in the invoice query match the IN list of the line query. GetInvoice
 * adjusts each row the base class maps, and FetchDatabases skips the base lookup when no database
 * query is configured.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
	public class ByggsafeFakturaImplementation : SqlImplementationBase<ByggsafeFakturaSettings>
	{
		public ByggsafeFakturaImplementation(ByggsafeFakturaSettings settings) : base(settings) { }

		protected override IDbConnection CreateConnection()
		{
			return new OleDbConnection(Settings.ConnectionString);
		}

		/// <summary>
		/// Every invoice row carries [FakturaNr] as CreditInvoiceNumber, so for an ordinary invoice
		/// that is just its own number; it is kept only when CreditNote reads true, and a null or
		/// false value clears it.
		/// </summary>
		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
		{
			var invoice = base.GetInvoice(reader, debtor, range);

			if (!ReadBoolean(reader, "CreditNote").GetValueOrDefault())
				invoice.CreditInvoiceNumber = null;

			return invoice;
		}

		protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
		{
			if (invoices == null)
				throw new ArgumentNullException("invoices");
			var sqlCommand = @"SELECT 
IIF(i.[KreditNota] = True, i.[KreditNotaNr], i.[FakturaNr]) AS [InvoiceNumber], 
i.[KreditNotaNr] AS [CreditNoteNumber],
i.[KreditNota] AS [CreditNote],
l.[MvaSum] AS [VatAmount], 
l.[VareSum] AS [Amount], 
l.[SumUMva] AS [NetAmount],
l.[Beskrivelse] AS [Text],
l.[Enhet] AS [UnitCode],
l.[Antall] AS [Quantity],
l.[VareNr] AS [ProductNumber]
FROM [Post] AS l
INNER JOIN [Faktura] AS i ON i.[FakturaID] = l.[FakturaID]
WHERE (i.[Faktura] = True OR i.[Kreditnota] = True)";
			// Invoices numbered 101 and 102 give IN (101,102), matched against the same derived
			// number as the select list.
			sqlCommand += string.Format(" AND IIF(i.[KreditNota] = True, i.[KreditNotaNr], i.[FakturaNr]) IN ({0})", string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()));

			IDbCommand command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sqlCommand;
			return command;
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (range == null)
				throw new ArgumentNullException("range");
			var sqlCommand = "SELECT";
			// Each optional criterion becomes a -1/0 column ahead of the fixed list, and every
			// fragment ends in a comma so the fixed columns can follow.
			if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
			{
				sqlCommand += " IIF((" + Settings.NoDebtorMonitoringCriteria + "),-1,0) AS NoDebtorMonitoring, ";
			}
			if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
			{
				sqlCommand += " IIF((" + Settings.NoInvoiceMonitoringCriteria + "),-1,0) AS NoMonitoring, ";
			}
			if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
			{
				sqlCommand += " IIF((" + Settings.CashInvoiceCriteria + "),-1,0) AS CashInvoice,";
			}
			// The subquery sums line amounts per [FakturaID]; the outer join keeps invoices with
			// no lines, whose three amounts are then null.
			sqlCommand += @"  
i.[FakturaID] AS [SourceEntryId], 
IIF(i.[KreditNota] = True, i.[KreditNotaNr], i.[FakturaNr]) AS [InvoiceNumber], 
i.[FakturaNr] AS [CreditInvoiceNumber],
[Dato] AS [InvoiceDate],
[Forfall] AS [DueDate],
[KundeNr] AS [CustomerNumber],
[DeresRef] AS [Reference],
[Adresse1] AS [Address1],
[Adresse2] AS [Address2],
[PostNr] AS [ZipCode],
[Sted] AS [City],
[Kunde] AS [Name],
[KID] AS [Kid],
[KreditnotaNr] AS [CreditNoteNumber],
[Kreditnota] AS [CreditNote],
[Merknad] AS [Text],
details.Amount, 
details.NetAmount, 
details.VatAmount
FROM [FAKTURA] AS i 
LEFT OUTER JOIN (Select [FakturaID] AS Id, Sum([VareSum]) AS Amount, Sum([SumUMva]) AS NetAmount, Sum([MvaSum]) AS VatAmount from Post group by [FakturaID]) AS details 
on details.Id = i.FakturaID 
WHERE [SkrevetUt] = True AND ([Faktura] = True OR [Kreditnota] = True)";

			// Bounds apply to the derived number, so From 1000 and To 1999 select rows whose
			// [KreditNotaNr] (credit notes) or [FakturaNr] (invoices) lies in 1000..1999.
			if (range.From.HasValue)
				sqlCommand += string.Format(" AND IIF([KreditNota] = True, [KreditNotaNr], [FakturaNr]) >= {0}", range.From.Value);

			if (range.To.HasValue)
				sqlCommand += string.Format(" AND IIF([KreditNota] = True, [KreditNotaNr], [FakturaNr]) <= {0}", range.To.Value);

			if (exportOpenOnly)
				sqlCommand += " AND [Betalt] <> 'Ja'";

			// SqlFilter is appended verbatim inside parentheses, so it must be a valid condition
			// in the provider's SQL dialect.
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
				sqlCommand += " AND (" + Settings.SqlFilter + ") ";

			// InvariantCulture keeps '/' as the separator inside the #...# date literal, where a
			// culture-specific format could substitute another separator.
			if (Settings.StartDate.HasValue)
				sqlCommand += string.Format(" AND [Dato] >= #{0}#", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));

			// Sorting is by [FakturaNr], not the derived number, so credit notes sort by the value
			// returned as their CreditInvoiceNumber.
			sqlCommand += " ORDER BY [FakturaNr]";
			IDbCommand command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sqlCommand;
			return command;
		}

		protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
		{
			// A null or empty query returns null without calling the base implementation.
			if (string.IsNullOrEmpty(databaseQuery))
				return null;
			return base.FetchDatabases(connection, databaseQuery);
		}
	}
}
