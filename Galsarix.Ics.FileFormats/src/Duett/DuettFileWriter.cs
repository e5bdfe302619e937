/*
 * Exports invoice vouchers as Duett text files. WriteInvoices groups the vouchers' ledger
 * transactions by calendar month and, for each month, writes a customer file, a customer-ledger
 * file and a voucher file through WriteRecords. The customer-ledger records are built before the
 * customer records because a debtor only gets a customer line if it ends up with a ledger record.
 * In both ledger outputs, lines sharing a grouping key are summed, and groups that sum to zero are
 * dropped. ExtendedDebtorNumber widens the customer and customer-ledger records, and the
 * single-stream Write is not supported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using JetBrains.Annotations;
using static Galsarix.Ics.Library.EnumerableExtensions;
using static Galsarix.Ics.Library.StringExtensions;

namespace Galsarix.Ics.FileFormats.Duett
{

	public class DuettFileWriter : IMultipleInvoiceFilesWriter, IVoucherFileWriter
	{

		/// <summary>
		/// When true, every customer and customer-ledger record built here gets three extra
		/// characters for the debtor number.
		/// </summary>
		public bool ExtendedDebtorNumber { get; set; }

		/// <summary>
		/// Account used for debtor-ledger lines in the voucher file; GetVoucherRecords falls back
		/// to "1500" when GetValueOrDefault finds it unset.
		/// </summary>
		[Description("Hovedbokskonto for kundefordringer. Default: 1500")]
		public string CustomerLedgerAccountNumber { get; set; }

		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Writes each record's ToString on its own line. Disposing the StreamWriter also closes
		/// the stream passed in, so each stream serves a single call.
		/// </summary>
		public void WriteRecords(Stream stream, IEnumerable<DuettRecord> records)
		{
			using (var writer = new StreamWriter(stream, Encoding))
			{
				foreach (var voucher in records)
				{
					writer.WriteLine(voucher);
				}
			}
		}

		public void WriteInvoices(IEnumerable<IVoucher> invoices, Func<string, Stream> getFileStream)
		{
			var extraDebtorNumberCharacters = ExtendedDebtorNumber ? 3 : 0;
			// Materialised once so the number of months is known. With more than one month, each
			// file name gets a suffix of year and zero-padded month, so month 7 ends in _07. With
			// a single month the names carry no suffix.
			var groups = invoices.ToReadOnlyCollection().GroupBy(i => new { i.Date.Year, i.Date.Month }).ToArray();
			foreach (var monthGroup in groups)
			{
				// A voucher without ledger transactions aborts the whole export instead of being
				// skipped.
				var monthTransactions = monthGroup.SelectMany(v => v.LedgerTransactions
					?? throw new Exception(v?.ToString() + " does not have ledger transactions")).ToReadOnlyCollection();
				var suffix = groups.Length > 1 ? "_" + monthGroup.Key.Year + "_" + monthGroup.Key.Month.ToString("00") : null;
				var customerLedgerRecords = GetCustomerLedgerRecords(monthTransactions, extraDebtorNumberCharacters);
				// Debtors are de-duplicated with DebtorEqualityComparer and kept only if some
				// customer-ledger record carries their number, so a debtor whose lines all net to
				// zero gets no customer line.
				var debtors = monthTransactions.Where(t => t.Debtor != null).Select(t => t.Debtor!)
					.Distinct(new DebtorEqualityComparer()).Where(debtor => customerLedgerRecords.Any(r => r.CustomerNumber == debtor.Number.ToInt32()));
				// Each month writes three files in this order, asking getFileStream for one stream
				// per file name.
				WriteRecords(getFileStream("VB_KUNDE" + suffix + ".TXT"), GetCustomerRecords(debtors, monthTransactions, extraDebtorNumberCharacters));
				WriteRecords(getFileStream("VB_RESK" + suffix + ".TXT"), customerLedgerRecords);
				// Exceptions from GetVoucherType or GetVatCode surface here, while the voucher
				// records are enumerated during writing.
				WriteRecords(getFileStream("VB_BILAG" + suffix + ".TXT"), GetVoucherRecords(monthTransactions, extraDebtorNumberCharacters));
			}
		}

		/// <summary>
		/// Builds one customer record per debtor. Payment days are the most frequent gap, in whole
		/// days, between due date and date across that debtor's debtor-ledger lines. A line without
		/// a due date counts as 0 days, so gaps of 14, 14 and 30 give 14.
		/// </summary>
		public static IEnumerable<DuettCustomerRecord> GetCustomerRecords(IEnumerable<IDebtor> debtors, IReadOnlyCollection<ILedgerTransaction> monthTransactions,
			int extraDebtorNumberCharacters)
		{
			foreach (var debtor in debtors)
			{
				var paymentDays = monthTransactions.Where(t => t.LedgerType == LedgerType.Debtor && t.AccountNumber == debtor.Number)
					.Select(i => (int?)Convert.ToInt32(((i.DateDue ?? i.Date) - i.Date).TotalDays)).MostFrequent();
				// Throws when MostFrequent yields no value, meaning the month has no debtor-ledger
				// line whose account number equals the debtor number.
				if (!paymentDays.HasValue) throw new Exception("Found no transactions with debtor account number " + debtor.Number);
				yield return DuettCustomer(debtor, paymentDays.Value, extraDebtorNumberCharacters);
			}
		}

		/// <summary>
		/// Maps a debtor to a customer record with default interest and reminder terms and no bank
		/// account. Any failure is rethrown with the debtor's number and name.
		/// </summary>
		private static DuettCustomerRecord DuettCustomer(IDebtor debtor, int paymentDays, int extraDebtorNumberCharacters)
		{
			try
			{
				// Payment days are bounded with Min(999) and then Max(0). The phone falls back
				// from Phone to CellPhone to PrivatePhone through GetValueOrDefault.
				return new DuettCustomerRecord(extraDebtorNumberCharacters)
				{
					Address = debtor.Address,
					BankAccountNumber = null,
					CustomerName = debtor.Name,
					CustomerNumber = debtor.Number,
					InterestCode = DuettInterestCode.UseDefault,
					ReminderTerms = DuettReminderTerms.UseDefault,
					PaymentDays = paymentDays.Min(999).Max(0),
					Phone = debtor.Phone.GetValueOrDefault(debtor.CellPhone).GetValueOrDefault(debtor.PrivatePhone)
				};
			}
			catch (Exception innerException)
			{
				throw new Exception("Failed to write debtor " + debtor.Number + " " + debtor.Name, innerException);
			}
		}

		/// <summary>
		/// Sums debtor-ledger transactions into one record per voucher number, debtor, date, due
		/// date (the date when none is set), KID and invoice-or-not, dropping groups that net to
		/// zero. Debtor is dereferenced with !, so every debtor-ledger line must carry a debtor.
		/// </summary>
		public static IEnumerable<DuettCustomerLedgerRecord> GetCustomerLedgerRecords(IEnumerable<ILedgerTransaction> transactions, int extraDebtorNumberCharacters)
		{
			return transactions.Where(t => t.LedgerType == LedgerType.Debtor)
				.GroupBy(t => new
				{
					VoucherNumber = t.VoucherNumber.ToInt32(),
					DebtorName = t.Debtor!.Name,
					t.Date,
					DebtorNumber = t.Debtor!.Number.ToInt32(),
					DateDue = t.DateDue ?? t.Date,
					t.Kid,
					IsInvoice = t.VoucherType.IsInvoiceOrUnspecified()
				}).Where(g => g.GetAmount() != 0).Select(g =>
				{
					DuettCustomerLedgerRecordType type;
					// An invoice group with a negative sum becomes a credit note: lines of +200
					// and -500 give -300 and CreditNote. Every non-invoice group is a payment,
					// whatever its sign.
					if (g.Key.IsInvoice) type = g.GetAmount() < 0 ? DuettCustomerLedgerRecordType.CreditNote : DuettCustomerLedgerRecordType.Invoice;
					else type = DuettCustomerLedgerRecordType.Payment;
					return new DuettCustomerLedgerRecord(extraDebtorNumberCharacters)
					{
						Amount = g.GetAmount(),
						CustomerName = g.Key.DebtorName,
						Date = g.Key.Date,
						CustomerNumber = g.Key.DebtorNumber,
						DateDue = g.Key.DateDue,
						Kid = g.Key.Kid,
						Number = g.Key.VoucherNumber,
						Type = type
					};
				});
		}

		/// <summary>
		/// Instance method because debtor lines are posted to CustomerLedgerAccountNumber; every
		/// other line keeps its own account. Lines sharing account, date, invoice number, Duett
		/// voucher type and VAT code are summed into one record. Zero sums are dropped, so +1000
		/// and -1000 on the same key leave no record.
		/// </summary>
		public IEnumerable<DuettVoucherRecord> GetVoucherRecords(IEnumerable<ILedgerTransaction> transactions, int extraDebtorNumberCharacters)
		{
			return transactions
				.GroupBy(t => new
				{
					GeneralLedgerAccountNumber = t.LedgerType == LedgerType.Debtor ? CustomerLedgerAccountNumber.GetValueOrDefault("1500") : t.AccountNumber,
					t.Date,
					t.InvoiceNumber,
					VoucherType = GetVoucherType(t),
					VatCode = GetVatCode(t)
				})
				.Where(g => g.GetAmount() != 0)
				.Select(g =>
					new DuettVoucherRecord
					{
						GeneralLedgerAccountNumber = g.Key.GeneralLedgerAccountNumber,
						Amount = g.GetAmount(),
						InvoiceDate = g.Key.Date,
						InvoiceNumber = g.Key.InvoiceNumber,
						VoucherType = g.Key.VoucherType,
						VatCode = g.Key.VatCode
					});
		}

		/// <summary>
		/// Debtor lines are customer-ledger entries. General-ledger lines are checked for a VAT
		/// amount class before voucher type, so a VAT line is a VatEntry whatever its voucher type.
		/// Any other ledger type or voucher type throws.
		/// </summary>
		private static DuettVoucherType GetVoucherType([NotNull] ILedgerTransaction transaction)
		{
			if (transaction.LedgerType == LedgerType.Debtor)
			{
				return DuettVoucherType.CustomerLedgerEntry;
			}
			if (transaction.LedgerType == LedgerType.GeneralLedger)
			{
				if (transaction.AmountClass == AmountClass.VatLine)
				{
					return DuettVoucherType.VatEntry;
				}
				// Divers, Import and Sales all map to Invoice.
				if (transaction.VoucherType == VoucherType.Divers || transaction.VoucherType == VoucherType.Import)
				{
					return DuettVoucherType.Invoice;
				}
				if (transaction.VoucherType == VoucherType.CreditNote)
				{
					return DuettVoucherType.CreditNote;
				}
				if (transaction.VoucherType == VoucherType.Sales)
				{
					return DuettVoucherType.Invoice;
				}
				if (transaction.VoucherType == VoucherType.Payment)
				{
					return DuettVoucherType.DebtorPayment;
				}
				throw new NotSupportedException(transaction.VoucherType + " is not supported");
			}
			throw new NotSupportedException($"Ledger type {transaction.LedgerType} not supported");
		}

		/// <summary>
		/// Payment and Divers vouchers get no VAT code on either ledger. Debtor lines get None too,
		/// but only with the CashSales or None amount class. On the general ledger the VAT class
		/// decides first: Exempt gives NoVat, None gives None, and ExemptFromAccounting gives
		/// Exempt. After that, sales lines map their outgoing rate. VAT lines, accounting costs and
		/// accounts in the NorwegianAccountingStandards.VatAccounts ranges get None. Every failure
		/// is rewrapped with the transaction's text.
		/// </summary>
		private static DuettVatCode GetVatCode([NotNull] ILedgerTransaction transaction)
		{
			try
			{
				if (transaction.VoucherType == VoucherType.Payment || transaction.VoucherType == VoucherType.Divers)
				{
					return DuettVatCode.None;
				}

				DuettVatCode vatCode;
				if (transaction.LedgerType == LedgerType.Debtor)
				{
					vatCode = DuettVatCode.None;
					if (transaction.AmountClass != AmountClass.CashSales && transaction.AmountClass != AmountClass.None)
					{
						throw new NotSupportedException($"Debtor amount class {transaction.AmountClass} not supported");
					}
				}
				else if (transaction.LedgerType == LedgerType.GeneralLedger)
				{
					if (transaction.VatClass == VatClass.Exempt)
					{
						return DuettVatCode.NoVat;
					}
					if (transaction.VatClass == VatClass.None)
					{
						return DuettVatCode.None;
					}
					if (transaction.VatClass == VatClass.ExemptFromAccounting)
					{
						return DuettVatCode.Exempt;
					}
					if (transaction.AmountClass == AmountClass.Sales)
					{
						// Sales lines accept only the three outgoing VAT classes.
						switch (transaction.VatClass)
						{
							case VatClass.OutgoingLow:
								vatCode = DuettVatCode.OutgoingLow;
								break;
							case VatClass.OutgoingMid:
								vatCode = DuettVatCode.OutgoingMid;
								break;
							case VatClass.OutgoingHigh:
								vatCode = DuettVatCode.OutgoingHigh;
								break;
							default:
								throw new Exception($"VatClass {transaction.VatClass} not supported");
						}
					}
					else if (transaction.AmountClass == AmountClass.VatLine || transaction.AmountClass == AmountClass.AccountingCost ||
						transaction.VatClass == VatClass.None || NorwegianAccountingStandards.VatAccounts.Any(r => r.InRange(transaction.AccountNumber)))
					{
						vatCode = DuettVatCode.None;
					}
					else
					{
						throw new NotSupportedException($"Sales amount class {transaction.AmountClass} not supported");
					}
				}
				else
				{
					throw new NotSupportedException($"Ledger type {transaction.LedgerType} not supported");
				}

				return vatCode;
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to get VAT code for " + transaction, ex);
			}
		}

		/// <summary>
		/// Code page 850 encoding used by WriteRecords for all Duett files.
		/// </summary>
		protected readonly Encoding Encoding = Encoding.GetEncoding(850);
	}
}
