/*
 * Delivers invoice and credit-note vouchers to a Firebird database by calling stored procedures,
 * and does not support reading invoices back. DeliverVouchers handles each voucher in separate
 * transactions on one open connection: it draws an id from a sequence, inserts the header and the
 * lines under that id, and builds the invoice to get a case number. For a credit note it then also
 * flags the case. The static helpers build the procedure-call SQL as text with quoted and escaped
 * literals, and the two ExecuteQuery overloads run it. Those overloads wrap any failure with the
 * query text and its parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using FirebirdSql.Data.FirebirdClient;
using log4net;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Sql
{
	/// <summary>
	/// Integrasjon mot SyteVo via mellomdatabase
	/// </summary>
	public class SyteVoImplementation : SqlImplementationBase<SyteVoSettings>
	{
		public SyteVoImplementation(SyteVoSettings settings) : base(settings)
		{

		}

		/// <summary>
		/// Returns an unopened connection; callers open it themselves, as DeliverVouchers does.
		/// </summary>
		public override IDbConnection CreateDatabaseConnection()
		{
			return CreateFbConnection();
		}

		public FbConnection CreateFbConnection()
		{
			return new FbConnection(Settings.ConnectionString);
		}


		/// <summary>
		/// This integration only writes vouchers, so the base class's invoice selection is rejected
		/// outright.
		/// </summary>
		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			throw new NotSupportedException("Selecting invoices is not supported.");
		}

		/// <summary>
		/// Always returns null; a failing voucher throws and stops the loop, while vouchers handled
		/// before it stay committed.
		/// </summary>
		[return: MaybeNull]
		public override BookPaymentsResult DeliverVouchers([NotNull] IEnumerable<IVoucher> voucherEnumerable)
		{
			if (voucherEnumerable == null)
			{
				throw new ArgumentNullException(nameof(voucherEnumerable));
			}

			// Materialised once so that a lazy sequence is not enumerated again while the
			// connection is open.
			IReadOnlyCollection<IVoucher> vouchers = voucherEnumerable.ToReadOnlyCollection();

			using (FbConnection connection = CreateFbConnection())
			{
				connection.Open();

				foreach (IVoucher voucher in vouchers)
				{
					try
					{
						if (!voucher.VoucherType.IsInvoiceOrUnspecified())
						{
							throw new NotSupportedException("Unsupported voucher type: " + voucher.VoucherType);
						}

						long uniqueId;

						// The id is committed in its own transaction before any insert, so a
						// sequence value is consumed even if the later steps fail.
						using (FbTransaction transaction = connection.BeginTransaction())
						{
							uniqueId = GetUniqueId(Settings, connection, transaction);

							transaction.Commit();
						}

						// Header and all line rows share one transaction, so they are committed
						// together or not at all.
						using (FbTransaction transaction = connection.BeginTransaction())
						{
							string insertInvoiceQuery = CreateInsertInvoiceQueryString(Settings, voucher, uniqueId);
							Debug($"Inserting voucher {voucher.NumberFormatted} with uniqueId: {uniqueId}. Executing query: ");
							Debug(insertInvoiceQuery);

							ExecuteQuery(connection, transaction, insertInvoiceQuery);

							if (voucher.Lines != null)
							{
								// Incremented before each insert, so the first row is numbered 2;
								// text split into two pieces gives rows 2 and 3.
								int insertInvoiceLineCount = 1;

								foreach (IInvoiceLine invoiceLine in voucher.Lines)
								{
									foreach (var lineData in invoiceLine.Text.SplitToLines(65).Select((l, i) => new { Line = l, Index = i }))
									{
										insertInvoiceLineCount++;

										string insertInvoiceLineQuery;


										// Only the first piece of a line's text carries product,
										// unit, quantity and prices; the following pieces are
										// text-only rows whose amounts become 0.00.
										if (lineData.Index == 0)
										{
											insertInvoiceLineQuery = CreateInsertInvoiceLineQuery(
												uniqueId,
												insertInvoiceLineCount,
												invoiceLine.ProductNumber,
												lineData.Line,
												invoiceLine.UnitCode,
												invoiceLine.Quantity,
												invoiceLine.NetUnitPrice,
												invoiceLine.DiscountPercentage,
												invoiceLine.NetAmount,
												invoiceLine.Amount);
										}
										else
										{
											insertInvoiceLineQuery = CreateInsertInvoiceLineQuery(
												uniqueId,
												insertInvoiceLineCount,
												null,
												lineData.Line,
												null,
												null,
												null,
												null,
												null,
												null);
										}

										Debug($"Inserting invoice line {insertInvoiceLineCount}. Executing query: ");
										Debug(insertInvoiceLineQuery);

										ExecuteQuery(connection, transaction, insertInvoiceLineQuery);
									}
								}
							}

							transaction.Commit();
						}

						int? caseNumber;

						using (FbTransaction transaction = connection.BeginTransaction())
						{
							// Runs after the line commit so the procedure sees the committed
							// header and lines; a missing case number also covers 0, which
							// FirstOrDefault yields when no row comes back.
							caseNumber = BuildInvoice(Settings, connection, transaction, uniqueId);

							if (caseNumber.IsNullOrDefault())
							{
								throw new Exception("Failed to import invoice (missing case number)");
							}

							transaction.Commit();
						}

						// Credit notes are stored like invoices and only afterwards marked 'C' on
						// the case found by the build step.
						if (voucher.VoucherType == VoucherType.CreditNote)
						{
							using (FbTransaction transaction = connection.BeginTransaction())
							{
								string updateCaseTypeQuery = $"UPDATE SAK SET STARTSAKTYPE = 'C' WHERE SAKNR = '{caseNumber}';";
								Debug($"Mark case number {caseNumber} (voucher {voucher.NumberFormatted}) as credit note. Executing query: ");
								Debug(updateCaseTypeQuery);
								ExecuteQuery(connection, transaction, updateCaseTypeQuery);
								transaction.Commit();
							}
						}
					}
					catch (Exception ex)
					{
						// Wraps the error with the voucher name so the caller can tell which
						// voucher of the batch failed.
						throw new Exception(
							$"Failed to import {voucher.GetName()}",
							ex);
					}

				}

				return null;
			}
		}

		/// <summary>
		/// Checks the level first so the query strings are only passed to the logger when debug
		/// output is on.
		/// </summary>
		private void Debug(string msg)
		{
			if (Log.IsDebugEnabled)
			{
				Log.Debug(msg);
			}
		}

		private int? BuildInvoice([NotNull] SyteVoSettings settings, [NotNull] FbConnection connection, [NotNull] FbTransaction transaction, long? uniqueId)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}
			if (transaction == null)
			{
				throw new ArgumentNullException(nameof(transaction));
			}

			// A null id runs the procedure for all pending invoices and returns the affected-row
			// count from ExecuteNonQuery, not a case number.
			if (uniqueId == null)
			{
				string buildAllInvoicesQuery = BuildAllInvoicesQuery();
				return ExecuteQuery(connection, transaction, buildAllInvoicesQuery);
			}
			else
			{
				Debug("Running build invoice.");

				FbCommand command = new FbCommand("API_LAG_FAKTURA", connection, transaction) { CommandType = CommandType.StoredProcedure };

				// Reads SAKNR from the procedure's result rows and keeps the first; with no rows
				// the result is 0.
				return ExecuteQuery(settings, command, reader => reader.ReadInt("SAKNR"), new List<FbParameter>
					{
						new FbParameter("API_FAKTID", FbDbType.BigInt, 8, ParameterDirection.Input, false, 0, 0, "API_FAKTID", DataRowVersion.Current, uniqueId.Value)
					}).FirstOrDefault();
			}
		}

		[return: NotNull]
		public static string BuildInvoiceQuery(long? uniqueId)
		{
			return $"EXECUTE PROCEDURE API_LAG_FAKTURA({uniqueId});";
		}

		[return: NotNull]
		public static string BuildAllInvoicesQuery()
		{
			return "EXECUTE PROCEDURE API_LAG_FAKTURA_ALL;";
		}

		public static long GetUniqueId([NotNull] SyteVoSettings settings, FbConnection connection, FbTransaction transaction)
		{
			// RDB$DATABASE always holds one row, so the select yields exactly one new value from
			// GEN_TMP_API_ID.
			FbCommand command = new FbCommand("SELECT NEXT VALUE FOR GEN_TMP_API_ID AS GEN_ID FROM RDB$DATABASE;", connection, transaction);

			return ExecuteQuery(settings, command, reader => reader.ReadBigInt("GEN_ID"), parameters: null).First();
		}

		/// <summary>
		/// Runs a statement that returns no result set and returns the affected-row count.
		/// </summary>
		public static int ExecuteQuery([NotNull] FbConnection connection, [NotNull] FbTransaction transaction, [NotNull] string queryString, IReadOnlyCollection<FbParameter> parameters = null)
		{
			if (connection == null)
			{
				throw new ArgumentNullException(nameof(connection));
			}

			if (transaction == null)
			{
				throw new ArgumentNullException(nameof(transaction));
			}

			if (queryString == null)
			{
				throw new ArgumentNullException(nameof(queryString));
			}

			try
			{
				using (FbCommand command = new FbCommand(queryString, connection, transaction))
				{
					if (parameters != null)
					{
						foreach (FbParameter parameter in parameters)
						{
							command.Parameters.Add(parameter);
						}
					}

					return command.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				// The message lists each parameter as "name: value" on its own line, and the part
				// is left out when there are no parameters.
				throw new Exception (
					"Failed to execute the following query " + Environment.NewLine +
					queryString +
					(parameters == null || !parameters.Any()
						? null
						: Environment.NewLine +
							"Parameters: " + Environment.NewLine +
							string.Join(Environment.NewLine, parameters.Select(p =>
								   p.ParameterName + ": " +
								   p.Value))),
					ex);
			}
		}

		/// <summary>
		/// Adds the parameters to the caller's command, runs it and maps each row through onRead.
		/// </summary>
		public static IReadOnlyCollection<T> ExecuteQuery<T>([NotNull] SqlSettings settings, [NotNull] FbCommand command, [NotNull] Func<IDataReader, T> onRead, [MaybeNull] IReadOnlyCollection<FbParameter> parameters = null)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}
			if (command == null)
			{
				throw new ArgumentNullException(nameof(command));
			}
			if (onRead == null)
			{
				throw new ArgumentNullException(nameof(onRead));
			}

			if (parameters != null)
			{
				foreach (FbParameter parameter in parameters)
				{
					command.Parameters.Add(parameter);
				}
			}

			try
			{
				List<T> results = new List<T>();

				using (FbDataReader reader = command.ExecuteReader())
				{
					int rows = 0;

					// rows is incremented before the comparison, so with the default limit of
					// 10000 at most 9999 rows are read.
					while (++rows < settings.MaximumRows.GetValueOrDefault(10000) && reader.Read())
					{
						results.Add(onRead(reader));
					}

					return results;
				}
			}
			catch (Exception ex)
			{
				throw new Exception(
					"Failed to execute the following query" + Environment.NewLine +
					command.CommandText +
					(parameters != null ? Environment.NewLine + "Parameters: " + JsonConvert.SerializeObject(parameters) : null),
					ex);
			}
		}

		/// <summary>
		/// Builds the header call as literal SQL, and each number is checked to fit a 32-bit
		/// integer before anything is formatted.
		/// </summary>
		public static string CreateInsertInvoiceQueryString(SyteVoSettings settings, [NotNull] IVoucher voucher, long uniqueId)
		{
			if (voucher == null)
			{
				throw new ArgumentNullException(nameof(voucher));
			}

			if(voucher.Debtor == null)
			{
				throw new Exception("Debtor must be specified");
			}

			int debtorNumber;
			int creditorsId;
			int invoiceNumber;
			string ourReference;

			try
			{
				// Each conversion is wrapped so the error names which value was invalid, for
				// example a debtor number of "12A".
				debtorNumber = voucher.Debtor.Number.ToInt32();
			}
			catch (Exception ex)
			{
				throw new Exception("Invalid debtor number (must be 32-bit integer): " + voucher.Debtor.Number, ex);
			}

			try
			{
				creditorsId = settings.CreditorId.ToInt32();
			}
			catch (Exception ex)
			{
				throw new Exception("Invalid creditor number (must be 32-bit integer): " + settings.CreditorId, ex);
			}

			try
			{
				invoiceNumber = voucher.NumberFormatted.ToInt32();
			}
			catch (Exception ex)
			{
				throw new Exception("Invalid invoice number (must be 32-bit integer): " + voucher.NumberFormatted, ex);
			}

			// A non-numeric display number such as "INV-7" is joined in front of the reference
			// with a ", " separator, so it still reaches the header.
			ourReference = voucher.Properties.TryGet("OurReference");
			if (!voucher.GetDisplayNumber().IsNumber()){
				ourReference = voucher.GetDisplayNumber().Append(ourReference, ", ");
			}

			// The positional argument order must match the procedure signature; the date due falls
			// back to the invoice date, and a person number is quoted or sent as NULL.
			return
$@"EXECUTE PROCEDURE API_FAKT_HODE_INS_V4(
       {uniqueId},
       {creditorsId},
       {debtorNumber},
       {invoiceNumber},
      '{voucher.Date:yyyy-MM-dd}',
      '{voucher.DateDue.GetValueOrDefault(voucher.Date):yyyy-MM-dd}',
       {0},
       {"NULL"},
       {"NULL"},
       {"NULL"}, 
       '{Escape(ourReference)}',
      '{Escape(voucher.Kid)}',
      '{Escape(voucher.Debtor.Name)}',
       {"NULL"},
      '{Escape(voucher.Debtor.Address.Address1.Append(voucher.Debtor.Address.Address2))}',
      '{Escape(voucher.Debtor.Address.ZipCode)}',
      '{Escape(voucher.Debtor.Address.City)}',
      '{Escape(voucher.Debtor.Phone)}',
      '{Escape(voucher.Debtor.CellPhone)}',
      '{Escape(voucher.Debtor.Email)}',
      '{Escape(voucher.Debtor.OrganisationNumber)}',
       {(voucher.Debtor.PersonNumber.IsNotNullOrEmpty() ? "'" + Escape(voucher.Debtor.PersonNumber) + "'" : "NULL")},
      '{(voucher.Debtor.IsPrivatePerson() == true ? 'P' : 'F')}',
      '{Escape(voucher.Debtor.Address.CountryCode)}',
       {"NULL"},
       {"NULL"},
      '{Escape(voucher.Currency)}',
       {"NULL"},
       {"NULL"},
       {"NULL"},
       {(voucher.GetNoMonitoring() ? "904" : "NULL")},
       {"NULL"},
       {"NULL"},
       {"NULL"},
       {"NULL"},
      'Y',
       {"NULL"},
      'J'
    );";
		}

		[return: MaybeNull]
		private static string Escape([MaybeNull] string str)
		{
			if (str == null)
			{
				return null;
			}

			// Control characters are removed before quoting, so line breaks in a text do not reach
			// the SQL.
			return str.RemoveControlCharacters().Replace("'", "''");
		}

		[return: NotNull]
		public static string CreateInsertInvoiceLineQuery(long uniqueId, int lineNumber, string productNumber, string text, string unitCode, decimal? quantity, decimal? netUnitPrice, decimal? discountPercentage, decimal? netAmount, decimal? amount)
		{
			return
$@"
        EXECUTE PROCEDURE API_FAKT_OLIN_INS(
         {uniqueId},
         {lineNumber},
         {(productNumber.IsNumber() && productNumber.Length <= 10 ? $"{productNumber.ToInt32()}" : "NULL")},
        '{Escape(text.MaxLength(65))}',
        '{Escape(unitCode.MaxLength(10))}',
         {quantity.GetValueOrDefault(0.0m).ToInvariantCultureString("0.00")},
         {netUnitPrice.GetValueOrDefault(0.0m).ToInvariantCultureString("0.00")},
         {discountPercentage.GetValueOrDefault(0.0m).ToInvariantCultureString("0.00")},
         {"NULL"},
         {netAmount.GetValueOrDefault(0.0m).ToInvariantCultureString("0.00")},
         {amount.GetValueOrDefault(0.0m).ToInvariantCultureString("0.00")},
        '',
         {"NULL"}
    );";
		}
	}
}
