/*
 * Reads invoices from table ORFD0071 in a SQL Server database and adapts each row. The address is
 * parsed from two address columns by AddressExtractor, with the country fixed to NO. Delivery
 * dates before 1900 are dropped, and the language is set to NO. Only a full export is supported:
 * open-only export throws.
 */
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using System;
using System.Data;
using System.Globalization;

namespace Galsarix.Ics.Client.Sql
{
	public class BravoImplementation : SqlImplementationBase<BravoSettings>
	{
		/// <summary>
		/// Matches the yyyymmdd strings that CONVERT style 112 produces for the date columns in the
		/// query.
		/// </summary>
		protected override string StringDateFormat { get; } = "yyyyMMdd";

		public BravoImplementation(BravoSettings settings) : base(settings)
		{
		}

		protected override Address GetAddress(IDataReader reader)
		{
			// The two address columns are joined with a newline so the extractor sees them as
			// separate lines.
			var address = _addressExtractor
				.Extract(reader.ReadString("AddressLine1") + Environment.NewLine + reader.ReadString("AddressLine2"), false)
				.AsWcfAddress();
			// A null result from the extractor is passed on unchanged, without a country code.
			if (address != null)
			{
				address.CountryCode = "NO";
			}
			return address;
		}

		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
		{
			var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
			// Dates before 1900-01-01, such as 0001-01-01, are treated as no delivery date. A null
			// date fails the comparison and stays null.
			if (invoice.DeliveryDate < new DateTime(1900, 1, 1))
			{
				invoice.DeliveryDate = null;
			}
			invoice.LanguageCode = "NO";
			return invoice;
		}

		private readonly AddressExtractor _addressExtractor = new AddressExtractor();

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (exportOpenOnly)
			{
				// This check runs before the range check and before any command is created.
				throw new NotSupportedException(GetType().FullName + " does only support ExportOpenOnly=false");
			}

			if (range == null) throw new ArgumentNullException(nameof(range));

			var cmd = connection.CreateCommand();
			cmd.Transaction = transaction;
			// {0} and {1} are filled in last with the database name and ObjectOwner. CashInvoice
			// is 1 for every FAKT_TYPE other than 'K', and NetAmount is SUM minus MVA.
			var query = @"SELECT 
NR InvoiceNumber,
KUNDENR CustomerNumber,
DERESREF Reference,
KUNDENAVN Name,
KUNDEADRESSE AddressLine1,
KUNDEPOST AddressLine2,
VAL CurrencyCode,
TLF Phone,
CONVERT(varchar(8), DATO, 112) InvoiceDate,
CONVERT(varchar(8), FORFALL, 112) DueDate,
CONVERT(varchar(8), LEVDATO, 112) DeliveryDate,
SUM Amount,
SUM - MVA NetAmount,
MVA VatAmount,
CASE WHEN (FAKT_TYPE <> 'K') THEN 1 ELSE 0 END CashInvoice,
TEKST Text,
TLF Phone, 
EPOST Email
from [{0}].[{1}].[ORFD0071] 
where 1=1 ";

			if (!String.IsNullOrEmpty(Settings.SqlFilter))
			{
				// The filter is added before the final string.Format, so any literal braces in it
				// must be doubled.
				query += " and (" + Settings.SqlFilter + ") ";
			}
			if (range.From.HasValue)
			{
				query += " and NR >= " + range.From.Value;
			}
			if (range.To.HasValue)
			{
				query += " and NR <= " + range.To.Value;
			}
			if (Settings.StartDate.HasValue)
			{
				query += string.Format(" AND DATO >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
			}

			query += " order by NR";

			// The database name comes from transaction.Connection, so this method needs a non-null
			// transaction.
			cmd.CommandText = string.Format(query, transaction.Connection.Database, Settings.ObjectOwner);
			return cmd;
		}
	}
}
