/*
 * Reads invoices, debtors, addresses and invoice lines from the MDSFAHOD header table and the
 * MDSFALIN line table for the configured client group through the base class's fetch hooks. When
 * cash-invoice criteria are set, FetchInvoices runs the base fetch twice and toggles a per-thread
 * flag that the query builder and GetInvoice both read. The first pass excludes matching rows, and
 * the second returns only those rows, marked as cash invoices. The query builders and the row
 * readers share column positions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

namespace Galsarix.Ics.Client.Sql
{
	public class DaTaxImplementation : TopspeedImplementationBase<DaTaxSettings>
	{
		/// <summary>
		/// The flag is per-thread, so fetches on different threads keep separate pass state. A
		/// ThreadStatic initializer runs only on the first thread, but other threads start at false
		/// anyway.
		/// </summary>
		[ThreadStatic]
		static bool _cashInvoiceMode = false;

		public DaTaxImplementation(DaTaxSettings settings) : base(settings)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");

			// In compatibility mode no debtor-info extender is added, so debtors keep what
			// GetDebtor reads from the invoice row.
			if (!settings.CompatibilityMode)
				Extenders = (Extenders ?? new object[0]).Union(new object[] { new DaTaxDebtorInfoExtender(settings) }).ToArray();
		}

		protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
		{
			var invoices = new List<IVoucher>();

			_cashInvoiceMode = false;
			// AddRange enumerates each pass fully before the flag changes, so every command and
			// row in a pass sees a single flag value.
			invoices.AddRange(base.FetchInvoices(range, exportOpenOnly));

			if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
			{
				_cashInvoiceMode = true;
				invoices.AddRange(base.FetchInvoices(range, exportOpenOnly));
			}

			return invoices;
		}

		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
		{
			var invoice= new Invoice()
			{
				Debtor = debtor,
				DeliveryAddress = GetDeliveryAddress(reader),
				Number = Convert.ToInt32(reader[1]),
				NumberFormatted = reader.ReadString(1),
				Date = ReadClarionDate(reader, 10).GetValueOrDefault(),
				DateDue = ReadClarionDate(reader, 11),
				DebtorReference = reader[9].ToString(),
				Amount = Convert.ToDecimal(reader[14]),
				VatAmount = Convert.ToDecimal(reader[13]),
				NetAmount = Convert.ToDecimal(reader[12]),
				Kid = reader[15].ToString(),
				Text = (reader[16]?.ToString() + Environment.NewLine + reader[17]?.ToString()).Trim()
			};

			// CashInvoice is set only when criteria exist; otherwise it keeps the Invoice default.
			if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
				invoice.CashInvoice = _cashInvoiceMode;

			return invoice;
		}

		protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
		{
			var debtor = new Debtor
			{
				Name = reader[2].ToString(),
				Number = reader[0].ToString(),
			};
			if (!allowEmptyNumber && string.IsNullOrEmpty(debtor.Number))
				return null;

			if (includeAddress)
				debtor.Address = GetAddress(reader);

			return debtor;
		}

		protected override Address GetAddress(IDataReader reader)
		{
			var address = new Address();
			address.Address1 = reader[3].ToString();
			// In compatibility mode only column 4 is read, because columns 5 and 6 then repeat the
			// first address column. Otherwise columns 4 to 6 are joined with commas and the
			// trailing separators are trimmed, so "A", "B", "" becomes "A, B".
			address.Address2 = Settings.CompatibilityMode
				? (reader[4] ?? "").ToString()
				: (reader[4]?.ToString() + ", " + reader[5]?.ToString() + ", " + reader[6]?.ToString()).TrimEnd(new[] { ',', ' ' });
			address.ZipCode = reader[7].ToString();
			address.City = reader[8].ToString();

			return address;
		}

		protected override Address GetDeliveryAddress(IDataReader reader)
		{
			var address = new Address();
			address.Address1 = (reader)[18].ToString();
			// Uses the same layout as GetAddress, moved to delivery columns 18 to 23.
			address.Address2 = Settings.CompatibilityMode
				? ((reader)[19] ?? "").ToString()
				: ((reader)[19]?.ToString() + ", " + (reader)[20]?.ToString() + ", " + (reader)[21]?.ToString()).TrimEnd(new[] { ',', ' ' });
			address.ZipCode = (reader)[22].ToString();
			address.City = (reader)[23].ToString();

			return address;
		}

		protected override System.Data.IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (range == null)
				throw new ArgumentNullException("range");

			var command = connection.CreateCommand();
			var commandText = "select ";
			// Compatibility mode selects f.ADRESSE and f.Leveringsadresse in place of the third
			// and fourth address columns, so every later column keeps its index.
			commandText += " f.KUNDENR CustomerNumber, f.FAKTURANR InvoiceNumber, f.KUNDENAVN Name, f.ADRESSE Address1, f.ADRESSE2, "
				+ (Settings.CompatibilityMode ? "f.ADRESSE, " : "f.ADRESSE3 Adresse3, ")
				+ (Settings.CompatibilityMode ? "f.ADRESSE, " : "f.ADRESSE4 Adresse4, ")
				+ "f.POSTNR ZipCode, f.POSTSTED City, f.KONTAKT Reference, "
				+ "f.FAKTURADATO ClarionInvoiceDate, f.FORFALLSDATO ClarionDueDate, "
				+ "f.FAKTURATOTAL NetAmount, f.FAKTURAMVA VatAmount, f.FAKTURATOTALMVA Amount, "
				+ "f.KID KID, f.Betingelser Text, f.BetInfo Text2, "
				+ "f.Leveringsadresse DeliveryAddress1, f.Leveringsadresse2 DeliveryAddress2, "
				+ (Settings.CompatibilityMode ? "f.Leveringsadresse, " : "f.Leveringsadresse3 DeliveryAddress3, ")
				+ (Settings.CompatibilityMode ? "f.Leveringsadresse, " : "f.Leveringsadresse4 DeliveryAddress4, ")
				+ "f.LeveringsPostNr DeliveryZipCode, f.LeveringsPoststed DeliveryCity "
				+ "from MDSFAHOD f "
				+ "where f.FAKTURANR <> 0"
				+ " and f.GRUPPEID = " + Settings.ClientNumber + "";
			if (exportOpenOnly)
				commandText += " and f.BETALT = 0";
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
				commandText += " and (" + Settings.SqlFilter + ") ";

			if (Settings.StartDate.HasValue)
				commandText += " and f.FAKTURADATO >= " + GetClarionDate(Settings.StartDate.Value).ToString();
			if (range.From.HasValue)
				commandText += " and f.FAKTURANR >= " + range.From.Value;
			if (range.To.HasValue)
				commandText += " and f.FAKTURANR <= " + range.To.Value;

			// With criteria "X = 1", the normal pass appends "and not (X = 1)" and the cash pass
			// appends "and (X = 1)", so the two passes don't overlap.
			if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
			{
				commandText += " and";
				if (!_cashInvoiceMode)
					commandText += " not";
				commandText += " (" + Settings.CashInvoiceCriteria + ")";
			}	

			command.CommandText = commandText;

			return command;
		}

		protected override InvoiceLine GetInvoiceLine(IDataReader reader)
		{
			// Column positions follow the select list of the line query, and a missing total
			// becomes zero.
			return new InvoiceLine
			{
				ProductNumber = reader.ReadString(0),
				Text = reader.ReadString(1),
				Quantity = reader.ReadDecimal(2),
				NetAmount = reader.ReadDecimal(3),
				VatAmount = reader.ReadDecimal(4),
				Amount = reader.ReadDecimal(5).GetValueOrDefault()
			};
		}

		protected override System.Data.IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
		{
			// Invoice numbers go directly into an IN list, so 101 and 102 give IN (101,102).
			var invoiceNos = string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray());

			var command = connection.CreateCommand();
			// {1} is the line table and {2} the header table, joined on order id and client group.
			// The header's invoice number comes back as column 6 for FindInvoiceByLine.
			var commandText = string.Format("SELECT VARENR ProductNumber, BESKRIVELSE Text, ANTALL Quantity, SUBTOTAL NetAmount, MVA VatAmount, TOTAL Amount, FAKTURANR InvoiceNumber " +
					"FROM {1}, {2} " +
					"WHERE {1}.ORDERID = {2}.ORDERID AND {1}.GRUPPEID = {2}.GRUPPEID AND {1}.GRUPPEID = " + Settings.ClientNumber + " AND {2}.FAKTURANR IN ({0})",
					invoiceNos, "MDSFALIN", "MDSFAHOD");
			command.CommandText = commandText;

			return command;
		}

		protected override Invoice FindInvoiceByLine(IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
		{
			// Each line is linked back to its invoice by the number in column 6, and a line
			// without one fails the read.
			var invoiceNumber = invoiceLineReader.ReadString(6);
			if (string.IsNullOrEmpty(invoiceNumber))
				throw new Exception("Invoice number could not be read");

			return FindInvoiceByNumber(invoiceNumber, invoices);
		}
	}
}
