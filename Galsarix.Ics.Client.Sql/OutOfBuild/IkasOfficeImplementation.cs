/*
 * Reads reminder-fee/interest postings and payments for one creditor from SQL tables and turns
 * them into vouchers with balanced ledger transactions, by overriding hooks of
 * SqlImplementationBase. Invoice rows become reminder vouchers whose lines are built directly in
 * GetInvoice. Payment rows get their event name and payment number stored in Properties by
 * GetPayment. FetchLedgerTransactionsForPayments, GetLedgerTransactions and
 * AddDifferenceTransaction later read those entries by key. Registered payments get their lines
 * from a second query joined on crossed postings, while cancelled payments get lines from the
 * injected generator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.FileFormats;

namespace Galsarix.Ics.Client.Sql
{
	public class IkasOfficeImplementation : SqlImplementationBase<IkasOfficeSettings>
	{
		/// <summary>
		/// Used only for cancelled payments, which get their lines from this generator instead of
		/// the payment ledger query.
		/// </summary>
		readonly PaymentLedgerTransactionsGenerator _paymentLedgerTransactionsGenerator;

		public IkasOfficeImplementation(IkasOfficeSettings settings, PaymentLedgerTransactionsGenerator paymentLedgerTransactionsGenerator)
			: base(settings)
		{
			if (paymentLedgerTransactionsGenerator == null)
			{
				throw new ArgumentNullException("paymentLedgerTransactionsGenerator");
			}
			this._paymentLedgerTransactionsGenerator = paymentLedgerTransactionsGenerator;
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. a'b becomes
		/// a''b; null stays null.
		/// </summary>
		static string EscapeSqlString(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		#region Reminder fee/rent

		/// <summary>
		/// Returns the same type for every row, ignoring both the reader and the invoice.
		/// </summary>
		protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
		{
			return VoucherType.ReminderFeeInterestInvoice;
		}

		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
		{
			var voucher = base.GetInvoice(reader, debtor, range);
			// Only reminder vouchers get their lines built here; both account settings are checked
			// before any line is made.
			if (voucher.VoucherType == VoucherType.ReminderFeeInterestInvoice)
			{
				if (string.IsNullOrEmpty(Settings.InterestAccountNumber))
				{
					throw new Exception("InterestAccountNumber must be specified");
				}
				if (string.IsNullOrEmpty(Settings.ReminderFeeAccountNumber))
				{
					throw new Exception("ReminderFeeAccountNumber must be specified");
				}
				var eventName = ReadString(reader, "EventName");
				// A cancelled crossing (KryssingAnnullert) gets the reverted text so the reversal
				// is distinguishable from the original.
				var text =
					(eventName == "KryssingAnnullert" ? Translations.InterestsAndFeeInvoiceXReverted : Translations.InterestsAndFeeInvoiceX).FormatString(voucher.InvoiceNumber);
				var debtorLedgerTransaction = new LedgerTransaction
				{
					AccountNumber = voucher.Debtor.Number,
					VoucherType = VoucherType.ReminderFeeInterestInvoice,
					Date = voucher.Date,
					Credit = voucher.Amount < 0 ? -voucher.Amount : 0,
					Debit = voucher.Amount > 0 ? voucher.Amount : 0,
					Currency = voucher.Currency,
					InvoiceNumber = voucher.InvoiceNumber,
					VoucherNumber = voucher.NumberFormatted,
					LedgerType = LedgerType.AccountLedger,
					Text = text,
					Debtor = voucher.Debtor.AsWcfDebtor()
				};
				// Cloning carries date, currency, invoice and voucher numbers over from the debtor
				// line; only ledger type, debtor, amount, text and account are replaced.
				var interestLedgerTransaction = debtorLedgerTransaction.AsWcfLedgerTransactionClone();
				interestLedgerTransaction.LedgerType = LedgerType.DebtorLedger;
				interestLedgerTransaction.Debtor = null;
				// With Renter 50 and Purregebyr 70 on a registered event, the query yields Amount
				// −120, InterestAmount −50 and ReminderFeeAmount −70, so the debtor line gets
				// Credit 120 and each split line is given the contra of its own column.
				interestLedgerTransaction.SetContraAmount(ReadDecimal(reader, "InterestAmount").GetValue());
				interestLedgerTransaction.Text = Translations.InterestInvoiceX.FormatString(voucher.InvoiceNumber);
				interestLedgerTransaction.AccountNumber = Settings.InterestAccountNumber;
				var reminderFeeLedgerTransaction = debtorLedgerTransaction.AsWcfLedgerTransactionClone();
				reminderFeeLedgerTransaction.LedgerType = LedgerType.DebtorLedger;
				reminderFeeLedgerTransaction.Debtor = null;
				reminderFeeLedgerTransaction.SetContraAmount(ReadDecimal(reader, "ReminderFeeAmount").GetValue());
				reminderFeeLedgerTransaction.Text = Translations.FeeInvoiceX.FormatString(voucher.InvoiceNumber);
				reminderFeeLedgerTransaction.AccountNumber = Settings.ReminderFeeAccountNumber;
				// Zero-amount lines are dropped, so a posting with interest but no fee yields only
				// the debtor and interest lines.
				voucher.LedgerTransactions = new[] { debtorLedgerTransaction, interestLedgerTransaction, reminderFeeLedgerTransaction }.Where(
					t => t.GetAmount() != 0).ToArray();
				// Stores the event name so later steps can tell registrations from cancellations.
				voucher.Properties = voucher.Properties.AddArray("IkasOfficeEventName", eventName);
			}
			return voucher;
		}

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
			var interesetNotes = Settings.GetInterestNotes;
			var sql = "SELECT ";
			if (Settings.MaximumRows.HasValue)
			{
				sql += " TOP " + Settings.MaximumRows.Value;
			}
			// Amounts are negated for registered crossings and kept positive for cancelled ones,
			// so a cancellation reverses the original; rows whose fee plus interest is zero are
			// excluded.
			sql +=
				" e.[Index] VoucherNumber, f.Nummer InvoiceNumber, e.[Event] EventName, p.[Dato] InvoiceDate, CASE WHEN e.[Event] = 'KryssingAnnullert' THEN (p.Purregebyr+p.Renter) ELSE -(p.Purregebyr+p.Renter) END Amount, CASE WHEN e.[Event] = 'KryssingAnnullert' THEN p.Renter ELSE -p.Renter END InterestAmount, CASE WHEN e.[Event] = 'KryssingAnnullert' THEN p.Purregebyr ELSE -p.Purregebyr END ReminderFeeAmount, p.Valuta CurrencyCode, d.Nummer CustomerNumber, d.Navn Name, d.[Adresse.Linje1] Address1, d.[Adresse.Linje2] Address2, d.[Adresse.Postnr] ZipCode, d.[Adresse.Poststed] City, d.[Adresse.Landskode] CountryCode, d.Epost Email FROM [KryssingEvent] e INNER JOIN [SakPostering] p ON p.[Postering] = e.Kryssing INNER JOIN [Sak] s ON s.Id = p.Sak INNER JOIN [Faktura] f ON f.Id = s.Id INNER JOIN [Debitor] d ON d.Id = s.Debitor WHERE (p.Purregebyr+p.Renter) <> 0 AND e.[Event] IN ('KryssingRegistrert', 'KryssingAnnullert') AND s.Kreditor = '" +
				EscapeSqlString(Settings.CreditorId) + "'";
			// Range bounds on the event index are inclusive: From 10 and To 20 select indexes 10
			// through 20.
			if (range.From.HasValue)
			{
				sql += " AND e.[Index] >= " + range.From.Value;
			}
			if (range.To.HasValue)
			{
				sql += " AND e.[Index] <= " + range.To.Value;
			}
			// The filter is wrapped in parentheses so an OR inside it cannot widen the preceding
			// AND conditions.
			if (!String.IsNullOrEmpty(Settings.SqlFilter))
			{
				sql += " AND (" + Settings.SqlFilter + ")";
			}
			if (Settings.StartDate.HasValue)
			{
				// The start date is embedded as a yyyy-MM-dd string literal compared against the
				// posting date.
				sql += " AND p.[Dato] >= '" + Settings.StartDate.Value.ToString("yyyy-MM-dd") + "'";
			}
			var command = connection.CreateCommand();
			// The command is bound to the caller's transaction so it sees the same data as the
			// rest of the export.
			command.Transaction = transaction;
			command.CommandText = sql;
			return command;
		}

		#endregion

		#region Payment

		protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
		{
			// Settings are validated before any SQL is built.
			if (string.IsNullOrEmpty(Settings.CreditorId))
			{
				throw new Exception("CreditorId must be specified");
			}
			if (!Settings.GetManualPayments)
			{
				throw new Exception("Either GetManualPayments or GetOcrPayments must be selected");
			}
			var sql = "SELECT ";
			if (Settings.MaximumRows.HasValue)
			{
				sql += " TOP " + Settings.MaximumRows.Value;
			}
			// Amount is positive for SakRegistrert and negated for SakAnnullert; the inner join to
			// BetalingMedMelding keeps only payments whose Kilde has a row there.
			sql +=
				" e.[Index] PaymentNumber, b.Nummer IkasOfficePaymentNumber, e.[Event] EventName, b.Akonto IsAccountPayment, b.[Dato] PaymentDate, (CASE WHEN e.[Event] = 'SakRegistrert' THEN b.[Beløp] ELSE -b.[Beløp] END) Amount, b.Valuta CurrencyCode, d.Nummer CustomerNumber, d.Navn Name, d.[Adresse.Linje1] Address1, d.[Adresse.Linje2] Address2, d.[Adresse.Postnr] ZipCode, d.[Adresse.Poststed] City, d.[Adresse.Landskode] CountryCode, d.Epost Email FROM [SakEvent] e INNER JOIN [Betaling] b ON b.[Id] = e.[Sak] INNER JOIN [Debitor] d ON d.Id = b.Debitor INNER JOIN [BetalingMedMelding] bmm ON b.Kilde = bmm.Id WHERE e.[Event] IN ('SakRegistrert','SakAnnullert') AND b.Kreditor = '" +
				EscapeSqlString(Settings.CreditorId) + "'";
			if (range.From.HasValue)
			{
				sql += " AND e.[Index] >= " + range.From.Value;
			}
			if (range.To.HasValue)
			{
				sql += " AND e.[Index] <= " + range.To.Value;
			}
			if (!String.IsNullOrEmpty(Settings.SqlFilter))
			{
				sql += " AND (" + Settings.SqlFilter + ")";
			}
			if (Settings.StartDate.HasValue)
			{
				sql += " AND b.[Dato] >= '" + Settings.StartDate.Value.ToString("yyyy-MM-dd") + "'";
			}
			var command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sql;
			return command;
		}

		protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
		{
			var voucher = base.GetPayment(reader, debtor);
			// The prefixed reference ties the voucher to its event index.
			voucher.SynchronizationReference = "IkasOfficePayment-" + voucher.NumberFormatted;
			var ikasOfficePaymentNumber = ReadString(reader, "IkasOfficePaymentNumber");
			// An empty payment number is rejected because the text and Properties below depend on
			// it.
			if (string.IsNullOrEmpty(ikasOfficePaymentNumber))
			{
				throw new Exception("Ikas Office Payment number was empty for " + voucher);
			}
			else
			{
				var eventName = ReadString(reader, "EventName");
				// Only the two event names selected by the payment query are accepted; any other
				// name throws.
				if (eventName == "SakRegistrert")
				{
					voucher.Text = Translations.PaymentXFromY.FormatString(ikasOfficePaymentNumber, debtor.Name);

				}
				else if (eventName == "SakAnnullert")
				{
					voucher.Text = Translations.CancelledPaymentXFromY.FormatString(ikasOfficePaymentNumber, debtor.Name);
				}
				else
				{
					throw new Exception("Unknown event " + eventName + " for " + voucher);
				}
				// Both keys are required later: the event name by
				// FetchLedgerTransactionsForPayments and AddDifferenceTransaction, and the payment
				// number by the transaction texts.
				voucher.Properties = voucher.Properties.AddArray("IkasOfficePaymentNumber", ikasOfficePaymentNumber).AddArray("IkasOfficeEventName", eventName);
				return voucher;
			}
		}

		protected override void FetchLedgerTransactionsForPayments(IDbConnection connection, IDbTransaction transaction, Invoice[] payments)
		{
			// Registered payments are looked up in the database, while cancelled ones get
			// generated lines against PaymentsAccountNumber; payments with any other event name
			// are passed to neither.
			base.FetchLedgerTransactionsForPayments(connection, transaction, payments.Where(p => p.PropertiesDictionary["IkasOfficeEventName"] == "SakRegistrert").ToArray());
			foreach (var cancelledPayment in payments.Where(p => p.PropertiesDictionary["IkasOfficeEventName"] == "SakAnnullert").ToArray())
			{
				cancelledPayment.LedgerTransactions = _paymentLedgerTransactionsGenerator.Generate(cancelledPayment, Settings.PaymentsAccountNumber).AsWcfLedgerTransactions().ToArray();
			}
		}

		protected override IDbCommand CreateSelectPaymentLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] bulk)
		{
			// Joins each posting p to the other postings p2 of the same Postering, excluding p
			// itself, keeping only crossed (Krysset) counterparts of non-annulled postings.
			// DebitAmount sums all claim components, and the IN list holds the bulk's payment
			// numbers.
			var sql =
				"SELECT e.[Index] VoucherNumber, e.[Index] PaymentNumber, p2.Hovedkrav+p2.Renter+p2.Purregebyr+p2.Inkasso+p2.Annet DebitAmount, p2.Renter InterestAmount, p2.Purregebyr ReminderFeeAmount, f.Nummer InvoiceNumber, 1 AS IsDebtorRecord, d.Nummer CustomerNumber, d.Navn Name, d.[Adresse.Linje1] Address1, d.[Adresse.Linje2] Address2, d.[Adresse.Postnr] ZipCode, d.[Adresse.Poststed] City, d.[Adresse.Landskode] CountryCode, d.Epost Email FROM [SakPostering] p INNER JOIN [SakPostering] p2 ON p2.Postering = p.Postering AND p.Id <> p2.Id INNER JOIN [SakEvent] e ON e.Sak = p.Sak AND e.[Event] = 'SakRegistrert' INNER JOIN [Sak] s ON s.Id = p2.Sak INNER JOIN [Faktura] f ON f.Id = s.Id INNER JOIN [Debitor] d ON d.Id = s.[Debitor] WHERE p2.Posteringstype = 'Krysset' AND p.Annullert = 0 AND s.Kreditor = '" +
					EscapeSqlString(Settings.CreditorId) + "' AND e.[Index] IN (" + String.Join(",", bulk.Select(p => p.Number)) + ")";
			var command = connection.CreateCommand();
			command.Transaction = transaction;
			command.CommandText = sql;
			return command;
		}

		protected override IEnumerable<LedgerTransaction> GetLedgerTransactions(IDataReader reader, Invoice voucher)
		{
			// Single throws unless the base yields exactly one line for the row; date, currency
			// and voucher type are then copied from the payment voucher.
			var translation = base.GetLedgerTransactions(reader, voucher).Single().AsWcfLedgerTransaction();
			translation.Date = voucher.Date;
			translation.Currency = voucher.Currency;
			translation.VoucherType = voucher.VoucherType;
			translation.Text =
				Translations.PaymentInvoiceXReferenceY.FormatString(translation.InvoiceNumber,
					voucher.PropertiesDictionary["IkasOfficePaymentNumber"]);
			// Splitting example: DebitAmount 1000, InterestAmount 50 and ReminderFeeAmount 70
			// yields a 50 interest line, then a 70 fee line, and finally the parent reduced to
			// 880.
			if (Settings.GenerateInterestNotesFromPayments)
			{
				if (!Settings.InterestAccountNumber.IsNullOrEmpty())
				{
					// A null interest or fee column counts as zero, which produces no split line.
					var interest = ReadDecimal(reader, "InterestAmount") ?? 0;
					if (interest != 0)
					{
						var interestText = Translations.PaymentInterestInvoiceXReferenceY.FormatString(translation.InvoiceNumber,
							voucher.PropertiesDictionary["IkasOfficePaymentNumber"]);
						yield return CreateSeparateTransaction(translation, interest, Settings.InterestAccountNumber, interestText);
					}
				}
				if (!Settings.ReminderFeeAccountNumber.IsNullOrEmpty())
				{
					var reminderFee = ReadDecimal(reader, "ReminderFeeAmount") ?? 0;
					if (reminderFee != 0)
					{
						var reminderFeeText = Translations.PaymentReminderFeeInvoiceXReferenceY.FormatString(translation.InvoiceNumber,
							voucher.PropertiesDictionary["IkasOfficePaymentNumber"]);
						yield return CreateSeparateTransaction(translation, reminderFee, Settings.ReminderFeeAccountNumber, reminderFeeText);
					}
				}
			}

			// The parent is yielded last because CreateSeparateTransaction has already reduced it;
			// it is dropped when fees and interest consumed the whole amount.
			if (translation.GetAmount() != 0)
			{
				yield return translation;
			}
		}

		/// <summary>
		/// Mutates the parent by subtracting the split amount, then clones it and overwrites the
		/// clone's amount, ledger type, account and text. The parent and the split line therefore
		/// still sum to the original amount.
		/// </summary>
		static LedgerTransaction CreateSeparateTransaction(
			LedgerTransaction parent, decimal debitAmount, string accountNumber, string text, LedgerType ledgerType = LedgerType.DebtorLedger)
		{
			parent.SetAmount(parent.GetAmount() - debitAmount);
			var translation = parent.AsWcfLedgerTransactionClone();
			translation.SetAmount(debitAmount);
			translation.LedgerType = ledgerType;
			translation.AccountNumber = accountNumber;
			translation.Text = text;
			return translation;
		}

		protected override void AddLedgerTransactions(IList<LedgerTransaction> ledgerTransactions, Invoice voucher)
		{
			// Only payments are handled; any other voucher type throws.
			if (voucher.VoucherType != VoucherType.IncomingPaymentsToDebtor)
			{
				throw new NotImplementedException("This is only implemented for payments");
			}
			// Order matters: the payment line must exist before the difference is summed, and
			// accounts are filled after the difference line is added so that line also receives
			// the debtor number.
			AddPaymentRecord(ledgerTransactions, voucher);
			AddDifferenceTransaction(ledgerTransactions, voucher);
			SetAccountNumber(ledgerTransactions);
			SetInvoiceNumberOnVoucher(ledgerTransactions, voucher);
			base.AddLedgerTransactions(ledgerTransactions, voucher);
		}

		void AddPaymentRecord(ICollection<LedgerTransaction> ledgerTransactions, Invoice voucher)
		{
			// Account number is left null here and filled with PaymentsAccountNumber by
			// SetAccountNumber.
			var paymentLedgerTransaction = new LedgerTransaction
			{
				Text = voucher.Text,
				VoucherType = voucher.VoucherType,
				Date = voucher.Date,
				InvoiceNumber = null,
				Currency = voucher.Currency,
				LedgerType = LedgerType.DebtorLedger,
				AccountNumber = null,
				Kid = null,
				AmountClass = AmountClass.Payment,
				VoucherNumber = voucher.NumberFormatted
			};
			// A negative amount becomes a debit and a positive one a credit, e.g. −200 gives Debit
			// 200 and 300 gives Credit 300; zero gives Credit 0.
			if (voucher.Amount < 0)
			{
				paymentLedgerTransaction.Debit = -voucher.Amount;
			}
			else
			{
				paymentLedgerTransaction.Credit = voucher.Amount;
			}
			ledgerTransactions.Add(paymentLedgerTransaction);
		}

		void AddDifferenceTransaction(ICollection<LedgerTransaction> ledgerTransactions, Invoice voucher)
		{
			// Sums all lines, including the payment line; any imbalance above one cent is posted
			// on the debtor's account as an unknown (or cancelled unknown) payment.
			var difference = ledgerTransactions.Sum(t => t.GetAmount());
			if (Math.Abs(difference) > 0.01m)
			{
				var otherTransaction = new LedgerTransaction
				{
					Debtor = voucher.Debtor,
					Text =
						(voucher.PropertiesDictionary["IkasOfficeEventName"] == "SakAnnullert" ?
						Translations.CancelledUnknownPaymentX : Translations.UnknownPaymentX).FormatString(
							voucher.PropertiesDictionary["IkasOfficePaymentNumber"]),
					VoucherType = voucher.VoucherType,
					Date = voucher.Date,
					Currency = voucher.Currency,
					LedgerType = LedgerType.AccountLedger,
					AmountClass = AmountClass.Payment,
					VoucherNumber = voucher.NumberFormatted
				};
				// The contra of the imbalance is used so the voucher nets to zero once this line
				// is added.
				otherTransaction.SetContraAmount(difference);
				ledgerTransactions.Add(otherTransaction);
			}
		}

		void SetAccountNumber(IEnumerable<LedgerTransaction> ledgerTransactions)
		{
			// Only lines without an account are touched: debtor-ledger lines get the payments
			// account and account-ledger lines get their debtor's number.
			foreach (var tr in ledgerTransactions.Where(l => String.IsNullOrEmpty(l.AccountNumber)))
			{
				if (tr.LedgerType == LedgerType.DebtorLedger)
				{
					if (String.IsNullOrEmpty(Settings.PaymentsAccountNumber))
					{
						throw new Exception("PaymentsAccountNumber must be specified");
					}
					tr.AccountNumber = Settings.PaymentsAccountNumber;
				}
				else if (tr.LedgerType == LedgerType.AccountLedger)
				{
					if (tr.Debtor == null)
					{
						throw new Exception("Debtor was not specified on " + tr);
					}
					tr.AccountNumber = tr.Debtor.Number;
				}
				else
				{
					throw new NotSupportedException("Unsupported LedgerType " + tr.LedgerType);
				}
			}
		}

		static void SetInvoiceNumberOnVoucher(IEnumerable<LedgerTransaction> ledgerTransactions, Invoice voucher)
		{
			var invoiceNumbers =
				ledgerTransactions.Where(l => l.LedgerType == LedgerType.AccountLedger && !l.InvoiceNumber.IsNullOrEmpty()).Select(l => l.InvoiceNumber).Distinct().
					ToCollection();
			// The voucher gets an invoice number only when exactly one distinct number appears on
			// account-ledger lines; two different numbers leave it unchanged.
			if (invoiceNumbers.Count == 1)
			{
				voucher.InvoiceNumber = invoiceNumbers.Single();
			}
		}

		#endregion
	}
}
