/*
 * Builds one SQL query that combines OINV rows with ORIN rows and hands it to the base class,
 * which runs it and turns each row into a voucher. Rows from the ORIN branch get a negated amount.
 * GetAddress is called on each row and reads the address columns that AddressQueryPart selected,
 * so the two must agree on column names. FetchInvoices then merges rows that the address joins
 * duplicated, so each document yields one voucher. Payments are not supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Client.Files;

namespace Galsarix.Ics.Client.Sql
{
	public class SapBusinessOneImplementation : SqlImplementationBase<SapBusinessOneSettings>
	{
		public SapBusinessOneImplementation(SapBusinessOneSettings settings)
			: base(settings)
		{
			
		}

		/// <summary>
		/// Invoices sharing a formatted number, type and document entry come back as one voucher
		/// each, since the billing address join can give several rows per document.
		/// </summary>
		protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
		{
			// The extenders are collected once here, so the check for each group does not
			// enumerate Extenders again.
			var extenders = Extenders.OfType<ISapBusinessOneAddressFilterExtender>().ToCollection();

			// A customer with two CRD1 billing addresses produces two rows with the same key, and
			// so a group of two.
			var groups = base.FetchInvoices(range, exportOpenOnly).GroupBy(i => new { i.NumberFormatted, i.VoucherType, i.SourceEntryId });

			foreach (var g in groups)
			{
				// A single-row group is returned unchanged.
				if (g.Count() <= 1)
				{
					yield return g.Single();
				}
				else
				{
					if (extenders.Any())
					{
                        // Picks the first row that any extender accepts through UseAddress. If
                        // none accepts one, it falls back to the first row, so a group still
                        // yields exactly one voucher.
                        yield return g.FirstOrDefault(i => extenders.Any(e => e.UseAddress(i))) ?? g.First();
					}
					else
					{
						// The query sorts only by InvoiceNumber, so which duplicate row comes
						// first is not fixed by the query.
						yield return g.First();
					}
				}
			}
		}

		/// <summary>
		/// Address4 is always selected, either as a real column or as NULL, so reading it here
		/// works in both address modes.
		/// </summary>
		protected override Address GetAddress(IDataReader reader)
		{
			var address = base.GetAddress(reader);

			address.Address2 = address.Address2.Append(ReadString(reader, "Address4"));

			// The Customer* columns exist only when UseInvoiceAddress is set. An empty document
			// address then falls back to the customer's CRD1 billing address.
			if (Settings.UseInvoiceAddress && address.IsNullOrEmpty())
			{
                return new Address()
				{
					Address1 = ReadString(reader, "CustomerAddress1"),
					Address2 = ReadString(reader, "CustomerAddress2").Append(ReadString(reader, "CustomerAddress3")),
					ZipCode = ReadString(reader, "CustomerZipCode"),
					City = ReadString(reader, "CustomerCity"),
					CountryCode = ReadString(reader, "CustomerCountryCode"),
				};
			}

			return address;
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			// The range bounds are read further down, so a null range is rejected before any
			// command is created.
			if (range == null)
			{
				throw new ArgumentNullException("range");
			}

			var command = connection.CreateCommand();
			command.Transaction = transaction;
            var conn = transaction.Connection;

			// The outer SELECT TOP n applies the row limit after the UNION ALL and all filters.
			string query = "SELECT ";
            if (Settings.MaximumRows.HasValue)
            {
                query = query + "TOP " + Settings.MaximumRows.Value + " ";
            }
            query +=
                "* FROM (SELECT ";

			// Both UNION ALL branches must add the same optional columns in the same order, which
			// is why this block is repeated for ORIN.
			if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
			{
				query = query + "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
			}
			// NoMonitoring is 1 when BlockDunn is 'Y', or when the configured criteria holds if it
			// is set.
			if (string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
			{
				query += "CASE WHEN OINV.BlockDunn = 'Y' THEN 1 ELSE 0 END NoMonitoring, ";
			}
			else
			{
                query = query + "CASE WHEN OINV.BlockDunn = 'Y' OR (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
			}

            query +=
                "OINV.DocNum InvoiceNumber,\r\nOINV.DocEntry SourceEntryId, \r\nOCRD.CardCode CustomerNumber,\r\nOCRD.CardName Name, ";

            query +=
                AddressQueryPart();

            // {0} and {1} are filled in later with the connection's database name and the object
            // owner.
            query +=
                "OINV.NumAtCard Reference,\r\nOINV.DocDate InvoiceDate, \r\nOINV.DocDueDate DueDate,\r\nOINV.DocTotal Amount,\r\n--OINV.U_AIG_KID KID,\r\nOINV.DocCur CurrencyCode,\r\nOINV.SlpCode SalesPerson,\r\nOINV.DocStatus\r\n\r\nFROM [{0}].[{1}].OINV OINV\r\nINNER JOIN [{0}].[{1}].OCRD OCRD ON (OCRD.CardCode = OINV.CardCode)\r\nLEFT JOIN [{0}].[{1}].CRD1 CRDI ON (CRDI.CardCode = OCRD.CardCode AND CRDI.AdresType = 'B') \r\nLEFT JOIN [{0}].[{1}].INV12 i ON i.DocEntry = OINV.DocEntry\r\n\r\nUNION ALL\r\n\r\nSELECT ";

			if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
			{
				query = query + "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
			}
			if (string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
			{
				query += "CASE WHEN ORIN.BlockDunn = 'Y' THEN 1 ELSE 0 END NoMonitoring, ";
			}
			else
			{
				query = query + "CASE WHEN ORIN.BlockDunn = 'Y' OR (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
			}
	
            query +=
                "ORIN.DocNum InvoiceNumber,\r\nORIN.DocEntry SourceEntryId, \r\nOCRD.CardCode CustomerNumber,\r\nOCRD.CardName Name, ";

            query +=
                AddressQueryPart();

            // The amount is negated in this branch, so ORIN documents come back with negative
            // totals.
            query +=
                "ORIN.NumAtCard Reference,\r\nORIN.DocDate InvoiceDate, \r\nORIN.DocDueDate DueDate,\r\n-ORIN.DocTotal Amount,\r\n--ORIN.U_AIG_KID KID,\r\nORIN.DocCur CurrencyCode,\r\nORIN.SlpCode SalesPerson,\r\nORIN.DocStatus\r\n\r\nFROM [{0}].[{1}].ORIN ORIN\r\nINNER JOIN [{0}].[{1}].OCRD OCRD ON (OCRD.CardCode = ORIN.CardCode)\r\nLEFT JOIN [{0}].[{1}].CRD1 CRDI ON (CRDI.CardCode = OCRD.CardCode AND CRDI.AdresType = 'B')\r\nLEFT JOIN [{0}].[{1}].RIN12 i ON i.DocEntry = ORIN.DocEntry\r\n) combined ";

			// The filters are on the derived table "combined", so column aliases such as DocStatus
			// and InvoiceNumber can be used.
			if (exportOpenOnly)
			{
				query += "where DocStatus='O' ";
			}
			else
			{
				query += "where 1=1 ";
			}

			// SqlFilter is appended after this Format call, so braces in the filter are not
			// treated as placeholders.
			query = string.Format(query, conn.Database, Settings.ObjectOwner);

			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				query = query + " and (" + Settings.SqlFilter + ") ";
			}
			
			if (range.From != null)
			{
				// InvoiceNumber is compared as an unquoted number.
				query += " and InvoiceNumber >= " + range.From.Value;
			}
			if (range.To != null)
			{
				query += " and InvoiceNumber <= " + range.To.Value;
			}
			if (Settings.StartDate.HasValue)
			{
				// The date is written as four-digit year, month and day separated by slashes,
				// using the invariant culture.
				query += string.Format(" AND InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
			}

			query += " order by InvoiceNumber";

			command.CommandText = query;

			return command;
		}

		/// <summary>
		/// Each fragment ends with a comma because the Reference column follows it. In
		/// invoice-address mode, the B-suffixed document columns become Address1–4, and the
		/// customer and delivery columns are added as well.
		/// </summary>
		private string AddressQueryPart()
		{
			if (Settings.UseInvoiceAddress)
			{
				return "i.StreetB Address1,\r\ni.BuildingB Address2, \r\ni.Address2B Address3,\r\ni.Address3B Address4, \r\ni.ZipCodeB ZipCode,\r\ni.CityB City,\r\ni.CountryB CountryCode, \r\n\r\nCRDI.Street CustomerAddress1,\r\nCRDI.Building CustomerAddress2, \r\nCRDI.Address2 CustomerAddress3,\r\nCRDI.ZipCode CustomerZipCode,\r\nCRDI.City CustomerCity,\r\nCRDI.Country CustomerCountryCode, \r\n\r\ni.StreetS DeliveryAddress1,\r\ni.BuildingS DeliveryAddress2, \r\ni.Address2S DeliveryAddress3,\r\ni.Address3S DeliveryAddress4, \r\ni.ZipCodeS DeliveryZipCode,\r\ni.CityS DeliveryCity,\r\ni.CountryS DeliveryCountryCode, ";
			}

			// Address4 is selected as NULL so GetAddress can read it without a second code path.
			return "CRDI.Street Address1,\r\nCRDI.Building Address2, \r\nCRDI.Address2 Address3,\r\nNULL AS Address4, \r\nCRDI.ZipCode,\r\nCRDI.City,\r\nCRDI.Country CountryCode, ";
		}

		protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
		{
			// Payments are not supported by this source.
			throw new NotSupportedException("Payments are not supported");
		}
	}
}
