/*
 * Reads invoice headers from the FAKTU972 table for the configured client group through the base
 * class's query and row-reading hooks. Debtors are built with only their number, and the extender
 * registered in the constructor later fills in name, address and phone.
 */
using System;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
	public class DaTaxFaktura2000Implementation : TopspeedImplementationBase<DaTaxFaktura2000Settings>
	{
		public DaTaxFaktura2000Implementation(DaTaxFaktura2000Settings settings)
			: base(settings)
		{
			// Union appends the debtor-info extender to any extenders the base class set, and
			// drops duplicates by default equality.
			Extenders = (Extenders ?? new object[0]).Union(new object[] { new DaTaxFaktura2000DebtorInfoExtender(settings) }).ToArray();
		}

		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
		{
			return new Invoice()
			{
				Debtor = debtor,
				Number = reader.ReadInt(1),
				Date = ReadClarionDate(reader, 2).GetValueOrDefault(DateTime.Today),
				DateDue = ReadClarionDate(reader, 3),
				NetAmount = reader.ReadDecimal(4),
				VatAmount = reader.ReadDecimal(5),
				Amount = reader.ReadDecimal(6).GetValueOrDefault(),
				Kid = reader.ReadString(7),
			};
		}

		protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
		{
			var debtor = new Debtor
			{
				Number = reader.ReadString(0),
			};
			if (!allowEmptyNumber && string.IsNullOrEmpty(debtor.Number))
				return null;

			return debtor;
		}

		protected override System.Data.IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (range == null)
				throw new ArgumentNullException("range");
			// Cash-invoice splitting is not available for this table, so any configured criteria
			// stop the query from being built.
			if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
				throw new NotSupportedException();

			var command = connection.CreateCommand();
			var commandText = "select ";
			commandText += " f.KUNDENR CustomerNumber, f.FAKTURANR InvoiceNumber, f.FAKTURADATO ClarionInvoiceDate, f.FORFALLSDATO ClarionDueDate, "
				+ "f.FAKTURATOTAL NetAmount, f.FAKTURAMVA VatAmount, f.FAKTURATOTALMVA Amount, "
				+ "f.KID KID "
				+ "from FAKTU972 f "
				+ "where f.SKREVETUT = 1 AND f.FAKTURANR <> 0 AND f.GRUPPEID = " + Settings.ClientNumber + ""; 
			if (exportOpenOnly)
				commandText += " and f.BETALT = 0";
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
				commandText += " and (" + Settings.SqlFilter + ") ";

			if (Settings.StartDate.HasValue)
				commandText += " and f.FAKTURADATO >= " + GetClarionDate(Settings.StartDate.Value).ToString();
			// Range bounds are inclusive, so From 100 and To 200 add ">= 100" and "<= 200" on the
			// invoice number.
			if (range.From.HasValue)
				commandText += " and f.FAKTURANR >= " + range.From.Value;
			if (range.To.HasValue)
				commandText += " and f.FAKTURANR <= " + range.To.Value;

			command.CommandText = commandText;

			return command;
		}

		protected override System.Data.IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
		{
			return null;
		}
	}
}
