/*
 * Reads receivables from an InfoEasy SQL Server database and writes ledger batches back into it,
 * as a set of overrides on SqlImplementationBase. Invoice and payment reads share one query
 * builder, CreateSelectTransactionsQuery, which switches between an open-items source (alias D1)
 * and a full transaction source (alias PR) and filters by voucher type code lists fixed in the
 * constructor. Rows are mapped through GetInvoice, which GetPayment reuses, together with
 * GetVoucherType and OnInvoiceRead, and printed documents are loaded from HTTP or the file system.
 * DeliverVouchers posts transactions per calendar month through three stored procedures that must
 * each echo the batch id. Invoice lines come from a separate five-part UNION query built by
 * SelectInvoiceLinesQuery.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using Galsarix.Ics.Library;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.Client.Sql
{
	/// <summary>
	/// Import from InfoEasy SQL Server/Express database
	/// </summary>
	public class InfoEasyImplementation : SqlImplementationBase<InfoEasySettings>
	{
		/// <summary>
		/// Codes that GetVoucherType maps to InterestNote. Unlike the invoice and payment lists,
		/// this list is fixed and never read from settings.
		/// </summary>
		private readonly int[] _interestNoteVoucherTypes = new[] { 13, 51 };
		/// <summary>
		/// Used only by DeliverVouchers, to convert amounts to NOK and to look up the rate stored
		/// with each transaction.
		/// </summary>
		private readonly ICurrencyRateProvider _currencyRates;
		/// <summary>
		/// Codes that count as invoices. They select rows for invoice queries, drive the
		/// VoucherNumber, InvoiceNumber and CreditInvoiceNumber CASE expressions, and make
		/// GetVoucherType defer to the base class.
		/// </summary>
		private readonly int[] _invoiceVoucherTypes;
		/// <summary>
		/// Codes selected by the payment query; nothing else in this class reads them.
		/// </summary>
		private readonly int[] _paymentVoucherTypes;

		/// <summary>
		/// The base constructor receives settings before the null checks below run, and
		/// _currencyRates is assigned before its own check.
		/// </summary>
		public InfoEasyImplementation(InfoEasySettings settings, ICurrencyRateProvider currencyRates) : base(settings)
		{
			this._currencyRates = currencyRates;
			if (settings == null) throw new ArgumentNullException(nameof(settings));
			if (currencyRates == null) throw new ArgumentNullException(nameof(currencyRates));
			// A null or empty setting string falls back to the built-in codes 3, 4, 43 and 44.
			// Otherwise the string goes to ParseVoucherTypes, and its result replaces the defaults
			// entirely rather than adding to them.
			_invoiceVoucherTypes = settings.InvoiceVoucherTypes.IsNullOrEmpty()
				// ReSharper disable once AssignNullToNotNullAttribute
				? new[] { 3, 4, 43, 44 }
				: ParseVoucherTypes(settings.InvoiceVoucherTypes);
			// Same rule for payments: the default codes are 6 and 7 unless the setting holds a
			// value.
			_paymentVoucherTypes = settings.PaymentVoucherTypes.IsNullOrEmpty()
				// ReSharper disable once AssignNullToNotNullAttribute
				? new[] { 6, 7 }
				: ParseVoucherTypes(settings.PaymentVoucherTypes);
		}

		/// <summary>
		/// Printed documents are attached by path format only for full exports with a configured
		/// format. Deduplicator wraps the sequence in both modes.
		/// </summary>
		protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
		{
			// We need to clean up for duplicates that may appear because invoices can appear as both a D1 item and as a received
			// prepayment (9 series)
			IEnumerable<IVoucher> invoices = base.FetchInvoiceRanges(ranges, exportOpenOnly);
			// Open-receivables listings skip this path-based lookup, which matches GetInvoice
			// skipping printed documents in that mode.
			if (!exportOpenOnly && !string.IsNullOrEmpty(Settings.PrintedDocumentPathFormat))
				invoices = FileInvoiceReader.GetPrintedDocuments(invoices, Settings.PrintedDocumentPathFormat);
			return new Deduplicator(invoices);
		}

		/// <summary>
		/// Classifies a row by its VoucherTypeCode column. A configured invoice code lets the base
		/// class decide, 13 or 51 gives InterestNote, and anything else, for example the default
		/// payment code 6, becomes OtherIncome.
		/// </summary>
		protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
		{
			int voucherType = reader.ReadInt("VoucherTypeCode");
			return _invoiceVoucherTypes.Contains(voucherType)	? base.GetVoucherType(reader, invoice)
				: _interestNoteVoucherTypes.Contains(voucherType) ? VoucherType.InterestNote
				: VoucherType.OtherIncome;
		}

		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
		{
			// The base class builds the invoice first, so VoucherType is already set when the
			// checks below inspect it.
			var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

			// Stop incorrectly reporting invoice numbers on open receivables that are not invoices.
			if (exportOpenOnly && !invoice.VoucherType.IsInvoice() && !string.IsNullOrEmpty(invoice.InvoiceNumber))
				invoice.InvoiceNumber = null;

			// No point in retrieving printed invoices if it's a listing.
			if (!exportOpenOnly) GetPrintedInvoice(invoice, reader.ReadString("PrintedDocumentUrl")).WaitForResult();
			// The blocking wait above has finished the async fetch by this point, so
			// PrintedInvoice and Attachments are filled in before the invoice is returned.
			return invoice;
		}

		/// <summary>
		/// Copies the two dimension columns into invoice properties under the same
		/// InfoEasy.DimensionA and InfoEasy.DimensionB keys that DeliverVouchers looks up on
		/// transactions. Blank values are not added.
		/// </summary>
		protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
		{
			properties.AddIfNotNullOrWhiteSpace("InfoEasy.DimensionA", reader.ReadString("DimensionA"));
			properties.AddIfNotNullOrWhiteSpace("InfoEasy.DimensionB", reader.ReadString("DimensionB"));
		}

		/// <summary>
		/// A value starting with http in any letter case, which includes https, is downloaded and
		/// set as the printed invoice only. Any other value is treated as a file system path, which
		/// also yields extra attachments. A null or empty value leaves the invoice unchanged.
		/// </summary>
		private static async Task GetPrintedInvoice(Invoice voucher, string printedDocumentUrl)
		{
			if (printedDocumentUrl.IsNullOrEmpty()) return;
			if (printedDocumentUrl.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
			{
				voucher.PrintedInvoice = (await FileInvoiceReader.GetPrintedDocumentFromHttpAddress(voucher, printedDocumentUrl)).AsWcfAttachment();
			}
			else
			{
				// The out parameter supplies the additional files assigned on the next line. A
				// null conversion result leaves Attachments null through the ?. operator.
				voucher.PrintedInvoice = FileInvoiceReader.GetPrintedDocumentFromFileSystemPath(out var attachments, printedDocumentUrl, false, false).AsWcfAttachment();
				voucher.Attachments = attachments.AsWcfAttachments()?.ToArray();
			}
		}

		/// <summary>
		/// Invoice reads use the invoice code list, and exportOpenOnly chooses between the
		/// open-items query and the full transaction query.
		/// </summary>
		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (connection == null) throw new ArgumentNullException(nameof(connection));
			return connection.CreateCommand(transaction, CreateSelectTransactionsQuery(exportOpenOnly, range, _invoiceVoucherTypes));
		}

		/// <summary>
		/// Payments always use the full transaction query, never the open-items variant, filtered
		/// by the payment code list.
		/// </summary>
		protected override IDbCommand CreateSelectPaymentsCommand([NotNull] IDbConnection connection, IDbTransaction transaction, Range range)
		{
			if (connection == null) throw new ArgumentNullException(nameof(connection));
			return connection.CreateCommand(transaction, CreateSelectTransactionsQuery(false, range, _paymentVoucherTypes));
		}

		/// <summary>
		/// Reuses GetInvoice with no range and exportOpenOnly false. Payments therefore also go
		/// through the printed-document lookup, and the open-items invoice number rule never
		/// applies to them.
		/// </summary>
		protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
		{
			var payment = GetInvoice(reader, debtor, null, false);

			// Set payment.InvoiceNumber to the value of payment.CreditInvoiceNumber if and only if 1) payment.InvoiceNumber is empty, and 2) payment.CreditInvoiceNumber doesn't contain the formatted number.
			// This is to accommodate both credit cards payments, with the original invoice number specified in the PostNummer field, and credit notes, where the original invoice number must be place in the CreditInvoiceNumber field.
			if (payment.CreditInvoiceNumber.IsNotNullOrEmpty())
			{
				// Whatever this condition decides, CreditInvoiceNumber is nulled right after it,
				// so a non-empty credit reference never leaves this method.
				if (payment.InvoiceNumber.IsNullOrEmpty() && payment.InvoiceNumber != payment.NumberFormatted)
					payment.InvoiceNumber = payment.CreditInvoiceNumber;
				payment.CreditInvoiceNumber = null;
			}
			return payment;
		}

		/// <param name="exportOpenOnly">if true, queries uninvoiced debtors (PostMotPost_D1) to write to the open receivables list.</param>
		/// <param name="voucherTypes">The <see cref="int"/> voucher type codes to look for. This is <see cref="_invoiceVoucherTypes"/> for invoices or <see cref="_paymentVoucherTypes"/> for payments.</param>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Only integer values are formatted into the query.")]
		public string CreateSelectTransactionsQuery(bool exportOpenOnly, Range range, IEnumerable<int> voucherTypes)
		{
			// Each column name below switches between the D1 and PR aliases, so one builder serves
			// both the open-items query, with D1 as the main table, and the full export, with PR
			// as the main table. The output aliases are the same in both cases, which lets one row
			// mapping read either result.
			var dateColumn = exportOpenOnly ? "D1.BilagsDato" : "PR.Dato";
			var dueDateColumn = exportOpenOnly ? "D1.ForfallsDato" : "PR.ForfallsDato";
			var companyColumn = exportOpenOnly ? "D1.F_FIRMA" : "PR.F_FIRMA";
			var debtorColumn = exportOpenOnly ? "D1.ReskontroNummer" : "PR.KontoNummer";
			var currencyColumn = exportOpenOnly ? "D1.ValutaKode" : "PR.ValutaKode";
			var voucherTypeColumn = exportOpenOnly ? "D1.TekstKode" : "PR.TekstKode";
			var amountColumn = exportOpenOnly ? "D1.OpprBelopOrginal" : "PR.BelopOrgValuta";
			var invoiceNumberColumn = exportOpenOnly ? "D1.PostNummer" : "PR.PostNummer";
			var voucherNumberColumn = exportOpenOnly ? "D1.BilagsNummer" : "PR.BilagsNummer";
			var sel = "SELECT ";
			// MaximumRows inserts TOP n straight after SELECT. For n = 500 the text starts SELECT
			// TOP 500, followed by the company column.
			if (Settings.MaximumRows.HasValue) sel += "TOP " + Settings.MaximumRows.Value;
			// VoucherNumber is PostNummer for invoice-type rows with a non-negative amount and a
			// positive PostNummer; otherwise it is BilagsNummer. With the default codes, a type 3
			// row with amount 500, PostNummer 1001 and BilagsNummer 77 yields 1001, and the same
			// row with amount -500 yields 77. ImportedInvoices drops the amount test, so that -500
			// row yields 1001 as well. The expression is reused for range filtering and ORDER BY.
			var voucherNumberCaseStatement = "(CASE WHEN " + voucherTypeColumn + " IN (" + string.Join(",", _invoiceVoucherTypes) + ") AND " + amountColumn + " >= 0 AND " + invoiceNumberColumn + " > 0 THEN " + invoiceNumberColumn + " ELSE " + voucherNumberColumn + " END)";
			// When configured to import invoices instead of mirroring invoice numbers, for better search results use the invoice number.
			if (Settings.ImportedInvoices)
				voucherNumberCaseStatement =
					"(CASE WHEN " + voucherTypeColumn + " IN (" + string.Join(",", _invoiceVoucherTypes) + ") AND " + invoiceNumberColumn + " > 0 THEN " + invoiceNumberColumn + " ELSE " + voucherNumberColumn + " END)";
			// InvoiceNumber is NULL for invoice-type rows and PostNummer for every other type, so
			// non-invoice rows keep the number they refer to.
			sel += " " + companyColumn + @" AS CompanyNumber,
	" + voucherNumberCaseStatement + @" AS VoucherNumber,
	(CASE WHEN " + voucherTypeColumn + " IN (" + string.Join(",", _invoiceVoucherTypes) + ") THEN NULL ELSE " + invoiceNumberColumn + @" END) as InvoiceNumber, 
	" + dateColumn + @" InvoiceDate,
	" + dueDateColumn + @" as DueDate,
	" + voucherTypeColumn + @" as VoucherTypeCode,
	" + amountColumn + @" as Amount, ";
			// Fetch different properties depending on whether we are doing a normal export or an "open receivables list" export.
			if (exportOpenOnly)
				sel += @"D1.RestBelopOrginal as Remainder, ";
			else
				sel += @"CASE WHEN PR.BilagsNummer <> PR.PostNummer AND PR.BelopOrgValuta < 0 AND PR.TekstKode IN (" + string.Join(",", _invoiceVoucherTypes) + @") THEN PR.PostNummer ELSE NULL END CreditInvoiceNumber, ";
			// Dimension columns come from PR in both modes. In the open-items query this works
			// only because the PR subquery adds them to its column list under the same
			// GetDimensions condition.
			if (Settings.GetDimensions)
				sel += " PR.DimensjonA DimensionA,\r\n                            PR.DimensjonB DimensionB, ";
			// Kid is always read from D1 and Text from PR, so in either mode a row with no match
			// on the joined side returns NULL for that column.
			sel += currencyColumn + @" CurrencyCode,
	D1.KidfeltOCR Kid,
    PR.Tekst as Text,
	" + debtorColumn + @" as CustomerNumber,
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
	NV.LandKode CountryCode";
			// PrintedDocumentUrl is selected only for full exports with GetPrintedInvoices, which
			// matches the H4 join added further down under the same condition.
			if (!exportOpenOnly && Settings.GetPrintedInvoices)
				sel += ", H4.Link PrintedDocumentUrl";
			// Each configured criterion is a SQL boolean expression inserted as written and turned
			// into a 1/0 flag column. An expression that names a column not available in the FROM
			// clause makes the whole query fail.
			if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
				sel += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice";
			if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
				sel += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring";
			if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
				sel += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring";
			// In open-items mode D1 drives the query and PR is left-joined as a DISTINCT subquery,
			// so D1 rows without a PR match still appear. The full export is the reverse: PR
			// drives, and D1 is left-joined with Indikator = 0 in the ON clause, so PR rows stay
			// even when no such D1 row exists.
			if (exportOpenOnly)
			{
				sel += @" " + Environment.NewLine + @"FROM PostMotPost_D1 D1 
                            LEFT OUTER JOIN (SELECT DISTINCT Tekst, Dato, ForfallsDato, F_FIRMA, KontoNummer, ValutaKode, TekstKode, BelopOrgValuta, PostNummer, BilagsNummer, Periode, Aar";
				if (Settings.GetDimensions)
					sel += @", DimensjonA, DimensjonB";
				// The {d1PrJoinCriteria} value matches PR rows to their D1 row on the same
				// columns as the full export; the DISTINCT subquery keeps repeated
				// Reskontro_PR rows from multiplying D1 rows.
				var d1PrJoinCriteria = "PR.F_FIRMA = D1.F_FIRMA and PR.KontoNummer = D1.ReskontroNummer and PR.BilagsNummer = D1.BilagsNummer and PR.Dato = D1.BilagsDato and PR.Periode = D1.Periode and PR.Aar = D1.Ar and PR.BelopOrgValuta = D1.OpprBelopOrginal and PR.TekstKode = D1.TekstKode";
				// Aliasing the subquery as PR lets the rest of the query use the same PR.column
				// names as the full export.
				sel += $@" FROM Reskontro_PR) PR ON {d1PrJoinCriteria} ";
			}
			else
				sel += @" " + Environment.NewLine + @"FROM Reskontro_PR PR
                            LEFT OUTER JOIN PostMotPost_D1 D1 ON D1.Indikator = 0 AND PR.F_FIRMA = D1.F_FIRMA and PR.KontoNummer = D1.ReskontroNummer and PR.BilagsNummer = D1.BilagsNummer and PR.Dato = D1.BilagsDato and PR.Periode = D1.Periode and PR.Aar = D1.Ar and PR.BelopOrgValuta = D1.OpprBelopOrginal and PR.TekstKode = D1.TekstKode ";
			// Both modes then require a company row, a company parameter row and a debtor row
			// through inner joins, so a transaction lacking any of them is dropped. The name row
			// is optional, and its columns come back NULL when it is missing.
			sel += @" " + Environment.NewLine + @"INNER JOIN FirmaMaster_UF UF ON " + companyColumn + @" = UF.FirmaNummer
INNER JOIN BedriftsPar_QB QB ON " + companyColumn + @" = QB.F_FIRMA
INNER JOIN ReskontroOppl_H1 H1 ON H1.F_FIRMA = " + companyColumn + " AND H1.ReskontroNummer = " + debtorColumn + @"
LEFT JOIN Navn_NV NV ON UF.Dictionary_ID = NV.NVDictionary_ID AND NV.NavnNummer = H1.NavnNummer ";
			// Documents are matched on company, voucher number and date. A voucher with several
			// links returns its transaction row once per link.
			if (!exportOpenOnly && Settings.GetPrintedInvoices)
				sel += "LEFT OUTER JOIN DokumentLink_H4 H4 ON H4.F_FIRMA = PR.F_FIRMA AND H4.BilagsNummer = PR.BilagsNummer AND H4.BilagsDato = PR.Dato ";
			// Open-items mode filters on D1 state only and ignores the voucherTypes argument; the
			// full export filters on the given code list.
			if (exportOpenOnly)
				sel += " WHERE D1.Indikator = 0 AND D1.RestBelopOrginal <> 0 AND D1.RestBelopOrginal IS NOT NULL";
			else
				sel += " WHERE PR.TekstKode IN (" + string.Join(",", voucherTypes) + ")";
			// The range is compared against the derived voucher number, not a raw column: From
			// 1000 and To 1999 add two conditions on the CASE expression. Range is dereferenced
			// directly here, so it must not be null.
			if (range.From.HasValue)
				sel += $" AND {voucherNumberCaseStatement} >= {range.From.Value}";
			if (range.To.HasValue)
				sel += $" AND {voucherNumberCaseStatement} <= {range.To.Value}";
			// The doubled braces survive interpolation as a {0:yyyy-MM-dd} placeholder.
			// string.Format then fills it with the start date, quoted as a SQL date literal.
			if (Settings.StartDate.HasValue)
				sel += string.Format($" AND {dateColumn} >= '{{0:yyyy-MM-dd}}'", Settings.StartDate.Value);
			// Wrapping SqlFilter in parentheses keeps an OR inside it grouped, so it cannot widen
			// the preceding conditions.
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
				sel += " AND (" + Settings.SqlFilter + ")";
			// Without CompanyNumber, every company in the database is read.
			if (Settings.CompanyNumber.HasValue)
				sel += $" AND {companyColumn} = {Settings.CompanyNumber.Value}";
			// Sorting on the same expression used for VoucherNumber returns rows in the order of
			// the numbers that the range filter tests.
			sel += Environment.NewLine + " ORDER BY " + voucherNumberCaseStatement;
			return sel;
		}

		/// <summary>
		/// Posts every ledger transaction of the given vouchers in one batch per calendar month.
		/// IeImportMasterNy opens the batch and returns its id, IeImportTransNy adds each
		/// transaction and must echo that id, and IeImportFerdig closes the batch and must echo it
		/// too. All commands run on the caller's connection and transaction, cast to the SQL Server
		/// types, and any mismatch throws before later months are written.
		/// </summary>
		protected override BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
		{
			// The flattened list is enumerated twice: once by the grouping and once by the
			// interest-note check below.
			var transactions = vouchers.SelectMany(v => v.LedgerTransactions).ToCollection();
			// The key is the first day of the transaction's month, so transactions on any day of a
			// month share one batch. The key also supplies the year, the period and the yyyy-MM
			// batch text.
			foreach (var month in transactions.GroupBy(t => new DateTime(t.Date.Year, t.Date.Month, 1)))   // Group into batches by month
			{
				string batchDescription;
				if (transactions.All(t => t.VoucherType == VoucherType.InterestNote))
					batchDescription = Translations.InterestNotes + " " + month.Key.ToString("yyyy-MM");
				else
					batchDescription = month.Key.ToString("yyyy-MM");
				int masterId;
				using (var sqlCommand = new SqlCommand("IeImportMasterNy", (SqlConnection)connection, (SqlTransaction)transaction))
				{
					sqlCommand.CommandType = CommandType.StoredProcedure;
					sqlCommand.Parameters.AddWithValue("@Firmanr", Settings.CompanyNumber);
					sqlCommand.Parameters.AddWithValue("@BunkeNummer", 0);
					sqlCommand.Parameters.AddWithValue("@Aar", month.Key.Year);
					sqlCommand.Parameters.AddWithValue("@Periode", month.Key.Month);
					sqlCommand.Parameters.AddWithValue("@Tekst", batchDescription);
					sqlCommand.Parameters.AddWithValue("@BunkeType", 1);
					// A fixed fallback user name is used when AgencyName is not set.
					sqlCommand.Parameters.AddWithValue("@BrukerNavn", Settings.AgencyName.GetValueOrDefault("melvilio"));
					// A zero or negative id stops delivery with an exception. Batches for earlier
					// months have already been written through the caller's transaction.
					masterId = sqlCommand.TryExecuteScalar().ToInt32();
					if (masterId < 1) throw new Exception("Expected a positive masterId for batch " + batchDescription + ", got " + masterId);
				}
				foreach (var t in month)
				{
					// The command is created outside the using block, but the using block still
					// disposes it after each transaction.
					var sqlCommand = new SqlCommand("IeImportTransNy", (SqlConnection)connection, (SqlTransaction)transaction);
					sqlCommand.CommandType = CommandType.StoredProcedure;
					using (sqlCommand)
					{
						sqlCommand.Parameters.AddWithValue("@MasterID", masterId);
						sqlCommand.Parameters.AddWithValue("@Aar", t.Date.Year);
						// Year comes from the transaction date and period from the month key; the
						// grouping guarantees both describe the same month.
						sqlCommand.Parameters.AddWithValue("@Periode", month.Key.Month);
						// The same voucher number is sent as both the voucher number and the
						// posting number.
						sqlCommand.Parameters.AddWithValue("@BilagNummer", t.VoucherNumber);
						sqlCommand.Parameters.AddWithValue("@PostNummer", t.VoucherNumber);
						sqlCommand.Parameters.AddWithValue("@BilagDato", t.Date);
						sqlCommand.Parameters.AddWithValue("@ForfallDato", t.DateDue);
						// When the transaction has no explicit code, GetDefaultVoucherTypeCode
						// supplies one. An unsupported voucher type throws here, partway through a
						// batch whose master row already exists.
						sqlCommand.Parameters.AddWithValue("@TekstKode", t.VoucherTypeCode.GetValueOrDefault(() => GetDefaultVoucherTypeCode(t.VoucherType)));
						sqlCommand.Parameters.AddWithValue("@MomsKode", t.TaxCode);
						// Main ledger transactions are posted with account code H, all others with
						// R.
						sqlCommand.Parameters.AddWithValue("@KontoKode", t.LedgerType == LedgerType.Main ? "H" : "R");
						sqlCommand.Parameters.AddWithValue("@KontoNummer", t.AccountNumber.ToInt32());
						sqlCommand.Parameters.AddWithValue("@DimensjonA", t.Properties.TryGet("InfoEasy.DimensionA"));
						sqlCommand.Parameters.AddWithValue("@DimensjonB", t.Properties.TryGet("InfoEasy.DimensionB"));
						sqlCommand.Parameters.AddWithValue("@DimensjonC", t.Properties.TryGet("InfoEasy.DimensionC"));
						sqlCommand.Parameters.AddWithValue("@DimensjonD", t.Properties.TryGet("InfoEasy.DimensionD"));
						sqlCommand.Parameters.AddWithValue("@IDNummer", null);
						sqlCommand.Parameters.AddWithValue("@KontoKodeMotkonto", null);
						sqlCommand.Parameters.AddWithValue("@MotKontoNummer", null);
						// A transaction without a currency is treated as NOK. The domestic amount
						// is the converted value at the transaction date, while @Belop keeps the
						// original amount.
						var currency = t.Currency.GetValueOrDefault("NOK");
						sqlCommand.Parameters.AddWithValue("@BelopInnenlandsk", _currencyRates.Convert(t.GetAmount(), currency, "NOK", t.Date));
						sqlCommand.Parameters.AddWithValue("@ValutaKode", currency);
						sqlCommand.Parameters.AddWithValue("@ValutaKurs", _currencyRates.GetCurrencyRate(t.Date, "NOK", currency));
						sqlCommand.Parameters.AddWithValue("@Belop", t.GetAmount());
						sqlCommand.Parameters.AddWithValue("@Tekst", t.Text.MaxLength(50, false));
						sqlCommand.Parameters.AddWithValue("@HovedProsjekt", null);
						sqlCommand.Parameters.AddWithValue("@ProsjektNummer", t.ProjectCode.IfNoLongerThan(20));
						sqlCommand.Parameters.AddWithValue("@ProsjektArt", null);
						sqlCommand.Parameters.AddWithValue("@ProsjektAntall", null);
						sqlCommand.Parameters.AddWithValue("@ProsjektAnsattNummer", null);
						sqlCommand.Parameters.AddWithValue("@ProsjektLonnsArt", null);
						sqlCommand.Parameters.AddWithValue("@ProsjektTimer", null);
						sqlCommand.Parameters.AddWithValue("@ProsjektLonnsPeriode", null);
						sqlCommand.Parameters.AddWithValue("@Referanse ", null);
						sqlCommand.Parameters.AddWithValue("@KID", t.Kid);
						sqlCommand.Parameters.AddWithValue("@AttestSaksbehandlerID", null);
						sqlCommand.Parameters.AddWithValue("@AttestMomsKode", null);
						sqlCommand.Parameters.AddWithValue("@AttestKontoHovedbok", null);
						sqlCommand.Parameters.AddWithValue("@AttestDimensjonA", null);
						sqlCommand.Parameters.AddWithValue("@AttestDimensjonB", null);
						sqlCommand.Parameters.AddWithValue("@AttestDimensjonC", null);
						sqlCommand.Parameters.AddWithValue("@AttestDimensjonD", null);
						sqlCommand.Parameters.AddWithValue("@AttestIDNummer", null);
						sqlCommand.Parameters.AddWithValue("@AttestHovedProsjekt", null);
						sqlCommand.Parameters.AddWithValue("@AttestProsjekt", null);
						sqlCommand.Parameters.AddWithValue("@AttestProsjektArt", null);
						sqlCommand.Parameters.AddWithValue("@WorkflowLink", null);
						sqlCommand.Parameters.AddWithValue("@Idnr", null);
						sqlCommand.Parameters.AddWithValue("@IdType", null);
						sqlCommand.Parameters.AddWithValue("@VidereFakturer", null);
						sqlCommand.Parameters.AddWithValue("@FakturaType", null);
						sqlCommand.Parameters.AddWithValue("@Artikkel", null);
						sqlCommand.Parameters.AddWithValue("@Diverse1", null);
						sqlCommand.Parameters.AddWithValue("@Diverse2", null);
						sqlCommand.Parameters.AddWithValue("@Diverse3", null);
						sqlCommand.Parameters.AddWithValue("@Mengde", null);
						sqlCommand.Parameters.AddWithValue("@KontoKostnadMva", null);
						// Each transaction call must return the batch id; any other value throws
						// with the transaction and batch named in the message.
						var transactionId = sqlCommand.TryExecuteScalar().ToInt32();
						if (transactionId != masterId)
							throw new Exception(transactionId + " was returned instead of masterId " + masterId + " when adding transaction " + t + " to batch " + batchDescription);
					}
				}
				// A month's batch is closed only after every one of its transactions has been
				// accepted.
				using (var sqlCommand = new SqlCommand("IeImportFerdig", (SqlConnection)connection, (SqlTransaction)transaction))
				{
					sqlCommand.CommandType = CommandType.StoredProcedure;
					sqlCommand.Parameters.AddWithValue("@Firmanr", Settings.CompanyNumber);
					sqlCommand.Parameters.AddWithValue("@MasterID", masterId);
					var result = sqlCommand.TryExecuteScalar().ToInt32();
					if (result != masterId)
						throw new Exception(result + " was returned instead of masterId " + masterId + " when completing batch " + batchDescription);
				}
			}
			// Don't return BookPaymentsReceipt, because this SP doesn't return an unique importedTransactionId for each book payment action
			return null;
		}

		/// <summary>
		/// Builds the invoice line query as a UNION of five sources: ordinary order lines, plus
		/// four extra lines built from amount columns of the Ordre, Verkstadordre and Faktura
		/// tables. The fixed LineNumberSort values 900000, 900001, 999990 and 999991 give those
		/// extra lines a set order among themselves. The outer WHERE keeps only the given invoice
		/// numbers and, optionally, one company.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "Long ")]
		public static string SelectInvoiceLinesQuery([NotNull] InfoEasySettings settings, [NotNull] IReadOnlyCollection<long> invoiceNumbers)
		{
			if (settings == null) throw new ArgumentNullException(nameof(settings));
			if (invoiceNumbers == null) throw new ArgumentNullException(nameof(invoiceNumbers));
			// An empty list returns null instead of SQL, because an empty IN () list is not valid
			// SQL. CreateSelectInvoiceLinesCommand turns that null into no command.
			if (!invoiceNumbers.Any()) return null;

			var sb = new StringBuilder();
			sb.AppendLine("SELECT");
			// TOP caps the combined line rows across all invoices, not the lines per invoice.
			if (settings.MaximumRows.HasValue) sb.AppendLine("TOP " + settings.MaximumRows.Value);
			sb.AppendLine("Lines.*");
			// Amount is Beløp times MvaFaktor, and VatAmount is the difference: Beløp 100 with
			// factor 1.25 gives Amount 125 and VatAmount 25. UNION, unlike UNION ALL, also removes
			// identical rows across the five parts. ObjectOwner is placed in brackets as the
			// schema of every table.
			sb.AppendLine("FROM (\r\n" +
					  "                                    SELECT\r\n" +
					  "                                        l.FirmaId CompanyNumber,\r\n" +
					  "                                        o.FakturaNummer InvoiceNumber,\r\n" +
					  "                                        l.LinjeId SourceEntryId,\r\n" +
					  "                                        l.OrdreId OrderNumber,\r\n" +
					  "                                        l.Salgspris SalePrice,\r\n" +
					  "                                        l.Levert Quantity,\r\n" +
					  "                                        l.DeleTekst [Text],\r\n" +
					  "                                        l.RabattProsent DiscountPercentage,\r\n" +
					  "                                        l.Beløp NetAmount,\r\n" +
					  "                                        ((l.Beløp * l.MvaFaktor) - l.Beløp) VatAmount,\r\n" +
					  "                                        (l.Beløp * l.MvaFaktor) Amount,\r\n" +
					  "                                        l.MvaTypeId VatType,\r\n" +
					  "                                        l.ArtikkelId ProductNumber,\r\n" +
					  "                                        k.KontoNummer SalesAccount,\r\n" +
					  "                                        l.SekvensNr LineNumberSort\r\n" +
					  $"                                    FROM [{settings.ObjectOwner}].DeleLinje l\r\n" +
					  $"                                    LEFT OUTER JOIN [{settings.ObjectOwner}].Kontering k on l.KonteringsId = k.KonteringsId AND l.MvaTypeId = k.MvaTypeId AND l.FirmaId = k.FirmaId\r\n" +
					  $"                                    LEFT OUTER JOIN [{settings.ObjectOwner}].Ordre o on l.OrdreId = o.OrdreId AND l.FirmaId = o.FirmaId\r\n" +
					  "\r\n" +
					  "                                    \r\n" +
					  "                                    UNION\r\n" +
					  "                                    \r\n" +
					  "                                    SELECT\r\n" +
					  "                                        vo.FirmaId CompanyNumber,\r\n" +
					  "                                        o.FakturaNummer InvoiceNumber,\r\n" +
					  "                                        NULL AS SourceEntryId,\r\n" +
					  "                                        vo.OrdreId OrderNumber,\r\n" +
					  "                                        NULL AS SalesPrice,\r\n" +
					  "                                        1 AS Quantity,\r\n" +
					  "                                        'Verkstedsmateriell' AS [Text],\r\n" +
					  "                                        0 AS DiscountPercentage,\r\n" +
					  "                                        vo.VrkMatBeløp NetAmount,\r\n" +
					  "                                        ((vo.VrkMatBeløp * vo.MvaFaktorVmat) - vo.VrkMatBeløp) VatAmount,\r\n" +
					  "                                        (vo.VrkMatBeløp * vo.MvaFaktorVmat) Amount,\r\n" +
					  "                                        NULL AS VatType,\r\n" +
					  "                                        NULL AS ProductNumber,\r\n" +
					  "                                        NULL AS SalesAccount,\r\n" +
					  "                                        900000 AS LineNumberSort\r\n" +
					  $"                                    FROM [{settings.ObjectOwner}].Ordre o\r\n" +
					  $"                                    LEFT JOIN [{settings.ObjectOwner}].Verkstadordre vo ON o.FirmaId = vo.FirmaId AND vo.OrdreId = o.OrdreId\r\n" +
					  "                                    WHERE vo.VrkMatBeløp <> 0\r\n" +
					  "\r\n" +
					  "                                    UNION\r\n" +
					  "                                    \r\n" +
					  "                                    SELECT\r\n" +
					  "                                        i.FirmaId CompanyNumber,\r\n" +
					  "                                        i.FakturaNummer InvoiceNumber,\r\n" +
					  "                                        NULL AS SourceEntryId,\r\n" +
					  "                                        o.OrdreId OrderNumber,\r\n" +
					  "                                        NULL AS SalesPrice,\r\n" +
					  "                                        1 AS Quantity,\r\n" +
					  "                                        'Gebyr' AS [Text],\r\n" +
					  "                                        0 AS DiscountPercentage,\r\n" +
					  "                                        i.GebyrBeløp NetAmount,\r\n" +
					  "                                        (i.GebyrBrutto - i.GebyrBeløp) VatAmount,\r\n" +
					  "                                        i.GebyrBrutto Amount,\r\n" +
					  "                                        NULL AS VatType,\r\n" +
					  "                                        NULL AS ProductNumber,\r\n" +
					  "                                        NULL AS SalesAccount,\r\n" +
					  "                                        900001 AS LineNumberSort\r\n" +
					  $"                                    FROM [{settings.ObjectOwner}].Faktura i\r\n" +
					  $"                                    LEFT JOIN [{settings.ObjectOwner}].Ordre o ON i.FirmaId = o.FirmaId AND o.FakturaNummer = i.FakturaNummer\r\n" +
					  "                                    WHERE o.GebyrIndikator = 1\r\n" +
					  "\r\n" +
					  "                                    UNION\r\n" +
					  "                                    \r\n" +
					  "                                    SELECT\r\n" +
					  "                                        vo.FirmaId CompanyNumber,\r\n" +
					  "                                        o.FakturaNummer InvoiceNumber,\r\n" +
					  "                                        NULL AS SourceEntryId,\r\n" +
					  "                                        vo.OrdreId OrderNumber,\r\n" +
					  "                                        NULL AS SalesPrice,\r\n" +
					  "                                        1 AS Quantity,\r\n" +
					  "                                        IIF(vo.EigenandelBeløp < 0, 'Egenandel overført til ordre: ' + LTRIM(STR(vo.ParallellOrdreId, 10)), 'Egenandel') AS [Text],\r\n" +
					  "                                        0 AS DiscountPercentage,\r\n" +
					  "                                        vo.EigenandelBeløp NetAmount,\r\n" +
					  "                                        0 AS VatAmount,\r\n" +
					  "                                        vo.EigenandelBeløp Amount,\r\n" +
					  "                                        NULL AS VatType,\r\n" +
					  "                                        NULL AS ProductNumber,\r\n" +
					  "                                        NULL AS SalesAccount,\r\n" +
					  "                                        999990 AS LineNumberSort\r\n" +
					  $"                                    FROM [{settings.ObjectOwner}].Ordre o\r\n" +
					  $"                                    LEFT JOIN [{settings.ObjectOwner}].Verkstadordre vo ON o.FirmaId = vo.FirmaId AND vo.OrdreId = o.OrdreId\r\n" +
					  "                                    WHERE vo.EigenandelBeløp <> 0 AND vo.EigenandelBeløp is not NULL\r\n" +
					  "\r\n" +
					  "                                    UNION\r\n" +
					  "                                    \r\n" +
					  "                                    SELECT\r\n" +
					  "                                        vo.FirmaId CompanyNumber,\r\n" +
					  "                                        o.FakturaNummer InvoiceNumber,\r\n" +
					  "                                        NULL AS SourceEntryId,\r\n" +
					  "                                        vo.OrdreId OrderNumber,\r\n" +
					  "                                        NULL AS SalesPrice,\r\n" +
					  "                                        1 AS Quantity,\r\n" +
					  "                                        IIF(vo.ForsikringMvaBeløp < 0, 'MVA overført til ordre: ' + LTRIM(STR(vo.ParallellOrdreId, 10)), 'Forsikring MVA beløp') AS [Text],\r\n" +
					  "                                        0 AS DiscountPercentage,\r\n" +
					  "                                        vo.ForsikringMvaBeløp NetAmount,\r\n" +
					  "                                        0 AS VatAmount,\r\n" +
					  "                                        vo.ForsikringMvaBeløp Amount,\r\n" +
					  "                                        NULL AS VatType,\r\n" +
					  "                                        NULL AS ProductNumber,\r\n" +
					  "                                        NULL AS SalesAccount,\r\n" +
					  "                                        999991 AS LineNumberSort\r\n" +
					  $"                                    FROM [{settings.ObjectOwner}].Ordre o\r\n" +
					  $"                                    LEFT JOIN [{settings.ObjectOwner}].Verkstadordre vo ON o.FirmaId = vo.FirmaId AND vo.OrdreId = o.OrdreId\r\n" +
					  "                                    WHERE vo.ForsikringMvaBeløp <> 0 AND vo.ForsikringMvaBeløp is not NULL\r\n" +
					  "                                ) As Lines");
			// WHERE 1 = 1 lets the next line always begin with AND, whether or not a company
			// filter is present.
			sb.AppendLine(settings.CompanyNumber.HasValue ? $"WHERE CompanyNumber = {settings.CompanyNumber.Value} " : "WHERE 1 = 1 ");
			sb.AppendLine("AND InvoiceNumber IN (" + string.Join(",", invoiceNumbers) + ") ");  // should be allowed to use invoice lines for invoices which aren't open
			// Ordering is global rather than per invoice, so lines of different invoices
			// interleave by sequence value.
			sb.AppendLine("ORDER BY LineNumberSort");
			return sb.ToString();
		}

		/// <summary>
		/// Returns null both when line import is disabled and when no invoices were passed;
		/// otherwise it returns a plain command bound to the transaction. Each invoice's Number is
		/// the value matched against InvoiceNumber.
		/// </summary>
		protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
		{
			if (!Settings.GetInvoiceLines) return null;
			var query = SelectInvoiceLinesQuery(Settings, invoices.Select(i => i.Number).ToReadOnlyCollection());
			if (query == null) return null;
			var command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = query;
			return command;
		}

		/// <summary>
		/// Maps Invoice, CreditNote and InterestNote to codes 3, 4 and 13. These match the first
		/// two default invoice codes and the first interest note code. Every other type throws
		/// NotSupportedException.
		/// </summary>
		public string GetDefaultVoucherTypeCode(VoucherType voucherType)
		{
			if (voucherType == VoucherType.Invoice) return "3";
			if (voucherType == VoucherType.CreditNote) return "4";
			if (voucherType == VoucherType.InterestNote) return "13";
			throw new NotSupportedException("No known default voucher type " + voucherType);
		}
	}
}
