/*
 * Builds SQL text for a Dynamics NAV database whose tables and columns carry Norwegian names, and
 * adjusts debtor names on invoices read back from that SQL. ResolveBuilder hands back this same
 * object, so one settings instance drives every query, and Configure needs no connection setup.
 * Each query is a composite format string whose {0}, {1} and {2} slots receive the database name,
 * Settings.CompanyName and Settings.ObjectOwner. The SqlFilter, start-date and range conditions
 * are appended only after that formatting. Any braces they contain therefore reach SQL unchanged
 * instead of breaking string.Format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
	public class Incadea2NorwegianExtender : DynamicsNavSqlImplementation.IResolveTheQueryBuilder, IDynamicsNavSqlQueryBuilder, IGetInvoiceExtender
	{
		public DynamicsNavSqlSettings Settings { get; private set; }

		public Incadea2NorwegianExtender(DynamicsNavSqlSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}
			Settings = settings;
		}

		public IDynamicsNavSqlQueryBuilder ResolveBuilder()
		{
			return this;
		}

		public void Configure(IDbConnection connection, IDbTransaction transaction)
		{
		}

		public string BuildInvoiceSql(bool exportOpenOnly, Range range, string databaseName, bool getCreditNotes)
		{
			// The word is spliced into table names, so a credit-note run reads
			// "[{1}$Salgskreditnotahode]" and "…linje" where an invoice run reads
			// "[{1}$Salgsfakturahode]" and "…linje".
			string typeDescriptionThawEssSettings = getCreditNotes ? "kreditnota" : "faktura";
			// Standard Dynamics Nav SQL query (No-Extension), but added navision standard columns used by Norwegian Incadea2(?) based installtions
			string selectStatement = "SELECT ";

			if (Settings.MaximumRows.HasValue)
			{
				selectStatement += " top " + Settings.MaximumRows.Value + " ";
			}

			if (exportOpenOnly)
			{
				// This column list only resolves because the remainderdetails join below is added
				// under the same exportOpenOnly flag; both must change together.
				selectStatement += "remainderdetails.*, ";
			}

			selectStatement += @"
cast(i.[Nr_] as varchar) InvoiceNumber,
details.*,
i.[Faktura til kundenr_] CustomerNumber,
i.[Deres referanse] Reference,
i.[Faktura til navn] Name,
i.[Faktura til adresse] Address1,
i.[Faktura til adresse 2] Address2,
i.[Faktura til postnr_] ZipCode,
i.[Faktura til sted] City,
i.[Faktura til landkode] CountryCode,
i.[Valutakode] CurrencyCode,
c.[Telefonnr_ Arbeid] Phone,
i.[Bilagsdato] InvoiceDate,
i.[Forfallsdato] DueDate,
i.[Kjøretøy Reg_nr_] + ' ' + i.[Kjøretøy modell] Text,
i.[Selgerkode] SalesPerson,
c.[Organisasjonsnr_] OrganisationNumber
from [{0}].[{2}].[{1}$Salgs" + typeDescriptionThawEssSettings + @"hode] i 
left outer join [{0}].[{2}].[{1}$Kunde] c on i.[Faktura til kundenr_] = c.[Nr_] ";

			// default format of Sum of $Salgsfakturalinje Primary key lines for an invoice
			selectStatement += "inner join (Select cast([Bilagsnr_] as varchar) Id, Sum([Beløp inkl_ mva_]) Amount , Sum([Beløp]) NetAmount, Sum([Beløp inkl_ mva_] - [Beløp]) VatAmount from [{0}].[{2}].[{1}$Salgs" + typeDescriptionThawEssSettings + "linje] group by [Bilagsnr_]) details on details.Id = cast(i.[Nr_] as varchar) ";

			if (exportOpenOnly)
			{
				// Only documents with at least one open customer ledger entry survive this inner
				// join, and Remainder is the sum of their open remaining amounts.
				selectStatement += "inner join (Select cast(b.[Bilagsnr_] as varchar) Id, Sum(b.[Restbeløp]) Remainder from [{0}].[{2}].[{1}$Kunde post] b where b.[Åpen] = 1 group by b.[Bilagsnr_]) remainderdetails on remainderdetails.Id = cast(i.[Nr_] as varchar) ";
			}

			// This condition gives the query a WHERE clause up front, so every later filter can be
			// appended as a plain " and (...)".
			selectStatement += "where i.[Bokføringsdato] > '1900/01/01' ";

			// Formatting happens before SqlFilter is appended.
			selectStatement = string.Format(selectStatement, databaseName, Settings.CompanyName, Settings.ObjectOwner);

			if (!String.IsNullOrEmpty(Settings.SqlFilter))
			{
				selectStatement += " and (" + Settings.SqlFilter + ") ";
			}

			if (Settings.StartDate.HasValue)
			{
				// Invariant culture keeps the date literal as yyyy/MM/dd whatever the machine's
				// regional settings are.
				selectStatement += String.Format(" and i.[Bilagsdato] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
			}

			// A null filter means the range sets no bound, and then no condition is added.
			string rangeFilter = new AlphaNumericSqlRangeFilterBuilder("i.[Nr_]").Get(range);

			if (rangeFilter != null)
			{
				selectStatement += " and (" + rangeFilter + ")";
			}
			
			// Sorting uses the InvoiceNumber alias, which is the header number cast to varchar, so
			// the order is textual rather than numeric.
			return selectStatement + " Order By InvoiceNumber";
		}

		public string BuildInvoiceLineSql(string databaseName, Invoice[] invoices, bool getCreditNotes)
		{
			return null;  // null = do not implement extender and default behaviour will be used
		}

		public string BuildTransactionsSql(bool exportOpenOnly, Range range, string databaseName)
		{
			// Standard Dynamics Nav SQL query (No-Extension), but added navision standard columns used by Norwegian Incadea2(?) based installtions
			string selectStatement = "SELECT ";

			if (Settings.MaximumRows.HasValue)
			{
				selectStatement += " TOP " + Settings.MaximumRows.Value + " ";
			}

			if (exportOpenOnly)
			{
				selectStatement += "b.[Restbeløp] Remainder, ";
			}

			selectStatement += @"
b.[Bilagstype] DocumentType, 
b.[Beløp] Amount, 
b.[Bilagsnr_] InvoiceNumber,
b.[Kundenr_] CustomerNumber,
c.[Navn] Name,
c.[Fornavn] FirstName, 
c.[Etternavn] LastName, 
c.[Adresse] Address1,
c.[Adresse 2] Address2,
c.[Postnr_] ZipCode,
c.[Sted] City,
c.[Landkode] CountryCode,
b.[Valutakode] CurrencyCode,
c.[Telefonnr_ Arbeid] Phone,
b.[Bilagsdato] InvoiceDate,
b.[Forfallsdato] DueDate,
c.[Organisasjonsnr_] OrganisationNumber
from [{0}].[{2}].[{1}$Kunde post] b 
left outer join [{0}].[{2}].[{1}$Kunde] c on b.[Kundenr_] = c.[Nr_] ";

			selectStatement += "WHERE b.[Bokføringsdato] > '1900/01/01' ";

			if (exportOpenOnly)
			{
				selectStatement += " AND b.[Åpen] = 1";
			}
			else
			{
				// Maps the settings flags to Bilagstype codes: payments 1, invoices 2, credit
				// notes 3. With GetInvoices and GetCreditNotes set, this yields "IN (2,3)".
				// Leaving all three flags off throws, because an empty IN list would not be valid
				// SQL.
				List<int> list = new List<int>();
				if (Settings.GetPayments)
				{
					list.Add(1);
				}
				if (Settings.GetInvoices)
				{
					list.Add(2);
				}
				if (Settings.GetCreditNotes)
				{
					list.Add(3);
				}
				if (!list.Any())
				{
					throw new Exception("Either GetInvoices, GetCreditNotes or GetPayments must be used");
				}

				selectStatement += " and (b.[Bilagstype] IN (" + String.Join(",", list.Select(t => t.ToString()).ToArray()) + ")";
				// The OR stays inside the parenthesis opened with IN and closed just below, so the
				// unknown-voucher case does not escape the other AND conditions.
				if (Settings.GetUnknownVouchers)
				{
					selectStatement += " OR ISNULL(b.[Bilagstype], 0) = 0";
				}
				selectStatement += ")";
			}

			selectStatement = string.Format(selectStatement, databaseName, Settings.CompanyName, Settings.ObjectOwner);

			if (!String.IsNullOrEmpty(Settings.SqlFilter))
			{
				selectStatement += " and (" + Settings.SqlFilter + ") ";
			}

			if (Settings.StartDate.HasValue)
			{
				selectStatement += String.Format(" and b.[Bilagsdato] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
			}

			string rangeFilter = new AlphaNumericSqlRangeFilterBuilder("b.[Bilagsnr_]").Get(range);

			if (rangeFilter != null)
			{
				selectStatement += " and (" + rangeFilter + ")";
			}
			return selectStatement + " Order By b.[Bilagsnr_]";
		}

		public string BuildPaymentsSql(Range range, string databaseName)
		{
			// Payments are never built here; every call throws.
			throw new NotSupportedException("Retrieving payments is not supported");
		}

		public IEnumerable<string> BuildKidConfigurationSqlQueries(string databaseName)
		{
			// Returns exactly one query, reading the KID setup and the two KID length fields from
			// the first row of the company's sales setup table.
			return new string[] { string.Format(@"SELECT top 1
                            s.[KID oppsett] KidSetup,
                            s.[Kundenr_ lengde] KidCustomerLength,
                            s.[Bilagsnr_lengde] KidInvoiceLength
                            FROM [{0}].[{2}].[{1}$Salgsoppsett] s", databaseName, Settings.CompanyName, Settings.ObjectOwner) };
		}

		public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
		{
			var firstName = reader.ReadString("FirstName");
			var lastName = reader.ReadString("LastName");
			// Both parts must be non-empty, and the trimmed debtor name must start,
			// case-insensitively, with "last first". For example, Name "Doe John", FirstName
			// "John" and LastName "Doe" becomes "John Doe". The result is written to
			// invoice.Debtor.Name, not to the debtor argument.
			if (!firstName.IsNullOrEmpty() && !lastName.IsNullOrEmpty() &&
			    debtor.Name.Trim().StartsWith((lastName + " " + firstName).Trim(), StringComparison.InvariantCultureIgnoreCase))
			{
				// Name is supposedly concatenation of firstname and lastname in inverted order
				invoice.Debtor.Name = firstName + " " + lastName;
			}

			return invoice;
		}
	}
}
