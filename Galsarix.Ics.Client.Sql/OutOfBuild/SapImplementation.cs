/*
 * Reads invoice line items from the union of BSID and BSAD, joined to KNA1 for the customer name
 * and address. It picks a SAP HANA, ODBC, SQL Server or DB2 connection by matching keys in the
 * connection string. The query limits rows with TOP only on SQL Server and with FETCH FIRST only
 * on DB2. Each row's debit/credit indicator sets the voucher type, the sign and the due date, and
 * customer numbers lose their leading zeros.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Globalization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Client.Files;

namespace Galsarix.Ics.Client.Sql
{
	public class SapImplementation : SqlImplementationBase<SapSettings>
	{
		public SapImplementation(SapSettings settings)
			: base(settings)
		{
		}

		/// <summary>
		/// String.Contains is case-sensitive, so the keys must match exactly, for example "SERVER="
		/// and not "Server=".
		/// </summary>
		protected override IDbConnection CreateConnection()
		{
			Exception hexception = null;

			if (Settings.ConnectionString.Contains("SERVER="))
			{
				try
				{
					var connection = new Sap.Data.Hana.HanaConnection(Settings.ConnectionString);
					connection.Open();
					return connection;
				}
				catch (Exception e)
				{
					// A failed HANA attempt is kept rather than thrown, so the ODBC or SQL Server
					// branch can still be tried.
					hexception = new Exception("Failed to connection using a SAP HANA connection", e);
				}
			}

			if (Settings.ConnectionString.Contains("Driver=") || Settings.ConnectionString.Contains("DSN="))
			{
				var connection = new OdbcConnection(Settings.ConnectionString);

				try
				{
					OpenConnection(connection);
				}
				catch (Exception e3)
				{
					// If HANA also failed, both errors are reported together. Otherwise the
					// original exception is rethrown with its stack trace intact.
					if (hexception != null)
					{
						throw new AggregateException(hexception, e3);
					}

					throw;
				}

				return connection;
			}

			if (Settings.ConnectionString.Contains("Data Source="))
			{
                var connection = new SqlConnection(Settings.ConnectionString);

                try
                {
                    OpenConnection(connection);
                }
                catch (Exception e3)
                {
                    if (hexception != null)
                    {
                        throw new AggregateException(hexception, e3);
                    }

                    throw;
                }

                return connection;

            }

	        // When no other key matched, the stored HANA failure is the result.
	        if (hexception != null)
	        {
	            throw hexception;
	        }

	        // This fallback DB2 connection is returned without being opened in this method, unlike
	        // the branches above.
	        return new IBM.Data.DB2.DB2Connection(Settings.ConnectionString);
		}

		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
		{
			var invoice = base.GetInvoice(reader, debtor, range);
			var debitCreditIndicator = ReadString(reader, "DebitCreditIndicator");
            // "H" rows are credit notes and get a negative amount. Their due date is whatever the
            // base class set.
            if (debitCreditIndicator == "H")
			{
				//H-delregnskap er kreditnota
				invoice.Amount = -invoice.Amount;
				invoice.VoucherType = VoucherType.CreditNote;
			}
			else if (debitCreditIndicator == "S")
			{
				//S-delregnskap er faktura (invoice)
				invoice.DateDue = ReadDate(reader, "PaymentDateBase").GetValueOrDefault(invoice.Date).AddDays(ReadInt(reader, "PaymentDays"));

				invoice.VoucherType = VoucherType.Invoice;
			}
			else
			{
				// Any other value, including an empty one, stops the read with an exception.
				throw new Exception("Invalid debit/credit indicator '" + debitCreditIndicator + "' for " + invoice);
			}

			return invoice;
		}

		protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
		{
			var debtor = base.GetDebtor(reader, includeAddress, allowEmptyNumber);

			if (debtor != null)
			{
				// For example, "0000012345" becomes "12345".
				debtor.Number = debtor.Number.TrimStart(new[] {'0'});
			}

			return debtor;
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (range == null)
			{
				throw new ArgumentNullException("range");
			}

			// HANA and ODBC connections set neither flag, so MaximumRows has no effect on them.
			var useTop = connection is SqlConnection;
            var useFetchFirst = connection is IBM.Data.DB2.DB2Connection;

			var command = connection.CreateCommand();
			command.Transaction = transaction;

			var query =
                "SELECT ";

            if (useTop)
            {
                if (Settings.MaximumRows.HasValue)
                {
                    query = query + " TOP " + Settings.MaximumRows.Value + " ";
                }
            }

            // UNION, not UNION ALL, drops rows that are identical in BSID and BSAD. {0} is the
            // object owner.
            query +=
                " \r\ni.*,\r\nKNA1.NAME1 Name, \r\nKNA1.STRAS Address1, \r\nKNA1.PSTLZ ZipCode, \r\nKNA1.ORT01 City\r\n\r\n    FROM \r\n(\r\n    SELECT \r\n    BSID.BUKRS CompanyCode, \r\n    BSID.VBELN InvoiceNumber, \r\n    BSID.BLDAT InvoiceDate, \r\n    BSID.ZFBDT PaymentDateBase, \r\n    BSID.ZBD1T PaymentDays, \r\n    BSID.WRBTR Amount, \r\n    BSID.WAERS CurrencyCode, \r\n    BSID.ZUONR KID, \r\n    BSID.BLART VoucherTypeCode, \r\n    BSID.KUNNR CustomerNumber, \r\n    BSID.SHKZG DebitCreditIndicator,\r\n    BSID.SGTXT Text \r\n    FROM {0}.BSID AS BSID\r\n\r\n    UNION SELECT \r\n    BSAD.BUKRS CompanyCode, \r\n    BSAD.VBELN InvoiceNumber, \r\n    BSAD.BLDAT InvoiceDate, \r\n    BSAD.ZFBDT PaymentDateBase, \r\n    BSAD.ZBD1T PaymentDays, \r\n    BSAD.WRBTR Amount, \r\n    BSAD.WAERS CurrencyCode, \r\n    BSAD.ZUONR KID, \r\n    BSAD.BLART VoucherTypeCode, \r\n    BSAD.KUNNR CustomerNumber, \r\n    BSAD.SHKZG DebitCreditIndicator,\r\n    BSAD.SGTXT Text\r\n    FROM {0}.BSAD AS BSAD\r\n\r\n) i\r\nLEFT OUTER JOIN {0}.KNA1 AS KNA1 ON KNA1.KUNNR = i.CustomerNumber          \r\n";

            // Only rows with voucher type code 'RV' are exported.
            query +=
                "WHERE i.VoucherTypeCode = 'RV' ";

			if (!string.IsNullOrEmpty(Settings.CompanyCode))
			{
				// Single quotes are doubled so the company code stays inside the SQL literal.
				query = query + " AND i.CompanyCode ='" + Settings.CompanyCode.Replace("'", "''") + "'";
			}

			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				query = query + " AND (" + Settings.SqlFilter + ") ";
			}
		    if (!string.IsNullOrEmpty(range.NumberFormat))
		    {
                throw new NotSupportedException("NumberFormat is not yet supported");
            }
            if (range.From != null)
			{
				// Bounds are padded to ten digits and compared as text. For example, 12345 becomes
				// '0000012345', so text order matches numeric order for numbers of up to ten
				// digits.
				query = query + " AND i.InvoiceNumber >= '" + range.From.Value.ToString("0000000000") + "'";
			}
			if (range.To != null)
			{
				query = query + " AND i.InvoiceNumber <= '" + range.To.Value.ToString("0000000000") + "'";
			}
            if (Settings.StartDate.HasValue)
            {
				// The date is written as yyyyMMdd text, which sorts the same way as the date.
				query += string.Format(" AND i.InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            }

            query +=
                " ORDER BY i.InvoiceNumber";

            if (useFetchFirst)
            {
                if (Settings.MaximumRows.HasValue)
                {
                    // FETCH FIRST goes after ORDER BY, so the limit applies to rows already sorted
                    // by invoice number.
                    query += string.Format(" FETCH FIRST {0} ROWS ONLY", Settings.MaximumRows.Value);
                }
            }

			command.CommandText = string.Format(query, Settings.ObjectOwner);

			return command;
		}

		/// <summary>
		/// Returns yyyyMMdd, the same form the StartDate filter writes.
		/// </summary>
		protected override string StringDateFormat
		{
			get
			{
				return "yyyyMMdd";
			}
		}

        /// <summary>
        /// Payments are not supported by this source.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            throw new NotSupportedException("Payments are not supported");
        }
    }
}
