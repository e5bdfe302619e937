/*
 * Reads invoices, invoice lines and payments for export from an accounting database by building
 * SQL text over its order copy, customer ledger transaction and lookup tables, then corrects the
 * rows the base class maps from them. Invoices come from order copies by default, or from ledger
 * transactions when only open items are wanted or UseTransactions is set. In the open-only path,
 * ReadInvoices creates a grouping dictionary before reading, GetInvoice adds each invoice to its
 * chain group, and after all rows are read each group is matched to set remainders before the
 * dictionary is dropped. FetchInvoices then keeps only unsettled results, and GetVoucherType sorts
 * ledger rows into invoices, payments and interest notes by voucher type number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;

namespace Galsarix.Ics.Client.Sql
{
	public class VismaGlobalImplementation : SqlImplementationBase<VismaGlobalSettings>
	{
		/// <summary>
		/// Voucher type numbers parsed from settings; GetVoucherType checks them in the order
		/// invoice, payment, interest note.
		/// </summary>
		private readonly int[] _invoiceVoucherTypes;
		private readonly int[] _paymentVoucherTypes;
		private readonly int[] _interestNoteVoucherTypes;

		/// <summary>
		/// Non-null only while an open-only ReadInvoices call is running; GetInvoice fills it and
		/// ReadInvoices resets it to null afterwards.
		/// </summary>
		private Dictionary<int, List<Invoice>> _invoicesByContraEntryChainNumber;

		public VismaGlobalImplementation(VismaGlobalSettings settings)
			: base(settings)
		{
			// Parsed once here for GetVoucherType, while the raw settings text is also placed
			// directly into SQL IN lists by the query builders.
			_invoiceVoucherTypes = ParseVoucherTypes(settings.InvoiceVoucherTypes);
			_paymentVoucherTypes = ParseVoucherTypes(settings.PaymentVoucherTypes);
			_interestNoteVoucherTypes = ParseVoucherTypes(settings.InterestNoteVoucherTypes);
		}

		/// <summary>
		/// Used to write StartDate as an eight-digit year-month-day SQL literal, with the invariant
		/// culture so the digits don't depend on the machine's locale.
		/// </summary>
		protected override string StringDateFormat
		{
			get
			{
				return "yyyyMMdd";
			}
		}

		/// <summary>
		/// Payment rows are ledger transactions with a payment voucher type that point at an
		/// invoice through ContraEntryNo; the inner select aliases columns so the outer WHERE and
		/// ORDER BY can use names such as PaymentNumber.
		/// </summary>
		protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
		{
			if (range == null)
			{
				throw new ArgumentNullException("range");
			}

			string amountExpression;

			if (Settings.DisableCurrencyHandling)
			{
				// Negated so a ledger row of -500 is reported as a payment of 500.
				amountExpression = "-DebLTransaction.Amount";
			}
			else
			{
				// The exchange amount is used only when the row has a currency number, its code is
				// not NOK and the exchange amount is nonzero; otherwise the local Amount is used.
				amountExpression = "-(CASE WHEN DebLTransaction.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND DebLTransaction.ExchangeAmount <> 0 THEN DebLTransaction.ExchangeAmount ELSE DebLTransaction.Amount END)";
			}

			string customerNumberExpression;

			if (Settings.UseCustomerInsteadOfChain)
			{
				customerNumberExpression = "DebLTransaction.CustomerNo";
			}
			else
			{
				// Rows are grouped under the customer's chain when one is set: ChainNo null or 0
				// gives the transaction's own CustomerNo, otherwise ChainNo.
				customerNumberExpression = "(case when isnull(Customer.ChainNo, 0) = 0 then DebLTransaction.CustomerNo else Customer.ChainNo end)";
			}

			string sql = "SELECT ";

			if (Settings.MaximumRows.HasValue)
			{
				// Combined with the ORDER BY at the end, this returns the lowest payment numbers
				// first.
				sql += "TOP " + Settings.MaximumRows.Value + " ";
			}

			sql +=

@"*";
			// Each skipped address column contributes null, which C# concatenation turns into an
			// empty string, so the column is simply absent from the result.
			sql +=
@" FROM (SELECT " + customerNumberExpression + @" CustomerNumber,
                    DebLTransaction.UniqueNo SourceEntryId,
                    DebLTransaction.VoucherNo PaymentNumber, 
                    DebLTransaction.ContraEntryNo InvoiceNumber, 
                    Customer.Name Name, " +
			(Settings.DoNotUseAddress1 ? null : 
@"Customer.Address1 Address1, ") +
			(Settings.DoNotUseAddress2 ? null :
@"Customer.Address2 Address2, ") +
			(Settings.DoNotUseAddress3 ? null :
@"Customer.Address3 Address3, ") + 
@"Customer.PostCode ZipCode, 
                    Customer.PostOffice City, 
                    ctry.Name Country, 
                    ctry.Alfa2Code CountryCode,
                    Customer.CompanyNo OrganisationNumber,
                    replace(Customer.Telephone, ' ', '') Phone, 
                    DebLTransaction.VoucherDate PaymentDate, 
                           " + amountExpression +
                    @" AS Amount, DebLTransaction.Kid KID,
                DebLTransaction.VoucherTypeNo, 
                DebLTransaction.VoucherTypeNo VoucherTypeCode, 
                DebLTransaction.Description Text, ";

			sql += (Settings.UseInvoiceEmailAddress
				? "ISNULL(a.InvoiceAdressEmail, Customer.EmailAddress) Email, "
				: "ISNULL(Customer.EmailAddress, a.InvoiceAdressEmail) Email,");

			sql += Settings.DisableCurrencyHandling
				? "'NOK' AS CurrencyCode "
				: "ISNULL(cur.CurrencyCode,'NOK') CurrencyCode ";

			// {0} is the connection's database and {1} the object owner; the currency table is
			// joined only when currency handling is on, because only then do the amount and
			// CurrencyCode expressions refer to cur.
			sql +=

string.Format(
@"FROM [{0}].[{1}].[DebLTransaction] DebLTransaction
                    left outer join [{0}].[{1}].[Customer] Customer ON Customer.CustomerNo = DebLTransaction.CustomerNo 
                    left outer join [{0}].[{1}].[CustomerInvoiceAdresses] a ON a.InvoiceAdressNo = Customer.InvoiceAdressNo
                    " + (Settings.DisableCurrencyHandling ? "" : 
					"left outer join [{0}].[{1}].[CurrencyTable] cur ON cur.CurrencyNo = DebLTransaction.CurrencyNo ") + 
@"
                    left outer join [{0}].[{1}].[Country] ctry ON ctry.CountryNo = Customer.CountryNo 
                    ) AS Invoice"
, connection.Database, Settings.ObjectOwner);

			// InvoiceNumber IS NOT NULL keeps only payments that name an invoice.
			sql += @" WHERE VoucherTypeNo IN (" + Settings.PaymentVoucherTypes + @") AND InvoiceNumber IS NOT NULL ";

			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				sql += @" AND (" + Settings.SqlFilter + @") ";
			}

			// Both range bounds are inclusive and apply to the payment voucher number.
			if (range.From.HasValue)
			{
				sql += @" AND PaymentNumber >= " + range.From.Value;
			}

			if (range.To.HasValue)
			{
				sql += @" AND PaymentNumber <= " + range.To.Value;
			}
      
      if (Settings.StartDate.HasValue)
      {
          sql += string.Format(@" AND PaymentDate >= '{0}'", Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture));
      }

			sql += @" ORDER BY PaymentNumber";

			var command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sql;
			return command;
		}

		protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
		{
			// This condition must stay the same as in CreateSelectInvoicesCommand so that
			// Deduplicator wraps exactly the results of the transaction query.
			if (exportOpenOnly || Settings.UseTransactions)
			{
				return new Deduplicator(base.FetchInvoices(range, exportOpenOnly))
					.Where(delegate(IVoucher i)
						{				
							if (exportOpenOnly)
							{
								var remainder = i.Remainder;
								// A remainder of 0 means settled and is dropped; a missing
								// remainder is kept.
								return (remainder != 0) || (!remainder.HasValue);
							}
							return true;	
						});		
			}
			return base.FetchInvoices(range, false);
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			if (range == null)
			{
				throw new ArgumentNullException("range");
			}

			if (exportOpenOnly || Settings.UseTransactions)
			{
				// Ledger transaction query, used for open-only exports or when UseTransactions is
				// set.
				return CreateSelectInvoicesFromTransactionsCommand(connection, transaction, exportOpenOnly, range, Settings);
			}

			// Order copy query otherwise.
			return CreateSelectInvoicesCommand(connection, transaction, range);
		}

		protected override Address GetAddress(IDataReader reader)
		{
			var result = base.GetAddress(reader);
			// Zip codes made only of spaces and zeros are cleared: " 0 " becomes "0" after Trim
			// and "" after Trim('0'), so it is nulled, while "0150" keeps its digits and stays.
			if (result != null && result.ZipCode != null && string.IsNullOrEmpty(result.ZipCode.Trim().Trim('0')))
			{
				result.ZipCode = null;
			}
			return result;
		}

		protected override InvoiceLine GetInvoiceLine(IDataReader reader)
		{
			var result = base.GetInvoiceLine(reader);

			// VatRate is only present in rows from the invoice lines query, where it is VATPer
			// divided by 100.
			var vatRate = ReadDecimal(reader, "VatRate");
			if (vatRate.HasValue)
			{
				// Example: a VatRate of 0.25 on a net amount of 200 gives VAT 50 and an amount of
				// 250.
				result.VatAmount = result.NetAmount.GetValueOrDefault()*vatRate.Value;
				result.Amount = result.VatAmount.GetValueOrDefault() + result.NetAmount.GetValueOrDefault();
			}

			// Postage, invoice fee and handling charge rows carry IsLine 0, so they are dropped
			// when they have no amounts, while real order lines are always kept.
			if (!result.HasAmounts())
			{
				if (ReadBoolean(reader, "IsLine") == false)
				{
					return null;
				}
			}

			return result;
		}

		protected override IEnumerable<Invoice> FetchedInvoices(IEnumerable<Invoice> invoices, Range range, bool exportOpenOnly)
		{
			foreach(var invoice in base.FetchedInvoices(invoices, range, exportOpenOnly))
			{
				// Spreads small rounding gaps between the invoice header and its VAT totals, first
				// for VAT and then for net amount.
				if (invoice.Totals != null && invoice.VatAmount != null && invoice.NetAmount != null)
				{		
					{
						var totals = invoice.Totals.Where(t => t.VatAmount != null).ToArray();
						// Example: header VAT 250.05 with totals of 200.00 and 50.00 gives a
						// difference of 0.05; it is added to the 200.00 total, giving 200.05.
						// Differences above 0.1 are left alone.
						var difference = invoice.VatAmount.Value - totals.Sum(t => t.VatAmount.Value);
						if (difference != 0 && Math.Abs(difference) <= 0.1m)
						{
							// With no VAT-bearing totals the sum is 0, so this only throws when
							// the header VAT is nonzero and between -0.1 and 0.1.
							if (!totals.Any())
							{
								throw new Exception(invoice + " has VAT " + invoice.VatAmount + " but not totals with VAT");
							}
							// The difference goes to the total with the largest VAT; on a tie the
							// first such total in order receives it.
							totals.OrderByDescending(t => t.VatAmount ?? 0).First().VatAmount += difference;
						}
					}
					{
						var totals = invoice.Totals.Where(t => t.NetAmount != null).ToArray();
						// Same correction for the net amount, using the totals that have a net
						// amount.
						var difference = invoice.NetAmount.Value - totals.Sum(t => t.NetAmount.Value);
						if (difference != 0 && Math.Abs(difference) <= 0.1m)
						{
							if (!totals.Any())
							{
								throw new Exception(invoice + " has NetAmount " + invoice.NetAmount + " but not totals with NetAmount");
							}
							totals.OrderByDescending(t => t.NetAmount ?? 0).First().NetAmount += difference;
						}
					}			
				}
				
				yield return invoice;
			}
		}

		protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
		{
			// With line fetching turned off, no command is built and null is returned.
			if (!Settings.GetInvoiceLines)
			{
				return null;
			}

			// The union returns real order lines plus three rows built from each order header for
			// postage, invoice fee and handling charge, marked IsLine 0 so GetInvoiceLine can drop
			// them when they are empty.
			var sql = string.Format(
			@"SELECT line.* FROM (
                            SELECT
                            l.InvoiceNo InvoiceNumber, 
                            l.Name Text, 
                            l.Amount NetAmount,
                            (l.VATPer/100) VatRate,
                            l.ArticleNo ProductNumber,
                            1 IsLine,
                            Quantity,
                            BasicUnitText UnitCode,
                            GLSalesAccountNo SalesAccount
                            FROM [{0}].[{1}].CustomerOrderLineCopy l
                            UNION ALL SELECT 
                            i.InvoiceNo InvoiceNumber, 
                            'Postage' Text,
                            i.Postage NetAmount,
                            (i.VATPer/100) VatRate, 
                            NULL ProductNumber,
                            0 IsLine,  
                            NULL Quantity,
                            NULL UnitCode,
                            NULL SalesAccount
                            FROM [{0}].[{1}].CustomerOrderCopy i
                            UNION ALL SELECT 
                            i.InvoiceNo InvoiceNumber, 
                            'Invoice Fee' Text,
                            i.InvoiceFee NetAmount,
                            (i.VATPer/100) VatRate, 
                            NULL ProductNumber,
                            0 IsLine,
                            NULL Quantity,
                            NULL UnitCode,
                            NULL SalesAccount
                            FROM [{0}].[{1}].CustomerOrderCopy i
                            UNION ALL SELECT 
                            i.InvoiceNo InvoiceNumber, 
                            'Handling Charge' Text,
                            i.HandlingCharge NetAmount,
                            (i.VATPer/100) VatRate, 
                            NULL ProductNumber,
                            0 IsLine,
                            NULL Quantity,
                            NULL UnitCode,
                            NULL SalesAccount
                            FROM [{0}].[{1}].CustomerOrderCopy i
                            ) AS line
                            WHERE 1 = 1", 
			                                                                                                            connection.Database, Settings.ObjectOwner);

			// Invoice numbers are quoted with single quotes doubled: numbers 101 and 102 give IN
			// ('101','102'), a null number becomes '', and an empty array gives IN ('').
			sql +=
				string.Format(@" AND InvoiceNumber > 0 AND InvoiceNumber IN ('{0}')",
							  string.Join("','", invoices.Select(i => (i.NumberFormatted ?? "").Replace("'", "''")).ToArray()));

			var command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sql;
			return command;
		}

		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
		{
			var invoice = base.GetInvoice(reader, debtor, range);

			// The dictionary exists only during an open-only ReadInvoices, so grouping happens
			// only in that mode.
			if (_invoicesByContraEntryChainNumber != null)
			{
				int contraEntryChainNumber = ReadInt(reader, "ContraEntryChainNumber");
				// Chain number 0 means the row belongs to no chain and is not grouped.
				if (contraEntryChainNumber != 0)
				{
					List<Invoice> invoices;
					if (!_invoicesByContraEntryChainNumber.TryGetValue(contraEntryChainNumber, out invoices))
					{
						_invoicesByContraEntryChainNumber.Add(contraEntryChainNumber, invoices = new List<Invoice>());
					}
					invoices.Add(invoice);
				}
			}
			
			if (invoice.VoucherType == VoucherType.InterestNote)
			{
				string invoiceNumber, reference;
				// An interest note whose text holds the invoice number and reference takes both;
				// otherwise it uses its contra entry number, unless that is empty or only zeros,
				// so "000" is ignored while "0042" is used as it is.
				if (LocalizationUtilities.IsInterestAndFees(invoice.Text, out invoiceNumber, out reference))
				{
					invoice.InvoiceNumber = invoiceNumber;
					invoice.SynchronizationReference = reference;
				}
				else
				{
					string interestNoteNumber = ReadString(reader, "ContraEntryNumber");
					if (!string.IsNullOrEmpty((interestNoteNumber ?? "").TrimStart(new []{'0'})))
					{
						invoice.InvoiceNumber = interestNoteNumber;
					}
				}
			}

			// A KID that is null, whitespace or the default "0" is cleared.
			if (StringExtensions.IsNullOrWhitespaceOrDefault(invoice.Kid, "0", StringComparison.Ordinal))
			{
				invoice.Kid = null;
			}

			return invoice;
		}

		protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, IList<InvoiceProperty> properties, Range range)
		{
			// An attachment that is already set is kept; PrintedDocumentPath is only selected when
			// GetPrintedInvoices is on, and the transaction query leaves it out in open-only mode.
			if (Settings.GetPrintedInvoices && invoice.PrintedInvoice == null)
			{
				var path = ReadString(reader, "PrintedDocumentPath");
				if (!string.IsNullOrEmpty(path) && File.Exists(path))
				{
					// The PDF is read whole into memory from the stored path.
					invoice.PrintedInvoice = new Attachment
						{
							ContentType = "application/pdf",
							Name = Path.GetFileName(path),
							File = File.ReadAllBytes(path)
						};
					properties.Add("VismaGlobal.CustomerOrderCopy.PdfInvoiceLink", path);
					// Returning here skips the fallback path format, so one invoice never gets
					// both sources.
					return;
				}

				if (!string.IsNullOrEmpty(Settings.FallbackPrintedDocumentPathFormat))
				{
					ICollection<IAttachment> additionalAttachments;
					// The fallback builds a path from the configured format and the invoice; when
					// a document is found, its extra attachments replace the invoice's
					// Attachments.
					var printedInvoice = FileInvoiceReader.GetPrintedDocument(invoice, Settings.FallbackPrintedDocumentPathFormat, out additionalAttachments);
					if (printedInvoice != null)
					{
						invoice.PrintedInvoice = printedInvoice.AsWcfAttachment();
						invoice.Attachments = additionalAttachments.AsWcfAttachments().ToArray();
					}
				}
			}
		}

		protected override IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly)
		{
			if (exportOpenOnly)
			{
				// Must be created before the base reader runs, because GetInvoice adds each
				// invoice to it as rows are mapped.
				_invoicesByContraEntryChainNumber = new Dictionary<int, List<Invoice>>();
			}

			// ToList forces every row to be read, so every chain group is complete before matching
			// starts.
			var invoices = base.ReadInvoices(command, range, exportOpenOnly).ToList();

			if (exportOpenOnly)
			{
				// Matching runs only inside each chain group, and the callback writes the result
				// into each invoice's Remainder, replacing the amount the SQL put there.
				invoices.MatchVouchersWithinMatchingGroup(_invoicesByContraEntryChainNumber.Values, (i, value) => i.Remainder = value);
			}

			// Resetting to null keeps later calls that are not open-only from adding invoices to a
			// stale grouping.
			_invoicesByContraEntryChainNumber = null;
			return invoices;
		}

		/// <summary>
		/// Order copy query: the inner select maps order header columns to the names the base
		/// reader expects, and the outer select adds optional flag columns computed from settings
		/// criteria over those names.
		/// </summary>
		private IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, Range range)
		{
			string customerNumberExpression;

			if (Settings.UseCustomerInsteadOfChain)
			{
				customerNumberExpression = "o.CustomerNo";
			}
			else
			{
				customerNumberExpression = "(case when isnull(o.ChainNo, 0) = 0 then o.CustomerNo else o.ChainNo end)";
			}

			string sql = "SELECT ";

			if (Settings.MaximumRows.HasValue)
			{
				sql += "TOP " + Settings.MaximumRows.Value + " ";
			}

			sql +=
@"*";
			// Each criteria setting is an SQL condition over the inner select's column names, and
			// it becomes a 1 or 0 flag column.
			if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
			{
				sql +=

					@", CASE WHEN (" + Settings.CashInvoiceCriteria + @") THEN 1 ELSE 0 END CashInvoice";
	
			}
			if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
			{
				sql +=
					@", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + @") THEN 1 ELSE 0 END NoMonitoring";
			}
			if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
			{
				sql +=
					@", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + @") THEN 1 ELSE 0 END NoDebtorMonitoring";
			}
		
			sql +=
@" FROM (SELECT ISNULL(" + customerNumberExpression + @", '') CustomerNumber, o.InvoiceNo InvoiceNumber, o.NameContactNoInvoice Reference, o.CustomerName Name, " +
(Settings.DoNotUseAddress1 ? null :
@"o.InvoiceAddress1 Address1, ") +
(Settings.DoNotUseAddress2 ? null :
@"o.InvoiceAddress2 Address2, ") +
(Settings.DoNotUseAddress3 ? null :
@"o.InvoiceAddress3 Address3, ") + 
@"o.InvoicePostCode ZipCode, o.InvoicePostOffice City, o.DeliveryAddress1 DeliveryAddress1, o.DeliveryAddress2 DeliveryAddress2, o.DeliveryAddress3 DeliveryAddress3, o.DeliveryPostCode DeliveryZipCode, o.DeliveryPostOffice DeliveryCity, replace(o.Telephone, ' ', '') Phone, o.InvoiceDate, o.DueDate, o.DeliveryDate DeliveryDate, ";

			if (Settings.DisableCurrencyHandling)
			{
				// With currency handling off, the stored totals are used as they are and every
				// invoice is reported in NOK.
				sql += @"o.TotalGross Amount, o.TotalAmount NetAmount, o.TotalVAT VatAmount, o.RoundingAmount Rounding, 'NOK' AS CurrencyCode, ";
			}
			else
			{
				// For foreign currency, the amount is the exchange amount and VAT is derived from
				// VATPer. Example: 1000 at VATPer 25 gives VAT 200 and net 800. Rounding is null
				// in this case, because the stored rounding amount belongs to the local currency.
				sql += @"(CASE WHEN o.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND o.ExchangeAmount <> 0 THEN o.ExchangeAmount ELSE o.TotalGross END) Amount, (CASE WHEN o.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND o.ExchangeAmount <> 0 THEN o.ExchangeAmount-(o.ExchangeAmount*o.VATPer/(100+o.VATPer)) ELSE o.TotalAmount END) NetAmount, (CASE WHEN o.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND o.ExchangeAmount <> 0 THEN (o.ExchangeAmount*o.VATPer/(100+o.VATPer)) ELSE o.TotalVAT END) VatAmount, (CASE WHEN o.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND o.ExchangeAmount <> 0 THEN NULL ELSE o.RoundingAmount END) Rounding, cur.CurrencyCode, ";
			}

			sql += (Settings.UseInvoiceEmailAddress
				? "ISNULL(a.InvoiceAdressEmail, c.EmailAddress) Email, "
				: "ISNULL(c.EmailAddress, a.InvoiceAdressEmail) Email,");

			// The literal VoucherTypeNo 0 makes GetVoucherType fall through to the base class for
			// every order copy. TotalGross is selected a second time under its own name so the
			// outer WHERE can filter on it.
			sql +=

@"'' Text, o.Kid KID,  o.TotalGross, o.TermsOfPayCustNo, o.PaymentTypeNo, c.CompanyNo OrganisationNumber, o.DepNo, (CASE WHEN o.DepNo > 0 THEN o.DepNo ELSE NULL END) DepartmentCode, dep.Name Department, 0 VoucherTypeNo, ctry.Name Country, ctry.Alfa2Code CountryCode, (CASE WHEN o.ProjectNo > 0 THEN o.ProjectNo ELSE NULL END) ProjectCode, p.Name Project, " + (Settings.GetPrintedInvoices
			? "o.PdfInvoiceLink PrintedDocumentPath, "
			: "") + "l.LanguageCode " +
@" from [{0}].[{1}].CustomerOrderCopy o left outer join [{0}].[{1}].[Department] dep ON dep.DepNo = o.DepNo left join [{0}].[{1}].Customer c on c.CustomerNo = " + customerNumberExpression +
@" ";

			if (!Settings.DisableCurrencyHandling)
			{
				sql +=
@"left join [{0}].[{1}].CurrencyTable cur ON cur.CurrencyNo = o.CurrencyNo ";
			}

			sql +=

@"left outer join [{0}].[{1}].[CustomerInvoiceAdresses] a ON a.InvoiceAdressNo = o.InvoiceAdressNo left join [{0}].[{1}].Language l ON l.LanguageNo = o.LanguageNo left join [{0}].[{1}].[Country] ctry ON ctry.CountryNo = o.InvoiceCountryNo left join [{0}].[{1}].[Project] p ON p.ProjectNo = o.ProjectNo ) AS Invoice ";

			// Orders with a zero gross total or invoice number 0 are left out.
			sql +=
@"WHERE TotalGross <> 0 and InvoiceNumber <> 0 ";

			if (!string.IsNullOrEmpty(Settings.SqlFilter))
			{
				sql += @" and (" + Settings.SqlFilter + @") ";
			}

			if (range.From.HasValue)
			{
				sql += @" AND InvoiceNumber >= " + range.From.Value;
			}

			if (range.To.HasValue)
			{
				sql += @" AND InvoiceNumber <= " + range.To.Value;
			}

			if (Settings.StartDate.HasValue)
			{
				sql += string.Format(@" AND InvoiceDate >= '{0}'", Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture));
			}


			sql += @" ORDER BY InvoiceNumber";

			// All {0} and {1} placeholders in the pieces built above are filled in this one step.
			sql = string.Format(sql, connection.Database, Settings.ObjectOwner);

			var command = connection.CreateCommand();
		    command.Transaction = transaction;
			command.CommandText = sql;
			return command;
		}

		/// <summary>
		/// Static and given the settings explicitly. Ledger amounts are kept with their stored
		/// sign, unlike the payments query.
		/// </summary>
		internal static IDbCommand CreateSelectInvoicesFromTransactionsCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range, VismaGlobalSettings settings)
		{
			if (range == null)
			{
				throw new ArgumentNullException("range");
			}

			string amountExpression;

			if (settings.DisableCurrencyHandling)
			{
				amountExpression = "DebLTransaction.Amount";
			}
			else
			{
				amountExpression = "(CASE WHEN DebLTransaction.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND DebLTransaction.ExchangeAmount <> 0 THEN DebLTransaction.ExchangeAmount ELSE DebLTransaction.Amount END)";
			}

			string customerNumberExpression;

			if (settings.UseCustomerInsteadOfChain)
			{
				customerNumberExpression = "DebLTransaction.CustomerNo";
			}
			else
			{
				customerNumberExpression = "(case when isnull(Customer.ChainNo, 0) = 0 then DebLTransaction.CustomerNo else Customer.ChainNo end)";
			}

			string sql = "SELECT ";

			if (settings.MaximumRows.HasValue)
			{
				sql += "TOP " + settings.MaximumRows.Value + " ";
			}

			sql +=

@"*";
			
			if (!string.IsNullOrEmpty(settings.CashInvoiceCriteria))
			{
				sql +=

					@", CASE WHEN (" + settings.CashInvoiceCriteria + @") THEN 1 ELSE 0 END CashInvoice";
			}
			if (!string.IsNullOrEmpty(settings.NoInvoiceMonitoringCriteria))
			{
				sql +=
					@", CASE WHEN (" + settings.NoInvoiceMonitoringCriteria + @") THEN 1 ELSE 0 END NoMonitoring";
			}
			if (!string.IsNullOrEmpty(settings.NoDebtorMonitoringCriteria))
			{
				sql += @", CASE WHEN (" + settings.NoDebtorMonitoringCriteria + @") THEN 1 ELSE 0 END NoDebtorMonitoring";
			}
		
			sql +=
@" FROM (SELECT " + customerNumberExpression + @" CustomerNumber,
                    DebLTransaction.UniqueNo SourceEntryId,
                    DebLTransaction.VoucherNo VoucherNumber, 
                    DebLTransaction.ContraEntryNo ContraEntryNumber, 
                    DebLTransaction.ContraEntryChainNo ContraEntryChainNumber, 
                    Customer.NameContactNoInvoice Reference, 
                    Customer.Name Name, 
                    Customer.Address1 Address1, 
                    Customer.Address2 Address2, 
                    Customer.PostCode ZipCode, 
                    Customer.PostOffice City, 
                    ctry.Name Country, 
                    ctry.Alfa2Code CountryCode,
                    Customer.CompanyNo OrganisationNumber,
                    replace(Customer.Telephone, ' ', '') Phone, 
                    DebLTransaction.VoucherDate InvoiceDate, 
                    DebLTransaction.TermsOfPayCustNo,
                    Customer.TermsOfPayCustNo CustomerTermsOfPayCustNo,
                    DebLTransaction.DueDate, 
                    (CASE WHEN DebLTransaction.ProjectNo > 0 THEN DebLTransaction.ProjectNo ELSE NULL END) ProjectCode, 
                    p.Name Project, " +
                           amountExpression + @" AS Amount, " + 
(exportOpenOnly
	? (amountExpression + @" AS Remainder, ")
	: "") +
@"DebLTransaction.Kid KID,
                DebLTransaction.VoucherTypeNo, 
                DebLTransaction.VoucherTypeNo VoucherTypeCode, 
                DebLTransaction.Description Text,
                (CASE WHEN DebLTransaction.DepNo > 0 THEN DebLTransaction.DepNo ELSE NULL END) DepartmentCode,
                dep.Name Department, 
                DebLTransaction.PaymentCode, " + 
(exportOpenOnly || !settings.GetPrintedInvoices
	? ""
	: "o.PdfInvoiceLink PrintedDocumentPath, ");

			sql += (settings.UseInvoiceEmailAddress
				? "ISNULL(a.InvoiceAdressEmail, Customer.EmailAddress) Email, "
				: "ISNULL(Customer.EmailAddress, a.InvoiceAdressEmail) Email,");
			if (settings.DisableCurrencyHandling)
			{
				sql += "'NOK' AS CurrencyCode ";
			}
			else
			{
				sql += "ISNULL(cur.CurrencyCode,'NOK') CurrencyCode ";
			}

			sql +=

string.Format(
@"FROM [{0}].[{1}].[DebLTransaction] DebLTransaction
                    left outer join [{0}].[{1}].[Customer] Customer ON Customer.CustomerNo = DebLTransaction.CustomerNo 
                    left outer join [{0}].[{1}].[CustomerInvoiceAdresses] a ON a.InvoiceAdressNo = Customer.InvoiceAdressNo
                    " + (settings.DisableCurrencyHandling ? "" : 
					"left outer join [{0}].[{1}].[CurrencyTable] cur ON cur.CurrencyNo = DebLTransaction.CurrencyNo ") + 
@"
                    left outer join [{0}].[{1}].[Country] ctry ON ctry.CountryNo = Customer.CountryNo
                    left outer join [{0}].[{1}].[Project] p ON p.ProjectNo = DebLTransaction.ProjectNo
                    left outer join [{0}].[{1}].[Department] dep ON dep.DepNo = DebLTransaction.DepNo
                    left outer join [{0}].[{1}].[CustomerOrderCopy] o ON o.InvoiceNo = DebLTransaction.VoucherNo AND o.TotalGross <> 0 and o.InvoiceNo <> 0 and DebLTransaction.VoucherTypeNo IN (" + settings.InvoiceVoucherTypes + 
																@")" + (exportOpenOnly ? 
				@" WHERE ContraEntryChainNo IN (SELECT ContraEntryChainNo FROM [{0}].[{1}].[DebLTransaction] WHERE PaymentCode = 0) " : "") +
																	@") AS Invoice", connection.Database, settings.ObjectOwner);

			sql += @" WHERE 1 = 1 ";
			
			// Open-only mode has no voucher type filter, so payments and interest notes in the
			// same chains come back too and can be matched against their invoices.
			if (!exportOpenOnly)
			{
				sql += @" AND VoucherTypeNo IN (" + settings.InvoiceVoucherTypes + @") ";
			}

			if (!string.IsNullOrEmpty(settings.SqlFilter))
			{
				sql += @" AND (" + settings.SqlFilter + @") ";
			}

			if (range.From.HasValue)
			{
				sql += @" AND VoucherNumber >= " + range.From.Value;
			}

			if (range.To.HasValue)
			{
				sql += @" AND VoucherNumber <= " + range.To.Value;
			}

			if (settings.StartDate.HasValue)
			{
				// Same format as StringDateFormat, written literally because this method is static
				// and cannot read that instance property.
				sql += string.Format(@" AND InvoiceDate >= '{0}'", settings.StartDate.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
			}

			sql += @" ORDER BY VoucherNumber";

			var command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sql;
			return command;
		}

		protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
		{
			int voucherTypeNo = ReadInt(reader, "VoucherTypeNo");
			// Only positive numbers are looked up; 0, as the order copy query always returns,
			// falls through to the base class.
			if (voucherTypeNo > 0)
			{
				// A number listed under more than one setting takes the first match in this order.
				if (_invoiceVoucherTypes.Contains(voucherTypeNo))
				{
					return base.GetVoucherType(reader, invoice);
				}
				if (_paymentVoucherTypes.Contains(voucherTypeNo))
				{
					return VoucherType.Payment;
				}
				if (_interestNoteVoucherTypes.Contains(voucherTypeNo))
				{
					return VoucherType.InterestNote;
				}
				// A positive number found in none of the three lists stops the read with an
				// exception naming the voucher.
				throw new Exception("Unknown voucher type " + voucherTypeNo + " for voucher " + invoice.NumberFormatted + " " + invoice.Text);
			}
			return base.GetVoucherType(reader, invoice);
		}
	}
}
