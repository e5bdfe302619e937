/*
 * Reads invoices, open ledger entries and payments from a Firebird accounting database and turns
 * them into the shared Invoice model by extending a generic SQL base class. The base class asks
 * this class for commands (CreateSelect…Command), and this class builds their SQL by appending
 * settings and range filters to fixed queries; the base class then hands each row back through
 * GetInvoice, GetPayment and OnInvoiceRead for post-processing. Which invoice query is used
 * depends on exportOpenOnly and Settings.UseTransactions, and GetInvoice reads columns that only
 * the matching query supplies. Open entries and payments get a synchronization reference built by
 * hashing their identifying column values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;
using System.Diagnostics.CodeAnalysis;

namespace Galsarix.Ics.Client.Sql
{
	/// <summary>
	/// Specialises the SQL base for this database: Norwegian address and currency defaults, three
	/// alternative invoice queries, a payment query keyed on a composite payment number, and a
	/// hashed synchronization reference for ledger entries.
	/// </summary>
	public class AgroImplementation : SqlImplementationBase<AgroSettings>
	{
		public AgroImplementation(AgroSettings settings) : base(settings)
		{
		}

		/// <summary>
		/// When exporting open entries only, invoices built by the base fetch get a second pass
		/// that may reclassify them from their booked voucher-line text.
		/// </summary>
		protected override IReadOnlyCollection<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly, IDbConnection connection,
			IDbTransaction transaction)
		{
			var invoices = base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);

			if (exportOpenOnly)
			{
				FillInterestNoteInformation(invoices, connection, transaction);
			}

			return invoices;
		}

		/// <summary>
		/// For each invoice whose voucher type is invoice or unspecified, runs one query per
		/// invoice against AG_BILAG_LINJE for the non-empty texts of its voucher in its year. The
		/// voucher number comes from the property that OnInvoiceRead adds to the property list;
		/// when that key has no value, DBNull is bound.
		/// </summary>
		private void FillInterestNoteInformation(IEnumerable<Invoice> invoices, IDbConnection connection,
			IDbTransaction transaction)
		{
			foreach (var invoice in invoices.Where(i => i.VoucherType.IsInvoiceOrUnspecified()))
			{
				var commandCheckForInterestNotes = connection.CreateCommand();
				commandCheckForInterestNotes.Transaction = transaction;
				// The year is interpolated as an integer while the voucher number goes through a
				// parameter.
				commandCheckForInterestNotes.CommandText =
					$"SELECT TEKST FROM AG_BILAG_LINJE WHERE TEKST IS NOT NULL AND TEKST <> '' AND BILAGSNR = @VoucherNumber AND AAR = {invoice.Date.Year}";
				var voucherNumberParameter = commandCheckForInterestNotes.CreateParameter();
				voucherNumberParameter.ParameterName = "@VoucherNumber";
				voucherNumberParameter.Value = invoice.PropertiesDictionary["Agro.VoucherNumber"] ?? (object)DBNull.Value;
				commandCheckForInterestNotes.Parameters.Add(voucherNumberParameter);

				var texts = new List<string>();
				using (var reader = CreateReader(commandCheckForInterestNotes))
				{
					while (reader.Read())
					{
						texts.Add(reader.ReadString("TEKST"));
					}
				}

				// Only an exact single text line is trusted; zero or several lines leave the
				// invoice unchanged. If the text parses as a booked voucher, its type, number and
				// reference replace the values read from the row, and the reference falls back to
				// NumberFormatted when none was parsed.
				if (texts.Count == 1 && LocalizationUtilities.IsIcsBookedVoucher(texts.Single(), out var invoiceNo, out var reference, out var voucherType))
				{
					invoice.VoucherType = voucherType;
					invoice.SynchronizationReference = reference.GetValueOrDefault(invoice.NumberFormatted);
					invoice.InvoiceNumber = invoiceNo;
					invoice.Text = texts.Single();
				}
			}
		}

		/// <summary>
		/// Post-processes each invoice row; throws NullReferenceException when the base result
		/// lacks a debtor or address, since the lines below write into the address.
		/// </summary>
		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
		{
			var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

			if (invoice.Debtor == null)
			{
				throw new NullReferenceException(nameof(invoice.Debtor));
			}

			if (invoice.Debtor.Address == null)
			{
				throw new NullReferenceException(nameof(invoice.Debtor.Address));
			}

			invoice.Debtor.Address.CountryCode = "NO"; // Agro only works in Norway, so we hard-code this.
			invoice.Debtor.Address.Country = "Norge"; // Agro only works in Norway, so we hard-code this.
			invoice.Currency = "NOK"; // Agro only works in Norway, so we hard-code this.
			invoice.LanguageCode = "NO";

			// Both the open-entries query and the transactions query return VoucherDate and
			// VoucherYear, while the AG_FAKTURA query does not, so the date is rebuilt only in
			// those modes. Example: VoucherDate "0503" and VoucherYear "2023" give "05032023",
			// parsed as ddMMyyyy to 5 March 2023.
			if (exportOpenOnly || Settings.UseTransactions)
			{
				invoice.Date = (reader.ReadString("VoucherDate") + reader.ReadString("VoucherYear")).ParseDateExact("ddMMyyyy");
			}

			// Open entries are classified in order: interest-and-fee text first, then the
			// IsPayment flag from the query (0 for AG_PMP_FAKTURA rows, 1 for unallocated
			// AG_PMP_BETALING rows).
			if (exportOpenOnly)
			{
				var isPayment = reader.ReadBoolean("IsPayment").GetValueOrDefault();
				if (LocalizationUtilities.IsInterestAndFees(invoice.Text, out var invoiceNumber, out var synchronizationReference))
				{
					invoice.InvoiceNumber = invoiceNumber;
					invoice.SynchronizationReference = synchronizationReference;
					invoice.VoucherType = VoucherType.Note;
				}
				else if (isPayment)
				{
					// Additional steps for payments: we need to create a special NumberFormatted
					invoice.VoucherType = VoucherType.Payment;
					// Builds the same composite as PaymentNumber in CreateSelectPaymentsQuery.
					// Example: year 2023, voucher "123", Lopenr "4" give "2023" + "00000123" +
					// "004" = "202300000123004".
					invoice.NumberFormatted = invoice.Date.Year + reader.ReadString("VoucherNumber").PadLeft(8, '0') +
					                          reader.ReadString("Lopenr").PadLeft(3, '0');
					// DateTime.MinValue stands for a missing due date here and is turned into
					// null.
					if (invoice.DateDue == DateTime.MinValue)
					{
						invoice.DateDue = null;
					}

					// this is a crazy check done by the law firm, where callers don't belive the number written in their paper is wrong, so they choose to find the invoice!!
					if (invoice.InvoiceNumber == "0" || invoice.InvoiceNumber == reader.ReadString("VoucherNumber"))
					{
						invoice.InvoiceNumber = null;
					}
				}
				// Runs for every open entry after the branches above and needs the Lopenr and
				// LastModified columns that the open-entries query supplies through t.*.
				SetSynchronizationReference(reader, invoice);
			}

			// The EHF address is always stored as the Debtor.InvoiceEmail property, and is also
			// passed to GetValueOrDefault as the fallback for the debtor's e-mail.
			var ehfEmail = reader.ReadString("EhfEmail");
			invoice.Debtor.Properties =
				invoice.Debtor.Properties.AddOrCreate("Debtor.InvoiceEmail", ehfEmail);
			invoice.Debtor.Email = invoice.Debtor.Email.GetValueOrDefault(ehfEmail);
			return invoice;
		}

		/// <summary>
		/// Post-processes each payment row from CreateSelectPaymentsQuery, which supplies the year,
		/// voucher number, Lopenr, LastModified and IsPayment columns read by
		/// SetSynchronizationReference.
		/// </summary>
		protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
		{
			var payment = base.GetPayment(reader, debtor);

			if (payment.InvoiceNumber == "0")
			{
				// this is a crazy check done by the law firm, where callers don't belive the number written in their paper is wrong, so they choose to find the invoice!!
				payment.InvoiceNumber = null;
			}

			SetSynchronizationReference(reader, payment);

			// Stored under the same property key that FillInterestNoteInformation reads for
			// invoices.
			payment.Properties = payment.Properties.AddOrCreate("Agro.VoucherNumber", reader.ReadString("VoucherNumber"));
			return payment;
		}

		/// <summary>
		/// Derives a stable reference from the row's identifying columns plus debtor, date and
		/// amount, joined with "|" and hashed with SHA-256, and keeps the unhashed string as a
		/// property. Because LastModified is included, any edit to the entry produces a different
		/// reference.
		/// </summary>
		private void SetSynchronizationReference(IDataReader reader, Invoice voucher)
		{
			// A zero year or voucher number is treated as a failed read and aborts with an
			// exception; a zero Lopenr is accepted.
			var year = reader.ReadInt("VoucherYear");
			if (year == 0)
			{
				throw new Exception("Failed to read year");
			}

			var number = reader.ReadInt("VoucherNumber");
			if (number == 0)
			{
				throw new Exception("Failed to read voucher number");
			}

			var sequenceNumber = reader.ReadInt("Lopenr");
			var updated = ReadDate(reader, "LastModified");
			if (!updated.HasValue)
			{
				throw new Exception("Failed to read last modified date");
			}

			// Read as an integer here, unlike the boolean read in GetInvoice, so the same 0 or 1
			// from the query lands in the hash source as "0" or "1".
			var isPayment = reader.ReadInt("IsPayment");
			var encodingSource = new[]
			                     {
				                     isPayment.ToInvariantCultureString(), year.ToInvariantCultureString(), number.ToInvariantCultureString(),
				                     sequenceNumber.ToInvariantCultureString(),
				                     voucher.Debtor.Number,
				                     voucher.Date.ToShortDateString(CultureInfo.InvariantCulture), voucher.Amount.ToInvariantCultureString(),
				                     updated.ToInvariantCultureString("s")
			                     }
				                     .Implode("|");

			voucher.SynchronizationReference = $"Agro-{encodingSource.HashSha256()}";
			voucher.Properties = voucher.Properties.AddOrCreate("Agro.Identifier", encodingSource);
		}

		/// <summary>
		/// Adds the voucher number property only when the row has a VoucherNumber value; the
		/// AG_FAKTURA query has no such column.
		/// </summary>
		protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties,
			Range range)
		{
			var voucherNumber = reader.ReadString("VoucherNumber");
			if(voucherNumber != null)
			{
				properties.Add("Agro.VoucherNumber", voucherNumber);
			}
		}

		/// <summary>
		/// Picks one of three sources: open ledger entries when exportOpenOnly, the union of ledger
		/// and credit-note entries when UseTransactions, otherwise invoice headers from AG_FAKTURA.
		/// A null range throws before any branch is taken.
		/// </summary>
		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction,
			bool exportOpenOnly, Range range)
		{
			if (range == null)
			{
				throw new ArgumentNullException(nameof(range));
			}

			if (exportOpenOnly)
			{
				return CreateSelectOpenEntriesCommand(connection, transaction, range);
			}

			if (Settings.UseTransactions)
			{
				return connection.CreateCommand(transaction,
					CreateSelectInvoicesFromTransactionsQuery(range));
			}

			// CreditInvoiceNumber is used to link credit note to related Invoice if direct match fails. (AG_ORDRE.FAKTURANR = 0 BUT there are some AG_PMP_BETALING for the credit note.)
			string query =
				@"SELECT i.FAKTURANR InvoiceNumber, i.FakturaDato InvoiceDate, i.Forfallsdato DueDate, (i.AvgGrl + i.AvgFri) NetAmount, i.Mva VatAmount, i.Fakturasum Amount, i.KID Kid, i.KUNDENR CustomerNumber, TRIM(COALESCE(c.Fornavn,'') || ' ' || COALESCE(c.Etternavn,'')) AS Name, a.ADRESSE1 Address1, a.ADRESSE2 Address2, a.POSTNR ZipCode, a.POSTSTED City, c.PRIVATTELEFON AS PrivatePhone, c.TELEFON1 AS Phone, c.EPOST AS Email, c.EHF_EPOST AS EhfEmail,c.ORGANISASJONSNR OrganisationNumber, IIF(i.Fakturasum < 0, (SELECT FIRST 1 b.FAKTURANR FROM AG_PMP_BETALING b WHERE b.KREDITNOTANR = i.FAKTURANR AND b.FAKTURANR <> 0 AND b.FAKTURANR is not null), NULL) AS CreditInvoiceNumber, o.DERESREF Reference FROM AG_FAKTURA i INNER JOIN AG_RESKONTRO c ON c.KONTONR = i.KUNDENR AND c.HOVEDBOKSKONTO <> 2400 LEFT OUTER JOIN AG_RESKONTRO_ADR a ON a.KONTONR = i.KUNDENR LEFT OUTER JOIN AG_ORDRE o ON o.FAKTURANR = i.FAKTURANR WHERE 1=1 ";

			// "WHERE 1=1" lets each optional filter start with AND. SqlFilter is wrapped in
			// parentheses so an OR inside it stays within the AND chain.
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				query +=
					" AND (" + Settings.SqlFilter + ") ";
			}

			// Range bounds are inclusive invoice numbers. Example: From 100 and To 200 append "
			// AND i.FAKTURANR >= 100 AND i.FAKTURANR <= 200".
			if (range.From.HasValue)
			{
				query +=
					" AND i.FAKTURANR >= " + (range.From.Value);
			}

			if (range.To.HasValue)
			{
				query += " AND i.FAKTURANR <= " + (range.To.Value);
			}

			// Unlike the other two sources, this query filters on the exact invoice date, written
			// as a yyyy/MM/dd literal.
			if (Settings.StartDate.HasValue)
			{
				query +=
					 $" AND i.Fakturadato >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";
			}

			query +=
				@" ORDER BY i.Fakturanr";

			return connection.CreateCommand(transaction, query);
		}

		/// <summary>
		/// Returns null instead of a command when Settings.GetInvoiceLines is off.
		/// </summary>
		protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection,
			IDbTransaction transaction,
			Invoice[] invoices)
		{
			if (!Settings.GetInvoiceLines)
			{
				return null;
			}

			var query = CreateSelectInvoiceLinesQuery(invoices.Select(i => i.Number));
			return connection.CreateCommand(transaction, query);
		}

		/// <summary>
		/// Lists the numbers directly in the IN clause, e.g. 10 and 11 give "IN (10,11)". Rows are
		/// sorted by invoice and then line number so each invoice's lines arrive together and in
		/// order.
		/// </summary>
		public string CreateSelectInvoiceLinesQuery(IEnumerable<long> invoiceNumbers)
		{
			return @"SELECT
                        l.FAKTURANR AS InvoiceNumber, 
                        l.ORDRENR AS OrderNumber, 
                        l.BESKRIVELSE AS Text, 
                        l.VARENR AS ProductNumber,
                        l.NETTO AS NetAmount, 
                        l.MVA AS VatAmount, 
                        (l.NETTO+l.MVA) AS Amount,
                        l.ANTALL AS Quantity,
                        l.ENHET AS UnitCode, 
                        l.PROSJEKT AS ProjectCode  
                        FROM AG_ORDRE_LINJE l
                        WHERE l.FAKTURANR IN (" +
				       String.Join(",", invoiceNumbers) +
				       @")
                        ORDER BY l.FAKTURANR, l.LINJENR";
		}
		
		/// <summary>
		/// Select list shared with the transactions query; columns prefixed t. come from the
		/// derived table in JoinCollection_AGRO.
		/// </summary>
		private const string FieldCollection_AGRO = @"
SELECT 
       b.AAR VoucherYear, 
       b.DATO VoucherDate, 
       b.BILAGSNR VoucherNumber, 
       b.TEKST Text, 
       TRIM(COALESCE(c.Fornavn,'') || ' ' || COALESCE(c.Etternavn,'')) AS Name, 
       a.ADRESSE1 Address1, 
       a.ADRESSE2 Address2, 
       a.POSTNR ZipCode, a.POSTSTED City, 
       c.PRIVATTELEFON AS PrivatePhone, 
       c.TELEFON1 AS Phone, 
       c.EPOST AS Email, c.EHF_EPOST AS EhfEmail,
       c.ORGANISASJONSNR OrganisationNumber, 
       o.DERESREF Reference, 
       t.CustomerNumber, 
       t.DueDate, 
       t.InvoiceNumber, 
       t.Amount, 
       t.Kid
";

		/// <summary>
		/// FROM clause for the transactions query. The UNION combines ledger invoices with
		/// credit-note usages from AG_PMP_BETALING, where KREDITNOTANR becomes the invoice number
		/// and BRUKT is negated into the amount; UNION also drops duplicate rows. Each entry must
		/// have a matching AG_BILAG voucher, and AG_ORDRE is joined only for a non-zero invoice
		/// number.
		/// </summary>
		private const string JoinCollection_AGRO = @"(SELECT 
       AAR AS tYear, 
       KONTONR CustomerNumber, 
       FORFALLSDATO DueDate, 
       FAKTURANR InvoiceNumber, 
       BILAGSNR VoucherNumber, 
       BELOP Amount, 
       KID Kid 
    FROM AG_PMP_FAKTURA
     
     UNION SELECT 
       ARSTALL AS tYear, 
       KONTONR CustomerNumber, 
       FORFALLSDATO DueDate, 
       KREDITNOTANR InvoiceNumber, 
       BILAGSNR VoucherNumber, 
       -BRUKT Amount, 
       NULL AS Kid 
    FROM AG_PMP_BETALING
    WHERE KREDITNOTANR IS NOT NULL
    ) AS t 
    INNER JOIN AG_BILAG b ON b.AAR = t.tYear AND b.BILAGSNR = t.VoucherNumber 
    INNER JOIN AG_RESKONTRO c ON c.KONTONR = t.CustomerNumber AND c.HOVEDBOKSKONTO <> 2400 
    LEFT OUTER JOIN AG_RESKONTRO_ADR a ON a.KONTONR = t.CustomerNumber 
    LEFT OUTER JOIN AG_ORDRE o ON o.FAKTURANR = t.InvoiceNumber AND t.InvoiceNumber <> 0 AND t.InvoiceNumber IS NOT NULL 
";

/// <summary>
/// Appends the same settings and range filters as the AG_FAKTURA query, but on t.InvoiceNumber.
/// </summary>
public string CreateSelectInvoicesFromTransactionsQuery(Range range)
{
	string query = $@"{FieldCollection_AGRO}FROM {JoinCollection_AGRO}WHERE 1=1 ";

	if (!string.IsNullOrEmpty(Settings.SqlFilter))
	{
		query +=
			" AND (" + Settings.SqlFilter + ") ";
	}

	if (range.From.HasValue)
	{
		query +=
			" AND t.InvoiceNumber >= " + (range.From.Value);
	}

	if (range.To.HasValue)
	{
		query += " AND t.InvoiceNumber <= " + (range.To.Value);
	}

	// Filters by voucher year only, so StartDate 2022-06-15 keeps every entry from 2022 onward.
	if (Settings.StartDate.HasValue)
	{
            query +=
                $" AND b.AAR >= {Settings.StartDate.Value.Year} ";
	}

	query +=
		@" ORDER BY t.InvoiceNumber";

	return query;
}
        
/// <summary>
/// Selects entries with an outstanding amount: ledger invoices with REST &lt;&gt; 0 (IsPayment 0)
/// and payments linked to neither an invoice nor a credit note (IsPayment 1, negated BRUKT as
/// amount and remainder). AG_ORDRE supplies the reference only when it is non-empty and the order
/// sum equals the entry amount.
/// </summary>
public string CreateSelectOpenEntriesQuery(Range range)
        {
            string query =
                $"SELECT t.*, b.AAR VoucherYear, b.DATO VoucherDate, b.BILAGSNR VoucherNumber, b.TEKST Text, TRIM(COALESCE(c.Fornavn,'') || ' ' || COALESCE(c.Etternavn,'')) AS Name, a.ADRESSE1 Address1, a.ADRESSE2 Address2, a.POSTNR ZipCode, a.POSTSTED City, c.PRIVATTELEFON AS PrivatePhone, c.TELEFON1 AS Phone, c.EPOST AS Email, c.EHF_EPOST AS EhfEmail,c.ORGANISASJONSNR OrganisationNumber, o.DERESREF Reference FROM (SELECT    0 AS IsPayment, LOPENR, SISTENDRET LastModified, AAR tYear, KONTONR CustomerNumber, FORFALLSDATO DueDate, FAKTURANR InvoiceNumber, BILAGSNR VoucherNumber, BELOP Amount, REST Remainder, KID Kid FROM AG_PMP_FAKTURA i WHERE i.REST <> 0 UNION SELECT 1 AS IsPayment, LOPENR, SISTENDRET LastModified, ARSTALL tYear, KONTONR CustomerNumber, FORFALLSDATO DueDate, FAKTURANR InvoiceNumber, BILAGSNR VoucherNumber, -BRUKT Amount, -BRUKT Remainder, NULL Kid FROM AG_PMP_BETALING b WHERE b.BRUKT <> 0 AND (b.FAKTURANR = 0 OR b.FAKTURANR IS NULL) AND (b.KREDITNOTANR = 0 OR b.KREDITNOTANR IS NULL)) AS t INNER JOIN AG_BILAG b ON b.AAR = t.tYear AND b.BILAGSNR = t.VoucherNumber INNER JOIN AG_RESKONTRO c ON c.KONTONR = t.CustomerNumber AND c.HOVEDBOKSKONTO <> 2400 LEFT OUTER JOIN AG_RESKONTRO_ADR a ON a.KONTONR = t.CustomerNumber LEFT OUTER JOIN AG_ORDRE o ON o.FAKTURANR = t.InvoiceNumber AND t.InvoiceNumber <> 0 AND t.InvoiceNumber IS NOT NULL AND o.DERESREF <> '' AND o.DERESREF IS NOT NULL AND o.ORDRESUM = t.Amount WHERE t.Remainder <> 0";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                query +=
                    " AND (" + Settings.SqlFilter + ") ";
            }

            if (range.From.HasValue)
            {
                query +=
                    " AND t.InvoiceNumber >= " + (range.From.Value);
            }

            if (range.To.HasValue)
            {
                query += " AND t.InvoiceNumber <= " + (range.To.Value);
            }

            if (Settings.StartDate.HasValue)
            {
                query +=
                    $" AND b.AAR >= {Settings.StartDate.Value.Year} ";
            }

            query +=
                @" ORDER BY t.InvoiceNumber";
            return query;
        }
		/// <summary>
		/// Wraps CreateSelectOpenEntriesQuery in a command bound to the given transaction.
		/// </summary>
		protected IDbCommand CreateSelectOpenEntriesCommand(IDbConnection connection, IDbTransaction transaction, Range range)
		{
			var command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = CreateSelectOpenEntriesQuery(range);

			return command;
		}

		/// <summary>
		/// Delegates to the static builder with this instance's settings.
		/// </summary>
		protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction,
			Range range)
		{
			var command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText =
				CreateSelectPaymentsQuery(Settings, range);

			return command;
		}

		/// <summary>
		/// Static, so the query can be built from settings alone without a connection. Rejects null
		/// settings or range.
		/// </summary>
		public static string CreateSelectPaymentsQuery(
			[NotNull] AgroSettings settings,
			[NotNull] Range range
			)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			if (range == null)
			{
				throw new ArgumentNullException(nameof(range));
			}

			// The inner SELECT is needed so the outer WHERE can filter on the PaymentNumber and
			// VoucherYear aliases. FIRST limits the row count only when MaximumRows is set, and
			// Text carries a credit-note label when KREDITNOTANR holds a value other than empty or
			// 0.
			string query =
				$@"--FETCH PAYMENTS IN RANGE {range.GetFrom()}-{range.GetTo(long.MaxValue)}
SELECT {(settings.MaximumRows.HasValue ? $"FIRST {settings.MaximumRows}" : "")}
    * 
FROM
(
    SELECT 
        1 AS IsPayment, 
        (p.ARSTALL || RIGHT('00000000' || p.BILAGSNR, 8) || RIGHT('000' || p.LOPENR, 3)) PaymentNumber,
        p.ARSTALL VoucherYear,
        p.KONTONR CustomerNumber,
        p.BETALINGSDATO PaymentDate,
        p.FAKTURANR InvoiceNumber,
        p.BILAGSNR VoucherNumber,
        p.LOPENR, 
        p.SISTENDRET LastModified,
        p.BRUKT Amount,
        TRIM(COALESCE(c.Fornavn,'') || ' ' || COALESCE(c.Etternavn,'')) AS Name,
        a.ADRESSE1 Address1,
        a.ADRESSE2 Address2,
        a.POSTNR ZipCode,
        a.POSTSTED City,
        c.PRIVATTELEFON AS PrivatePhone,
        c.TELEFON1 AS Phone,
        c.EPOST AS Email,
        c.EHF_EPOST AS EhfEmail, +
        c.ORGANISASJONSNR OrganisationNumber,
        IIF(KREDITNOTANR is null or TRIM(KREDITNOTANR) = '' or TRIM(KREDITNOTANR) = '0', '', 'Kreditnota nr.: ' || KREDITNOTANR) Text
    FROM AG_PMP_BETALING p
    INNER JOIN AG_RESKONTRO c ON c.KONTONR = p.KONTONR AND c.HOVEDBOKSKONTO <> 2400 
    LEFT OUTER JOIN AG_RESKONTRO_ADR a ON a.KONTONR = p.KONTONR 
)
WHERE 1=1 ";
			if (!string.IsNullOrEmpty(settings.SqlFilter))
			{
				query +=
					" AND (" + settings.SqlFilter + ") ";
			}

			// Range bounds are compared with the composite PaymentNumber, so a bound such as
			// 202300000123004 is needed, not a plain invoice number.
			if (range.From.HasValue)
			{
				query +=
					" AND PaymentNumber >= " + (range.From.Value);
			}

			if (range.To.HasValue)
			{
				query += " AND PaymentNumber <= " + (range.To.Value);
			}

			// Needs both a voucher year at or after the start year and a payment date strictly
			// after the start timestamp.
			if (settings.StartDate.HasValue)
			{
				query +=
					$" AND VoucherYear >= {settings.StartDate.Value.Year} AND PaymentDate > TIMESTAMP '{settings.StartDate.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}' ";
			}

			return query;
		}

		/// <summary>
		/// Opens a Firebird connection from the configured connection string.
		/// </summary>
		public override IDbConnection CreateDatabaseConnection()
		{
			return new FbConnection(Settings.ConnectionString);
		}
	
		/// <summary>
		/// Returns null rather than an empty sequence when no database query is configured;
		/// otherwise the base lookup runs.
		/// </summary>
		protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
		{
			// configured Company ("Firma") and Financial Year ("Regnskapsår") are set in connection string 
			if (string.IsNullOrEmpty(databaseQuery))
			{
				return null;
			}

			return base.FetchDatabases(connection, databaseQuery);
		}

		/// <summary>
		/// Only an InvalidOperationException whose message contains that exact text is swallowed;
		/// any other exception from the commit propagates.
		/// </summary>
		public override void CommitTransaction(IDbTransaction transaction)
		{
			try
			{
				base.CommitTransaction(transaction);
			}
			catch (InvalidOperationException e) when (e.Message.Contains(
				"This transaction has completed and it is no longer usable"))
			{
				// some versions of this dll have very unclear error messages about rolling back a transaction after bringing it back from the dead
				// this has no consequence, so we squelch this particular error
			}
		}
	}
}
