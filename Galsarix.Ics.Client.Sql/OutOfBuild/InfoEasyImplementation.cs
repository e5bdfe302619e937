/*
 * Connects the invoice export and ledger posting pipeline to an InfoEasy SQL Server database. On
 * the read side, one SQL statement selects ledger entries with customer details, and the entry's
 * text code then decides whether each row is an invoice, an interest note or a payment.
 * Non-invoice rows lose their invoice number. On the write side, ledger transactions are grouped
 * by calendar month. Each month goes through three stored procedures in a fixed order: create a
 * batch, add every transaction to it, and finish it. Every procedure must echo the batch id back,
 * or the run stops with an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using VoucherType = Galsarix.Ics.Library.VoucherType;
using VoucherTypeExtensions = Galsarix.Ics.Library.VoucherTypeExtensions;

namespace Galsarix.Ics.Client.Sql
{
	public class InfoEasyImplementation : SqlImplementationBase<InfoEasySettings>
	{
		/// <summary>
		/// Used only when delivering vouchers, to express amounts in NOK and to look up the
		/// exchange rate.
		/// </summary>
		private readonly ICurrencyRateProvider _currencyRates;
		/// <summary>
		/// Text codes treated as invoices or credit notes. The same array drives both the type
		/// decision in GetVoucherType and the IN filter in the select statement.
		/// </summary>
		private readonly int[] _invoiceVoucherTypes = new[] { 3, 4, 43, 44 };
		/// <summary>
		/// Text codes reported as interest notes.
		/// </summary>
		private readonly int[] _interestNoteVoucherTypes = new[] { 13, 51 };

		/// <summary>
		/// Both arguments are required; a null one raises ArgumentNullException.
		/// </summary>
		public InfoEasyImplementation(InfoEasySettings settings, ICurrencyRateProvider currencyRates)
			: base(settings)
		{
			_currencyRates = currencyRates;

			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			if (currencyRates == null)
			{
				throw new ArgumentNullException("currencyRates");
			}
		}

		/// <summary>
		/// Printed documents are attached only for a full export with PrintedDocumentPathFormat
		/// set. In that case the base rows are fetched with exportOpenOnly false, and the results
		/// are passed to FileInvoiceReader together with the path format.
		/// </summary>
		protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
		{
			if (exportOpenOnly || string.IsNullOrEmpty(Settings.PrintedDocumentPathFormat))
			{
				return base.FetchInvoiceRanges(ranges, exportOpenOnly);
			}
			return FileInvoiceReader.GetPrintedDocuments(base.FetchInvoiceRanges(ranges, false), Settings.PrintedDocumentPathFormat);
		}

		/// <summary>
		/// For example, code 4 falls back to the base mapping, code 51 gives InterestNote, and any
		/// other code, such as 1, is reported as Payment.
		/// </summary>
		protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
		{
			var voucherTypeCode = reader.ReadInt("VoucherTypeCode");
			if (_invoiceVoucherTypes.Contains(voucherTypeCode))
			{
				return base.GetVoucherType(reader, invoice);
			}
			if (_interestNoteVoucherTypes.Contains(voucherTypeCode))
			{
				return Ics.Library.VoucherType.InterestNote;
			}
			return Ics.Library.VoucherType.Payment;
		}

		/// <summary>
		/// The base class builds the invoice first, so the number is cleared only after the voucher
		/// type has already been decided.
		/// </summary>
		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
		{
			var invoice = base.GetInvoice(reader, debtor, range);
			if (!VoucherTypeExtensions.IsInvoice(invoice.VoucherType) && !String.IsNullOrEmpty(invoice.InvoiceNumber))
			{
				// Never invoice numbers for interest notes and other document types
				// InvoiceNumber is combination of anapost / kredittanapost + stt, so we should not export credit note numbers and PaymentNumbers in the InvoiceNumber field 
				invoice.InvoiceNumber = null;
			}
			return invoice;
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}

			// The statement is assembled in a fixed order: optional TOP, column list, optional
			// flag columns, joins, filters, and finally ORDER BY.
			var sql = new StringBuilder("SELECT ");

			if (Settings.MaximumRows.HasValue)
			{
				// No trailing space is added here, because the next appended text begins with one.
				sql.Append("TOP " + Settings.MaximumRows.Value);
			}

			sql.Append(@" D1.F_FIRMA as CompanyNumber,
	D1.BilagsNummer AS VoucherNumber,
	D1.BilagsDato InvoiceDate,
	D1.PostNummer as InvoiceNumber,
	D1.ForfallsDato as DueDate,
	D1.TekstKode as VoucherTypeCode,
	D1.OpprBelopOrginal as Amount, ");
			if (exportOpenOnly)
			{
				sql.Append("D1.RestBelopOrginal as Remainder, ");
			}
			// The Text column is taken from at most one matching Reskontro_PR row. That row must
			// agree with the entry on company, account, post, voucher, date, period, year,
			// original amount and text code, and the column is NULL when no row matches.
			sql.Append(@"D1.ValutaKode Currency,
	D1.KidfeltOCR Kid,
    (select top 1 PR.Tekst from Reskontro_PR PR
		    where PR.F_FIRMA = D1.F_FIRMA
		    and PR.KontoNummer = D1.ReskontroNummer
		    and PR.PostNummer = D1.PostNummer
		    and PR.BilagsNummer = D1.BilagsNummer
		    and PR.Dato = D1.BilagsDato
		    and PR.Periode = D1.Periode
		    and PR.Aar = D1.Ar
		    and PR.BelopOrgValuta = D1.OpprBelopOrginal
		    and PR.TekstKode = D1.TekstKode) as Text,
	D1.ReskontroNummer as CustomerNumber,
	NV.Navn AS Name,
	NV.Referanse as Reference,
	NV.Adresse1 AS Address1,
	NV.Adresse2 AS Address2,
	NV.PostStedNummer AS ZipCode,
	NV.PostSted City,
	NV.Telefon Phone,
	NV.MobilTelefon CellPhone,
	NV.Email Email,
	NV.OrgNummer OrganisationNumber,
	NV.LandKode CountryCode");

			// Each optional criterion becomes a 1/0 column evaluated per row. The column is
			// absent, not zero, when the setting is empty.
			if (!String.IsNullOrEmpty(Settings.CashInvoiceCriteria))
			{
				sql.Append(", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice");
			}

			if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
			{
				sql.Append(", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring");
			}
			if (!String.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
			{
				sql.Append(", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring");
			}

			sql.Append(@" FROM PostMotPost_D1 D1
INNER JOIN FirmaMaster_UF UF ON D1.F_FIRMA = UF.FirmaNummer
INNER JOIN BedriftsPar_QB QB ON D1.F_FIRMA = QB.F_FIRMA
INNER JOIN ReskontroOppl_H1 H1 ON H1.F_FIRMA = D1.F_FIRMA AND H1.ReskontroNummer = D1.ReskontroNummer
LEFT JOIN Navn_NV NV ON UF.Dictionary_ID = NV.NVDictionary_ID AND NV.NavnNummer = H1.NavnNummer
WHERE D1.Indikator = 0");


			// Open-only mode selects any entry with a non-zero remainder, whatever its text code.
			// A full export is limited to the invoice text codes.
			if (exportOpenOnly)
			{
				sql.Append(" AND D1.RestBelopOrginal <> 0 AND D1.RestBelopOrginal IS NOT NULL");
			}
			else
			{
				sql.Append(" AND D1.TekstKode IN (" + String.Join(",", _invoiceVoucherTypes) + ")");
			}

			// Both bounds are inclusive numeric comparisons on the voucher number, and either one
			// may be given alone.
			if (range.From.HasValue)
			{
				sql.Append(" AND D1.BilagsNummer >= " + range.From.Value);
			}
			if (range.To.HasValue)
			{
				sql.Append(" AND D1.BilagsNummer <= " + range.To.Value);
			}

			if (Settings.StartDate.HasValue)
			{
				sql.Append(" AND D1.BilagsDato >= '" + Settings.StartDate.Value.ToString("yyyy-MM-dd") + "'");
			}

			if (!String.IsNullOrEmpty(Settings.SqlFilter))
			{
				sql.Append(" AND (" + Settings.SqlFilter + ")");
			}

			if (Settings.CompanyNumber.HasValue)
			{
				sql.Append(" AND D1.F_FIRMA = " + Settings.CompanyNumber.Value);
			}

			sql.Append(" ORDER BY D1.BilagsNummer");

			// The command is bound to the caller's transaction, and the caller owns the command's
			// disposal.
			var command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sql.ToString();
			return command;
		}

		protected override BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
		{
			// Transactions from all vouchers are flattened and then grouped by the first day of
			// their month. Any two dates in the same year and month therefore land in one batch,
			// named "… yyyy-MM".
			var transactions = vouchers.SelectMany(v => v.LedgerTransactions).ToCollection();

			//get months
			foreach (var transactionMonth in transactions.GroupBy(t => new DateTime(t.Date.Year, t.Date.Month, 1)))
			{
				// Somewhat silly name for the batch , but followed infoeasy practices and identifies the batch uniquely: "melvilio yyyy-MM-period":
				var batchName = "melvilio " + transactionMonth.Key.ToString("yyyy-MM");

				int masterId;
				// The casts require SQL Server types; any other IDbConnection or IDbTransaction
				// throws InvalidCastException here.
				using (var createBatchCommand = new SqlCommand("IeImportMasterNy", (SqlConnection)connection, (SqlTransaction)transaction))
				{
					createBatchCommand.CommandType = CommandType.StoredProcedure;

					createBatchCommand.Parameters.AddWithValue("@Firmanummer", Settings.CompanyNumber);
					createBatchCommand.Parameters.AddWithValue("@Bunkenummer", 0); //springs ut av seg selv, kan ikke samme noe sted
					createBatchCommand.Parameters.AddWithValue("@År", transactionMonth.Key.Year);
					createBatchCommand.Parameters.AddWithValue("@Periode", transactionMonth.Key.Month);
					createBatchCommand.Parameters.AddWithValue("@Tekst", batchName);
					createBatchCommand.Parameters.AddWithValue("@BunkeType", 1);
					createBatchCommand.Parameters.AddWithValue("@BrukerNavn", "melvilio.no");
					// The stored procedure returns the new batch's master id, which every later
					// call for this month must use and get back.
					masterId = createBatchCommand.ExecuteScalar().ToInt32();

					if (masterId < 1)
					{
						throw new Exception("Expected a positive masterId for batch " + batchName + ", got " + masterId);
					}
				}

				foreach (var ledgerTransaction in transactionMonth)
				{
					// Each transaction is added through a separate procedure call inside the
					// caller's transaction. A mismatching returned id throws, leaving rollback to
					// the caller.
					using (var addTransactionCommand = new SqlCommand("IeImportTransNy", (SqlConnection)connection, (SqlTransaction)transaction))
					{
						addTransactionCommand.CommandType = CommandType.StoredProcedure;

						//kontoKode => R = reskontro, H = hovedbok
						//TekstKode => 1 = INNBET 3/4 = FAKT/KFAKT 13 

						addTransactionCommand.Parameters.AddWithValue("@MasterID", masterId);
						addTransactionCommand.Parameters.AddWithValue("@Aar", ledgerTransaction.Date.Year);
						addTransactionCommand.Parameters.AddWithValue("@BilagNummer", ledgerTransaction.VoucherNumber);
						addTransactionCommand.Parameters.AddWithValue("@PostNummer", ledgerTransaction.VoucherNumber);
						addTransactionCommand.Parameters.AddWithValue("@BilagDato", ledgerTransaction.Date);
						addTransactionCommand.Parameters.AddWithValue("@ForfallDato", ledgerTransaction.DateDue);
						// An explicit text code on the transaction wins. Otherwise the code comes
						// from the voucher type, and that lookup throws for any type other than
						// invoice, credit note or interest note.
						addTransactionCommand.Parameters.AddWithValue("@TekstKode", ledgerTransaction.VoucherTypeCode.GetValueOrDefault(() => GetDefaultVoucherTypeCode(ledgerTransaction.VoucherType)));
						addTransactionCommand.Parameters.AddWithValue("@MomsKode", ledgerTransaction.TaxCode);
						// General ledger lines are posted with "H"; every other ledger type is
						// posted with "R".
						addTransactionCommand.Parameters.AddWithValue("@KontoKode", (ledgerTransaction.LedgerType == LedgerType.GeneralLedger) ? "H" : "R");
						addTransactionCommand.Parameters.AddWithValue("@KontoNummer", ledgerTransaction.AccountNumber.ToInt32());
						addTransactionCommand.Parameters.AddWithValue("@DimensjonA", null);
						addTransactionCommand.Parameters.AddWithValue("@DimensjonB", null);
						addTransactionCommand.Parameters.AddWithValue("@DimensjonC", null);
						addTransactionCommand.Parameters.AddWithValue("@DimensjonD", null);
						addTransactionCommand.Parameters.AddWithValue("@IDNummer", null);
						addTransactionCommand.Parameters.AddWithValue("@KontoKodeMotkonto", null); // ? for skattekonto
						addTransactionCommand.Parameters.AddWithValue("@MotKontoNummer", null);
						// A transaction with no currency is treated as NOK.
						var valutaKode = ledgerTransaction.Currency.GetValueOrDefault("NOK");

						// Base amounts supposedly in base currency (NOK)
						addTransactionCommand.Parameters.AddWithValue("@BelopInnenlandsk", _currencyRates.Convert(ledgerTransaction.GetAmount(), valutaKode, "NOK", ledgerTransaction.Date));
						addTransactionCommand.Parameters.AddWithValue("@ValutaKode", valutaKode);
						addTransactionCommand.Parameters.AddWithValue("@ValutaKurs", _currencyRates.GetCurrencyRate(ledgerTransaction.Date, "NOK", valutaKode));
						addTransactionCommand.Parameters.AddWithValue("@Belop", ledgerTransaction.GetAmount());
						addTransactionCommand.Parameters.AddWithValue("@Tekst", ledgerTransaction.Text.MaxLength(50));
						addTransactionCommand.Parameters.AddWithValue("@HovedProsjekt", null);
						addTransactionCommand.Parameters.AddWithValue("@ProsjektNummer", ledgerTransaction.ProjectCode.IfNoLongerThan(20));
						addTransactionCommand.Parameters.AddWithValue("@ProsjektArt", null);
						addTransactionCommand.Parameters.AddWithValue("@ProsjektAntall", null);
						addTransactionCommand.Parameters.AddWithValue("@ProsjektAnsattNummer", null);
						addTransactionCommand.Parameters.AddWithValue("@ProsjektLonnsArt", null);
						addTransactionCommand.Parameters.AddWithValue("@ProsjektTimer", null);
						addTransactionCommand.Parameters.AddWithValue("@ProsjektLonnsPeriode", null);
						addTransactionCommand.Parameters.AddWithValue("@Referanse ", null);
						addTransactionCommand.Parameters.AddWithValue("@KID", ledgerTransaction.Kid);
						addTransactionCommand.Parameters.AddWithValue("@AttestSaksbehandlerID", null);
						addTransactionCommand.Parameters.AddWithValue("@AttestMomsKode", null);
						addTransactionCommand.Parameters.AddWithValue("@AttestKontoHovedbok", null);
						addTransactionCommand.Parameters.AddWithValue("@AttestDimensjonA", null);
						addTransactionCommand.Parameters.AddWithValue("@AttestDimensjonB", null);
						addTransactionCommand.Parameters.AddWithValue("@AttestDimensjonC", null);
						addTransactionCommand.Parameters.AddWithValue("@AttestDimensjonD", null);
						addTransactionCommand.Parameters.AddWithValue("@AttestIDNummer", null); // kunde id
						addTransactionCommand.Parameters.AddWithValue("@AttestHovedProsjekt", null);
						addTransactionCommand.Parameters.AddWithValue("@AttestProsjekt", null);
						addTransactionCommand.Parameters.AddWithValue("@AttestProsjektArt", null);
						addTransactionCommand.Parameters.AddWithValue("@WorkflowLink", null);
						addTransactionCommand.Parameters.AddWithValue("@Idnr", null);
						addTransactionCommand.Parameters.AddWithValue("@IdType", null);
						addTransactionCommand.Parameters.AddWithValue("@VidereFakturer", null);
						addTransactionCommand.Parameters.AddWithValue("@FakturaType", null);
						addTransactionCommand.Parameters.AddWithValue("@Artikkel", null);
						addTransactionCommand.Parameters.AddWithValue("@Diverse1", null);
						addTransactionCommand.Parameters.AddWithValue("@Diverse2", null);
						addTransactionCommand.Parameters.AddWithValue("@Diverse3", null);
						// Only debtor ledger lines name the invoiced customer; other lines pass
						// null.
						addTransactionCommand.Parameters.AddWithValue("@FaktKunde", ledgerTransaction.LedgerType == LedgerType.Debtor ? ledgerTransaction.AccountNumber.ToInt32() : (int?)null);
						addTransactionCommand.Parameters.AddWithValue("@Mengde", null);
						addTransactionCommand.Parameters.AddWithValue("@KontoKostnad", null);
						var id = (addTransactionCommand.ExecuteScalar()).ToInt32();
						if (id != masterId)
						{
							throw new Exception(id + " was returned instead of masterId " + masterId + " when adding transaction " + ledgerTransaction + " to batch " + batchName);
						}
					}
				}

				// Finishing the batch is the last step for the month and must also return the same
				// master id.
				using (var finishVoucherCommand = new SqlCommand("IeImportFerdig", (SqlConnection)connection, (SqlTransaction)transaction))
				{
					finishVoucherCommand.CommandType = CommandType.StoredProcedure;
					finishVoucherCommand.Parameters.AddWithValue("@Firmanummer", Settings.CompanyNumber);
					finishVoucherCommand.Parameters.AddWithValue("@MasterID", masterId);
					var id = (finishVoucherCommand.ExecuteScalar()).ToInt32();
					if (id != masterId)
					{
						throw new Exception(id + " was returned instead of masterId " + masterId + " when completing batch " + batchName);
					}
				}
			}

			// No BookPaymentsResult is built; callers receive null after all months have been
			// posted.
			return null;
		}

		/// <summary>
		/// Codes are returned as strings: invoice "3", credit note "4", interest note "13". Every
		/// other type throws NotSupportedException.
		/// </summary>
		public string GetDefaultVoucherTypeCode(VoucherType voucherType)
		{
			if (voucherType == VoucherType.Invoice)
			{
				return "3";
			}
			if (voucherType == VoucherType.CreditNote)
			{
				return "4";
			}
			if (voucherType == VoucherType.InterestNote)
			{
				return "13";
			}
			throw new NotSupportedException("No known default voucher type " + voucherType);
		}
	}
}
