/*
 * Reads SAP customer invoices over ODBC or SqlClient. CreateSelectInvoicesCommand unions the BSID
 * and BSAD item tables restricted to voucher type RV, joins KNA1 for the customer's name and
 * address, and filters by company code, number range and start date. The base class reads each
 * row, and the overrides here adjust it: GetInvoice turns the debit/credit indicator into sign,
 * voucher type and due date, and GetDebtor strips leading zeros from customer numbers.
 */
namespace Galsarix.Ics.Client.Sql
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Odbc;
	using System.Data.SqlClient;
	using System.Globalization;
	using Galsarix.Ics.Contracts;
	using Galsarix.Ics.FileFormats;
	using Galsarix.Ics.Library;
	using Galsarix.Ics.ServiceContracts;
	using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

	public class SapImplementation : SqlImplementationBase<SapSettings>
	{
		public SapImplementation(SapSettings settings)
			: base(settings)
		{
		}

		/// <summary>
		/// The connection type is chosen by substrings of the connection string, checked in order.
		/// A string containing SERVER= is rejected even if it also contains Driver=. Driver= or
		/// DSN= selects ODBC, Data Source= selects SqlClient, and anything else is rejected.
		/// </summary>
		public override IDbConnection CreateDatabaseConnection()
		{
			Exception adoNetException = null;

			if (Settings.ConnectionString.Contains("SERVER="))
			{
				throw new NotImplementedException("SAP Hana connections are currently not supported. The integration needs to be updated if this is needed.");
			}

			IDbConnection connection;
			if (Settings.ConnectionString.Contains("Driver=") || Settings.ConnectionString.Contains("DSN="))
			{
				connection = new OdbcConnection(Settings.ConnectionString);
			}
			else if (Settings.ConnectionString.Contains("Data Source="))
			{
				connection = new SqlConnection(Settings.ConnectionString);
			}
			else
			{
				throw new NotImplementedException("Support for IBM DB2 connection has been removed. The integration must be updated if this is needed.");
			}

			try
			{
				this.OpenConnection(connection);
			}
			catch (Exception ex)
			{
				if (adoNetException != null)
				{
					throw new AggregateException(adoNetException, ex);
				}

				throw;
			}

			return connection;
		}

		/// <summary>
		/// H rows become credits with the amount negated and keep the base due date. S rows become
		/// invoices due PaymentDays after PaymentDateBase, or after the invoice date when that base
		/// date is missing; a base date plus 30 payment days gives a due date 30 days later. Any
		/// other indicator throws.
		/// </summary>
		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
		{
			var i = base.GetInvoice(reader, debtor, range, exportOpenOnly);
			var indicator = reader.ReadString("DebitCreditIndicator"); //SHKZG
			if (indicator == "H")
			{
				i.Amount = -i.Amount;
				i.VoucherType = VoucherType.Credit;
			}
			else if (indicator == "S")
			{
				i.DateDue = (ReadDate(reader, "PaymentDateBase") ?? i.Date).AddDays(reader.ReadInt("PaymentDays"));
				i.VoucherType = VoucherType.Invoice;
			}
			else
			{
				throw new Exception("Invalid debit/credit indicator '" + indicator + "' for " + i);
			}

			return i;
		}

		protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
		{
			var t = base.GetDebtor(reader, includeAddress, allowEmptyNumber);
			if (t != null)
			{
				// Remove all leading '0's
				t.Number = t.Number.TrimStart('0');
			}

			return t;
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (range == null)
			{
				throw new ArgumentNullException(nameof(range));
			}

			// Requests for open items only are rejected before any SQL is built.
			if (exportOpenOnly)
			{
				throw new NotImplementedException("exportOpenOnly is not implemented");
			}

			// TOP is emitted only for SqlClient connections; ODBC connections get no row limit
			// from MaximumRows.
			bool useLimit = connection is SqlConnection;
			var command = connection.CreateCommand();
			command.Transaction = transaction;

			string sql = "SELECT ";
			if (useLimit)
			{
				if (Settings.MaximumRows != null)
				{
					sql += " TOP " + Settings.MaximumRows.Value + " ";
				}
			}
			// UNION (not UNION ALL) drops rows that are identical in both tables. The LEFT OUTER
			// JOIN keeps items whose customer has no KNA1 row, leaving name and address null.
			sql += @" 
i.*,
KNA1.NAME1 Name, 
KNA1.STRAS Address1, 
KNA1.PSTLZ ZipCode, 
KNA1.ORT01 City

	FROM 
(
    SELECT 
    BSID.BUKRS CompanyCode, 
    BSID.VBELN InvoiceNumber, 
    BSID.BLDAT InvoiceDate, 
    BSID.ZFBDT PaymentDateBase, 
    BSID.ZBD1T PaymentDays, 
    BSID.WRBTR Amount, 
    BSID.WAERS CurrencyCode, 
    BSID.ZUONR KID, 
    BSID.BLART VoucherTypeCode, 
    BSID.KUNNR CustomerNumber, 
    BSID.SHKZG DebitCreditIndicator,
    BSID.SGTXT Text 
    FROM {0}.BSID AS BSID

    UNION SELECT 
    BSAD.BUKRS CompanyCode, 
    BSAD.VBELN InvoiceNumber, 
    BSAD.BLDAT InvoiceDate, 
    BSAD.ZFBDT PaymentDateBase, 
    BSAD.ZBD1T PaymentDays, 
    BSAD.WRBTR Amount, 
    BSAD.WAERS CurrencyCode, 
    BSAD.ZUONR KID, 
    BSAD.BLART VoucherTypeCode, 
    BSAD.KUNNR CustomerNumber, 
    BSAD.SHKZG DebitCreditIndicator,
    BSAD.SGTXT Text
    FROM {0}.BSAD AS BSAD

) i
LEFT OUTER JOIN {0}.KNA1 AS KNA1 ON KNA1.KUNNR = i.CustomerNumber          
";
			sql += "WHERE i.VoucherTypeCode = 'RV' ";
			if (!string.IsNullOrEmpty(this.Settings.CompanyCode))
			{
				// Single quotes in the company code are doubled so it stays inside the string
				// literal.
				sql += " AND i.CompanyCode ='" + this.Settings.CompanyCode.Replace("'", "''") + "'";
			}
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				sql += " AND (" + Settings.SqlFilter + ") ";
			}

			if (!string.IsNullOrEmpty(range.NumberFormat))
			{
				throw new NotSupportedException("NumberFormat is not yet supported");
			}

			if (range.From != null)
			{
				// Bounds are zero-padded to ten digits and compared as strings: From 123 becomes
				// '0000000123', which sorts correctly against ten-character stored numbers.
				sql += " AND i.InvoiceNumber >= '" + range.From.Value.ToString("0000000000") + "'";
			}

			if (range.To != null)
			{
				sql += " AND i.InvoiceNumber <= '" + range.To.Value.ToString("0000000000") + "'";
			}

			if (Settings.StartDate != null)
			{
				// Dates are compared as yyyyMMdd strings, matching StringDateFormat.
				sql += string.Format(" AND i.InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
			}

			sql += " ORDER BY i.InvoiceNumber";

			// {0} is the object owner used as the schema prefix of every table.
			command.CommandText = string.Format(sql, Settings.ObjectOwner);
			return command;
		}

		protected override string StringDateFormat
		{
			get
			{
				// The same compact form the StartDate filter uses.
				return "yyyyMMdd";
			}
		}

		#region Payment reporting

		protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, 
			IDbTransaction transaction, 
			Range range)
		{
			var command = connection.CreateCommand();
			command.Transaction = transaction;

			return command;
		}

		/// <summary>
		/// Throws NotImplementedException when the command is null or carries no text; otherwise
		/// the base reader runs it.
		/// </summary>
		protected override IEnumerable<Invoice> ReadPayments(IDbCommand command, Range range)
		{
			if (string.IsNullOrEmpty(command?.CommandText))
			{
				throw new NotImplementedException();
			}

			return base.ReadPayments(command, range);
		}
		#endregion
	}
}
