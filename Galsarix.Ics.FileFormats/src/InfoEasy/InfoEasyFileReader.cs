/*
 * Turns a fixed-field-length text export into vouchers with their ledger lines. Read first loads
 * any saved account records, then reads the stream: lines starting with '8' become AccountRecord
 * entries and lines starting with '7' become ItemRecord entries. The items are grouped by voucher
 * number and a main record is chosen for each group. GetVoucher builds the voucher header and
 * GetLedgerTransactions builds its lines, and both look up debtors in the shared Accounts
 * dictionary. PersistData writes Accounts back to AccountFile, so a later run can resolve debtors
 * that its own stream does not contain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.InfoEasy
{
	// https://www.simoba.no/info_by_code.php?key=INFOA2010
	[FileFormatType(FileFormatType.FixedFieldLength)]
	public class InfoEasyFileReader : IPersistData, IInvoiceFileReader
	{
		public string AccountFile { get; set; }
		public bool ReadTransactions { get; set; }

		/// <summary>
		/// Adds a property with the raw file record
		/// </summary>
		[Description("Adds a property with the raw file record")]
		public bool EnableDebugging { get; set; }
		/// <summary>
		/// Keyed by account number. A later record with the same number replaces the earlier one,
		/// whether it comes from the account file or from a stream passed to Read.
		/// </summary>
		public Dictionary<string, AccountRecord> Accounts { get; }
		/// <summary>
		/// When set, IsCashInvoiceByDueDate always returns false.
		/// </summary>
		public bool DoNotConsider0CreditDaysAsCashInvoice { get; set; }

		/// <summary>
		/// One shared instance with number "0", returned for balance-account records that belong to
		/// cash invoices.
		/// </summary>
		private readonly Debtor _cashDebtor;

		public InfoEasyFileReader()
		{
			Accounts = new Dictionary<string, AccountRecord>();
			_cashDebtor = new Debtor { Number = "0", Name = "Kontantsalg" };
		}

		/// <summary>
		/// Loads only while Accounts is empty, so once any account is known, from this file or from
		/// an earlier Read, the file is not read again. A missing file is ignored. Lines of 100
		/// characters or fewer, and lines not starting with '8', are skipped.
		/// </summary>
		public void ReadAccountFile()
		{
			if (!Accounts.Any())
			{
				if (!string.IsNullOrEmpty(AccountFile) && File.Exists(AccountFile))
				{
					using (var sr = new StreamReader(AccountFile, Encoding.UTF8))
					{
						string line;
						while ((line = sr.ReadLine()?.TrimEnd('\r', '\n')) != null)
						{
							if (line.Length > 100 && line[0] == '8')
							{
								var account = new AccountRecord(line);
								Accounts[account.Number] = account;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when AccountFile is empty. It throws when the path has no directory part,
		/// for example a bare "accounts.txt". It overwrites the file with each account's raw
		/// record, one per line.
		/// </summary>
		public void PersistData()
		{
			if (!string.IsNullOrEmpty(AccountFile))
			{
				var directory = Path.GetDirectoryName(AccountFile);
				if (string.IsNullOrEmpty(directory))
				{
					throw new Exception($"Failed to get directory from path {AccountFile}");
				}

				Directory.CreateDirectory(directory);

				using (var sw = new StreamWriter(AccountFile, false, Encoding.UTF8))
				{
					foreach (var account in Accounts.Values)
					{
						sw.WriteLine(account.Record);
					}
				}
			}
		}

		/// <summary>
		/// This is an iterator, so nothing runs until enumeration starts, not even ReadAccountFile.
		/// The stream is decoded as code page 1252, while the account file uses UTF-8.
		/// </summary>
		public IEnumerable<IVoucher> Read(Stream stream)
		{
			ReadAccountFile();

			var records = new List<ItemRecord>();
			string text;
			using (var sr = new StreamReader(stream, Encoding.GetEncoding(1252)))
			{
				text = sr.ReadToEnd();
			}
			// Empty lines are skipped and lines of any other type are ignored. Unlike
			// ReadAccountFile, no length check is made here.
			foreach (var line in text.Split("\n").Where(l => !string.IsNullOrEmpty(l)))
			{
				if (line[0] == '8') // account
				{
					var account = new AccountRecord(line);
					Accounts[account.Number] = account;
				}
				else if (line[0] == '7') // journal entry
				{
					records.Add(new ItemRecord(line));
				}
			}

			// The main record is chosen in this order: invoice records whose sign fits their type
			// (Faktura zero or more, StornoFaktura zero or less); then any invoice record; then
			// any customer ledger record; then the first balance-account record; and, only if
			// ReadTransactions is set, the first record of the group. If none of these exists, the
			// group yields nothing.
			foreach (var group in records.GroupBy(i => i.VoucherNumber))
			{
				var debtorLedgerRecords = new List<ItemRecord>(group.Where(r => r.LedgerType == LedgerType.Kunde));
				var invoiceRecords = new List<ItemRecord>(debtorLedgerRecords.Where(r => r.VoucherType == VoucherType.Faktura || r.VoucherType == VoucherType.StornoFaktura));
				var balanceAccountRecords = new List<ItemRecord>(group.Where(r => r.ForBalanceAccount));
				var mainRecords = invoiceRecords.Where(i => i.VoucherType == VoucherType.StornoFaktura ? i.Amount <= 0 : i.Amount >= 0).ToReadOnlyCollection();
				// If there's no record(s) AND a positive sum for invoicing, take the any of the invoice records
				if (!mainRecords.Any())
				{
					mainRecords = invoiceRecords.ToReadOnlyCollection();
				}

				if (!mainRecords.Any())
				{
					mainRecords = debtorLedgerRecords.ToReadOnlyCollection();
				}

				if (!mainRecords.Any() && balanceAccountRecords.Any())
				{
					mainRecords = new List<ItemRecord> { balanceAccountRecords.First() };
				}

				if (!mainRecords.Any())
				{
					if (!ReadTransactions)
					{
						continue;
					}
					mainRecords = new List<ItemRecord> { group.First() };
				}

				// A single voucher with ledger lines is produced when ReadTransactions is set,
				// when there is one main record, or when every main record is cash by due date.
				// Otherwise each main record gets its own voucher without ledger lines. For
				// example, two Faktura lines of 100 and 50 due after their date give two vouchers.
				if (ReadTransactions || mainRecords.Count == 1 || mainRecords.All(i => IsCashInvoiceByDueDate(i, i.Amount)))
				{
					var mainRecord = mainRecords.First();
					var voucher = GetVoucher(mainRecord, debtorLedgerRecords, balanceAccountRecords);
					// The ledger lines come from every record in the group, not only from the main
					// record.
					voucher.LedgerTransactions = GetLedgerTransactions(mainRecord, group, voucher.CashInvoice);
					yield return voucher;
				}
				else if (mainRecords.Count > 1) // If no records have a date due, or a date due < date etc...
				{
					foreach (var mainRecord in mainRecords)
					{
						yield return GetVoucher(mainRecord, debtorLedgerRecords, balanceAccountRecords);
					}
				}
			}
		}

		private LedgerTransaction[] GetLedgerTransactions(ItemRecord mainRecord, IEnumerable<ItemRecord> records, bool? cashInvoice)
		{
			if (mainRecord == null)
			{
				throw new ArgumentNullException(nameof(mainRecord));
			}

			if (records == null)
			{
				throw new ArgumentNullException(nameof(records));
			}

			var result = records.Select(r => GetLedgerTransaction(r, cashInvoice)).ToArray();

			// If the main record is a creditnote, set each record to credit
			// This will make it easier to group the records, due to credit/debit of specific account and transactions for ex has different id on debit/credit, plus it makes more sense for a credit notice
			if (mainRecord.VoucherType == VoucherType.StornoFaktura)
			{
				// For example, a customer line of +200 and a revenue line of -200 give a balance
				// of 200. After the swap, the customer line is a credit of 200 and the revenue
				// line is a debit of 200.
				var balance = result.Where(t => t.LedgerType == LedgerType.Kunde).Sum(t => t.Debit - t.Credit);
				if (balance > 0)
				{
					foreach (var row in result)
					{
						var credit = row.Credit;
						var debit = row.Debit;
						row.Debit = credit;
						row.Credit = debit;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The signed amount is split: a negative amount becomes a positive Credit and a positive
		/// amount becomes Debit, so zero gives 0 for both. Only customer-ledger lines get a debtor.
		/// </summary>
		private LedgerTransaction GetLedgerTransaction(ItemRecord record, bool? cashInvoice)
		{
			return new LedgerTransaction
				{
					AccountNumber = record.AccountNumber,
					AmountClass = AmountClass.Amount,
					Credit = record.Amount < 0 ? -record.Amount : 0,
					Debit = record.Amount > 0 ? record.Amount : 0,
					LedgerType = record.LedgerType,
					Date = record.Date,
					DateDue = record.DueDate,
					InvoiceNumber = record.VoucherType == VoucherType.Kreditfaktura ? record.EntryNumber : record.VoucherNumber,
					CreditInvoiceNumber = record.VoucherType == VoucherType.StornoFaktura ? record.EntryNumber : null,
					VoucherNumber = record.VoucherNumber,
					Currency = record.Currency,
					VoucherTypeCode = record.VoucherTypeCode,
					TaxCode = record.TaxCode,
					Debtor = record.LedgerType == LedgerType.Kunde ? GetDebtor(record, cashInvoice) : null,
					Kid = record.Kid,
					Text = record.Text
				}
				.AddToPropertiesIfNotNullOrEmpty("InfoEasy.DimensionA", record.DimensionA.IfNotNullOrZero())
				.AddToPropertiesIfNotNullOrEmpty("InfoEasy.DimensionB", record.DimensionB.IfNotNullOrZero())
				.AddToPropertiesIfNotNullOrEmpty("InfoEasy.DimensionC", record.DimensionC.IfNotNullOrZero())
				.AddToPropertiesIfNotNullOrEmpty("InfoEasy.DimensionD", record.DimensionD.IfNotNullOrZero());
		}

		/// <summary>
		/// Returns true only when the flag is off, the amount is positive (the argument, or else
		/// the record's own amount), and a due date exists that equals the record date.
		/// </summary>
		private bool IsCashInvoiceByDueDate(ItemRecord mainRecord, decimal? amount = null)
		{
			if (!DoNotConsider0CreditDaysAsCashInvoice && (amount ?? mainRecord.Amount) > 0)
			{
				if (mainRecord.DueDate != null)
				{
					return mainRecord.Date == mainRecord.DueDate.Value;
				}
			}

			return false;
		}

		/// <summary>
		/// cashInvoice stays null, not false, unless one of the checks below sets it to true.
		/// </summary>
		private Voucher GetVoucher(ItemRecord mainRecord, IReadOnlyCollection<ItemRecord> debtorLedgerRecords, IEnumerable<ItemRecord> balanceAccountRecords)
		{
			bool? cashInvoice = null;
			decimal amount;
			if (debtorLedgerRecords.Any())
			{
				amount = mainRecord.Amount;
				var otherRecords = debtorLedgerRecords.Except(new[] { mainRecord }).ToList();
				if (otherRecords.Any())
				{
					// For example, a main amount of 500 offset by other customer lines summing to
					// -500 means the invoice was settled inside the same voucher.
					if (otherRecords.Sum(a => a.Amount) == -amount)
					{
						cashInvoice = true;
					}
				}
				else if (mainRecord.VoucherType == VoucherType.StornoFaktura && amount > 0)
				{
					// A lone StornoFaktura customer line with a positive amount is turned
					// negative, so a 300 becomes -300.
					amount = -amount;
				}
			}
			else
			{
				cashInvoice = true;
				// Without customer lines, the amount is the net of the balance-account lines.
				amount = balanceAccountRecords.Sum(r => r.Amount);
			}

			if (IsCashInvoiceByDueDate(mainRecord, amount))
			{
				cashInvoice = true;
			}

			var result = new Voucher
							{
								Debtor = GetDebtor(mainRecord, cashInvoice),
								NumberFormatted = mainRecord.VoucherNumber,
								DateDue = mainRecord.DueDate,
								Date = mainRecord.Date,
								Currency = mainRecord.Currency,
								Kid = mainRecord.Kid,
								Text = mainRecord.Text,
								Amount = amount,
								CashInvoice = cashInvoice,
								VoucherTypeCode = mainRecord.VoucherTypeCode,
								VoucherType = mainRecord.VoucherType,
								InvoiceNumber = mainRecord.VoucherType == VoucherType.Kreditfaktura ? mainRecord.EntryNumber : null,
								CreditInvoiceNumber = mainRecord.VoucherType == VoucherType.StornoFaktura ? mainRecord.EntryNumber : null
							};
			// The raw record line is added only when debugging is enabled.
			if (EnableDebugging)
			{
				result.AddToPropertiesIfNotNullOrEmpty("InfoEasyItemRecord", mainRecord.Record, true);
			}

			return result;
		}

		/// <summary>
		/// For a balance-account record, the debtor is the shared cash debtor. If cashInvoice is
		/// null or false, this throws instead. Other records get a debtor numbered by the account
		/// number, and the rest of its details are filled in only when Accounts holds that number.
		/// </summary>
		private Debtor GetDebtor(ItemRecord record, bool? cashInvoice)
		{
			if (record.ForBalanceAccount)
			{
				if (!cashInvoice.GetValueOrDefault())
				{
					throw new Exception($"Main record for invoice {record.VoucherNumber} does not look like a cash invoice, but account number {record.AccountNumber} looks like a balance account");
				}
				return _cashDebtor;
			}

			var debitor = new Debtor
							{
								Number = record.AccountNumber
							};
			if (Accounts.TryGetValue(record.AccountNumber, out var accountRecord))
			{
				debitor.Name = accountRecord.Name;
				debitor.Address = accountRecord.Address;
				debitor.Email = accountRecord.Email;
				// Phone2 is passed as the default value for Phone.
				debitor.Phone = accountRecord.Phone.GetValueOrDefault(accountRecord.Phone2);
				debitor.CellPhone = accountRecord.CellPhone;
				debitor.OrganisationNumber = accountRecord.OrganisationNumber;
			}


			return debitor;
		}
	}
}
