/*
 * Builds and post-processes the invoice query for an SAP Business One database.
 * CreateSelectInvoicesQuery unions three document tables (OINV, ORIN, ODPI) into one derived
 * table, then filters, limits and orders it. Each table is joined to its customer and billing
 * addresses, and AddressQueryPart supplies that branch's address columns depending on
 * UseInvoiceAddress. The base class reads the rows back, calling GetAddress to choose between
 * invoice and customer address. FetchInvoices then collapses the duplicate rows the address joins
 * produce, letting registered address filter extenders pick which row survives.
 */
namespace Galsarix.Ics.Client.Sql
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Odbc;
	using System.Data.SqlClient;
	using System.Globalization;
	using System.Linq;
	using Galsarix.Ics.Contracts;
	using Galsarix.Ics.FileFormats;
	using Galsarix.Ics.Library;
	using Galsarix.Ics.ServiceContracts;
	using Address = Galsarix.Ics.ServiceContracts.Address;

	public class SapBusinessOneImplementation : SqlImplementationBase<SapBusinessOneSettings>
	{
		public SapBusinessOneImplementation(SapBusinessOneSettings settings)
			: base(settings)
		{
		}

		protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
		{
			// Materialised once so the extender list is not re-enumerated for every row of every
			// group.
			var extenders = Extenders.OfType<ISapBusinessOneAddressFilterExtender>().ToCollection();
			// The address joins can return one row per billing address, so rows sharing a
			// formatted number, type and document entry are collapsed to a single voucher.
			foreach (var vgroup in base.FetchInvoices(range, exportOpenOnly).GroupBy(i => new { i.NumberFormatted, i.VoucherType, i.SourceEntryId }))
			{
				// A group has more than one row only when the customer has several billing address
				// rows in CRD1.
				if (vgroup.Count() > 1)
				{
					if (extenders.Any())
					{
						// The first row accepted by any extender wins, falling back to the first
						// row when none accepts. For example, if a customer's first billing
						// address has an e-mail address in Address1 and the second has a street,
						// the e-mail filter extender selects the second row.
						yield return vgroup.FirstOrDefault(i => extenders.Any(e => e.UseAddress(i))) ?? vgroup.First();
					}
					else
					{
						yield return vgroup.First();
					}
				}
				else
				{
					// A one-row group is yielded as is; Single cannot fail here because the count
					// was checked above.
					yield return vgroup.Single();
				}
			}
		}

		protected override Address GetAddress(IDataReader reader)
		{
			var address = base.GetAddress(reader);
			// Folds the fourth invoice address line into Address2; in customer-address mode the
			// query selects NULL for Address4.
			address.Address2 = address.Address2.Append(reader.ReadString("Address4"), null, true);

			// Falls back to the customer's CRD1 billing address only when invoice addresses are in
			// use and the invoice's own address came back empty; delivery columns are not carried
			// into the fallback.
			if (Settings.UseInvoiceAddress && address.IsNullOrEmpty(true))
			{
				return new Address
				{
					Address1 = reader.ReadString("CustomerAddress1"), 
					Address2 = reader.ReadString("CustomerAddress2").Append(reader.ReadString("CustomerAddress3"), null, true),
					ZipCode = reader.ReadString("CustomerZipCode"), 
					City = reader.ReadString("CustomerCity"),
					CountryCode = reader.ReadString("CustomerCountryCode"),
				};
			}

			return address;
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (range == null)
			{
				throw new ArgumentNullException(nameof(range));
			}

			var command = connection.CreateCommand();
			command.Transaction = transaction;
			// The connection's current database name becomes the {0} prefix of every table
			// reference in the query.
			command.CommandText = CreateSelectInvoicesQuery(exportOpenOnly, range, connection.Database);
			return command;
		}

		/// <summary>
		/// Every UNION ALL branch must produce the same columns in the same order. That is why each
		/// optional criteria column is added to all three branches or to none. The outer SELECT
		/// over the derived table "combined" lets TOP, the WHERE conditions and ORDER BY use the
		/// column aliases and apply across all three document types at once.
		/// </summary>
		public string CreateSelectInvoicesQuery(bool exportOpenOnly, Range range, string database)
		{
			string sql = @"SELECT ";

			// TOP counts joined rows, so a document with two billing addresses uses two of the
			// allowed rows before FetchInvoices groups them.
			if (Settings.MaximumRows != null)
			{
				sql += "TOP " + Settings.MaximumRows.Value + " ";
			}

			sql += "* " +
					"FROM " +
					"( " +
					"	SELECT ";

			// The configured expression is inserted verbatim inside CASE WHEN, giving a 1/0
			// NoDebtorMonitoring flag.
			if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
			{
				sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
			}

			// A document is always flagged NoMonitoring when BlockDunn is 'Y'; the configured
			// criteria can only add further documents to the flag.
			if (string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
			{
				sql += "CASE WHEN OINV.BlockDunn = 'Y' THEN 1 ELSE 0 END NoMonitoring, ";
			}
			else
			{
				sql += "CASE WHEN OINV.BlockDunn = 'Y' OR (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
			}

			// DocEntry is selected as SourceEntryId so FetchInvoices can tell apart documents that
			// share a formatted number.
			sql += @"
				OINV.DocNum InvoiceNumber,
				OINV.DocEntry SourceEntryId, 
				OCRD.CardCode CustomerNumber,
				OCRD.CardName Name, ";

			sql += this.AddressQueryPart();

			sql += @"
				OINV.NumAtCard Reference,
				OINV.DocDate InvoiceDate, 
				OINV.DocDueDate DueDate,
				OINV.DocTotal Amount,
				--OINV.U_AIG_KID KID,
				OINV.DocCur CurrencyCode,
				OINV.SlpCode SalesPerson,
				OINV.DocStatus

					FROM [{0}].[{1}].OINV OINV
					INNER JOIN [{0}].[{1}].OCRD OCRD ON (OCRD.CardCode = OINV.CardCode)
					LEFT JOIN [{0}].[{1}].CRD1 CRDI ON (CRDI.CardCode = OCRD.CardCode AND CRDI.AdresType = 'B') 
					LEFT JOIN [{0}].[{1}].INV12 i ON i.DocEntry = OINV.DocEntry

				UNION ALL

				SELECT ";

			if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
			{
				sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
			}

			if (string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
			{
				sql += "CASE WHEN ORIN.BlockDunn = 'Y' THEN 1 ELSE 0 END NoMonitoring, ";
			}
			else
			{
				sql += "CASE WHEN ORIN.BlockDunn = 'Y' OR (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
			}

			sql += @"
				ORIN.DocNum InvoiceNumber,
				ORIN.DocEntry SourceEntryId, 
				OCRD.CardCode CustomerNumber,
				OCRD.CardName Name, ";

			sql += this.AddressQueryPart();

			// This branch negates DocTotal, so its amounts come back with the opposite sign to the
			// other two branches.
			sql += @"				ORIN.NumAtCard Reference,
				ORIN.DocDate InvoiceDate, 
				ORIN.DocDueDate DueDate,
				-ORIN.DocTotal Amount,
				--ORIN.U_AIG_KID KID,
				ORIN.DocCur CurrencyCode,
				ORIN.SlpCode SalesPerson,
				ORIN.DocStatus

					FROM [{0}].[{1}].ORIN ORIN
					INNER JOIN [{0}].[{1}].OCRD OCRD ON (OCRD.CardCode = ORIN.CardCode)
					LEFT JOIN [{0}].[{1}].CRD1 CRDI ON (CRDI.CardCode = OCRD.CardCode AND CRDI.AdresType = 'B')
					LEFT JOIN [{0}].[{1}].RIN12 i ON i.DocEntry = ORIN.DocEntry

				UNION ALL

				SELECT ";

			if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
			{
				sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
			}

			if (string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
			{
				sql += "CASE WHEN ODPI.BlockDunn = 'Y' THEN 1 ELSE 0 END NoMonitoring, ";
			}
			else
			{
				sql += "CASE WHEN ODPI.BlockDunn = 'Y' OR (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
			}

			sql += @"
				ODPI.DocNum InvoiceNumber,
				ODPI.DocEntry SourceEntryId, 
				OCRD.CardCode CustomerNumber,
				OCRD.CardName Name, ";

			sql += this.AddressQueryPart();

			sql += @"				ODPI.NumAtCard Reference,
				ODPI.DocDate InvoiceDate, 
				ODPI.DocDueDate DueDate,
				ODPI.DocTotal Amount,
				--ODPI.U_AIG_KID KID,
				ODPI.DocCur CurrencyCode,
				ODPI.SlpCode SalesPerson,
				ODPI.DocStatus

					FROM [{0}].[{1}].ODPI ODPI
					INNER JOIN [{0}].[{1}].OCRD OCRD ON (OCRD.CardCode = ODPI.CardCode)
					LEFT JOIN [{0}].[{1}].CRD1 CRDI ON (CRDI.CardCode = OCRD.CardCode AND CRDI.AdresType = 'B')
					LEFT JOIN [{0}].[{1}].DPI12 i ON i.DocEntry = ODPI.DocEntry
				) combined ";

			// DocStatus is only filtered here, on the combined rows, so the open-only rule applies
			// to all three branches.
			if (exportOpenOnly)
			{
				sql += "where DocStatus='O' ";
			}
			else
			{
				sql += "where 1=1 ";
			}

			// Substitutes the database and object owner into the [{0}].[{1}] table prefixes.
			// SqlFilter and the range conditions are appended afterwards, so braces in them are
			// not read as format placeholders.
			sql = string.Format(sql, database, Settings.ObjectOwner);

			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				sql += " and (" + Settings.SqlFilter + ") ";
			}

			if (range.From != null)
			{
				// Range bounds are compared numerically against DocNum: From 100 and To 200 add
				// "and InvoiceNumber >= 100 and InvoiceNumber <= 200".
				sql += " and InvoiceNumber >= "+range.From.Value;
			}

			if (range.To != null)
			{
				sql += " and InvoiceNumber <= "+range.To.Value;
			}

			if (Settings.StartDate != null)
			{
				// The invariant culture keeps the literal slashes in yyyy/MM/dd; another culture
				// would replace them with its own date separator.
				sql += string.Format(" AND InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
			}

			// Ordering by number makes TOP keep the lowest invoice numbers.
			sql += " order by InvoiceNumber";

			return sql;
		}

        /// <summary>
        /// The invoice-address variant reads the billing (B suffix) and delivery (S suffix) columns
        /// of the document's address table. It also selects the customer's CRD1 columns as the
        /// fallback GetAddress uses. The customer variant supplies only CRD1 columns and a NULL
        /// Address4 so both variants feed the same base column names.
        /// </summary>
        private string AddressQueryPart()
        {
            if (Settings.UseInvoiceAddress)
            {
                return @"i.StreetB Address1,
				i.BuildingB Address2, 
				i.Address2B Address3,
				i.Address3B Address4, 
				i.ZipCodeB ZipCode,
				i.CityB City,
				i.CountryB CountryCode, 

				CRDI.Street CustomerAddress1,
				CRDI.Building CustomerAddress2, 
				CRDI.Address2 CustomerAddress3,
				CRDI.ZipCode CustomerZipCode,
				CRDI.City CustomerCity,
				CRDI.Country CustomerCountryCode, 

				i.StreetS DeliveryAddress1,
				i.BuildingS DeliveryAddress2, 
				i.Address2S DeliveryAddress3,
				i.Address3S DeliveryAddress4, 
				i.ZipCodeS DeliveryZipCode,
				i.CityS DeliveryCity,
				i.CountryS DeliveryCountryCode, ";
            }
            else
            {
                return @"CRDI.Street Address1,
				CRDI.Building Address2, 
				CRDI.Address2 Address3,
				NULL AS Address4, 
				CRDI.ZipCode,
				CRDI.City,
				CRDI.Country CountryCode, ";
            }
        }
	}
}
