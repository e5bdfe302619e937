/*
 * Wraps one keyed row of a file record under the "WaVo" name and exposes it as both a voucher and
 * a ledger transaction, storing each property in a named column such as "DbAcNo", "CrAcNo" or
 * "Am". One constructor wraps an already parsed record. Another builds a new row from an
 * ILedgerTransaction, choosing the debit or credit side, the account class, the tax code and the
 * contra reference. A third does the same, then adds settings and a line number. When the row is
 * read back, the filled account and class columns together with the optional settings decide
 * whether it is a credit or debit record, an invoice, a credit note or a general ledger line. That
 * decision in turn drives the sign of Amount and the values of AccountNumber, TaxCode and
 * VatClass. Voucher type, date, number, due date and debtor are cached in fields after they are
 * first read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
	/// <summary>
	/// Represents a record in a file file format used by Visma Business.
	/// </summary>
	public class VismaBusinessTransactionRecord : VismaBusinessFileRecord, IVoucher, ILedgerTransaction
	{
		/// <summary>
		/// Required by every constructor and used by Amount, Currency and IsDefaultCurrency, so it
		/// must never be null.
		/// </summary>
		[NotNull]
		private readonly IVismaBusinessCurrencyResolver _currencyResolver;

		/// <summary>
		/// Left null by the ILedgerTransaction constructor. Every getter that reads it then falls
		/// back to defaults: "0" counts as an empty account, the department goes to "R1", and the
		/// exchange rate columns stay listed.
		/// </summary>
		[MaybeNull]
		private readonly IVismaBusinessFileSettings _settings;

		/// <summary>
		/// Can be null only through the record-wrapping constructor. VatClass throws when it is
		/// null.
		/// </summary>
		[MaybeNull]
		private readonly ITaxCodeProvider _taxCode;

		/// <summary>
		/// Set directly when a row is built from a transaction. Otherwise it is derived from this
		/// row's own columns on the first read and then kept.
		/// </summary>
		private VoucherType? _voucherType;
		/// <summary>
		/// Enables the third, tax-code-based test in IsCreditNote and IsInvoice.
		/// </summary>
		private bool _debtorRecordByTaxCode;
		/// <summary>
		/// Holds the numeric part of NumberFormatted once it has been parsed. Later changes to the
		/// voucher or invoice number do not refresh it.
		/// </summary>
		private long? _number;
		/// <summary>
		/// The debtor passed to the constructor, or the one fetched by GetDebtorFunc.
		/// </summary>
		private IDebtor _debtor;
		/// <summary>
		/// Filled on the first Date read or by any Date write, and reused after that.
		/// </summary>
		private DateTime? _date;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Ics.FileFormat.VismaBusiness.VismaBusinessTransactionRecord"/> class
		/// based on the specified record.
		/// </summary>
		/// <param name="record">An existing record.</param>
		/// <param name="taxCode">An object that may convert between Visma specific tax codes and general
		/// <see cref="T:Ics.Library.VatClass"/> values.</param>
		public VismaBusinessTransactionRecord(VismaBusinessFileRecord record, ITaxCodeProvider taxCode, IVismaBusinessFileSettings settings, IVismaBusinessCurrencyResolver vismaBusinessCurrencyResolver) : base("WaVo", record)
		{
			// Only the currency resolver is checked here; the tax code provider and the settings
			// may both be null.
			_taxCode = taxCode;
			_settings = settings;
			_currencyResolver = vismaBusinessCurrencyResolver ?? throw new ArgumentNullException(nameof(vismaBusinessCurrencyResolver));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VismaBusinessTransactionRecord" /> class
		/// based on the specified ledger transaction.
		/// </summary>
		/// <param name="transaction">A specified ledger transaction.</param>
		/// <param name="debtor">Associated debtor.</param>
		/// <param name="taxCodeProvider">An object that may convert between Visma specific tax codes and general
		/// <see cref="Library.VatClass" /> values.</param>
		public VismaBusinessTransactionRecord(
			[NotNull] ILedgerTransaction transaction, IDebtor debtor, [NotNull] ITaxCodeProvider taxCodeProvider, [NotNull] IVismaBusinessCurrencyResolver vismaBusinessCurrencyResolver, ICurrencyRateProvider currencyRates,
			string webPgValueTemplate, string dstGrValueTemplate, bool? doNotWriteExchangeRate, bool writeTransactionClass) : base("WaVo")
		{
			// Checked first because every following statement reads from the transaction.
			if (transaction == null) throw new ArgumentNullException(nameof(transaction));
			_taxCode = taxCodeProvider ?? throw new ArgumentNullException(nameof(taxCodeProvider));
			_currencyResolver = vismaBusinessCurrencyResolver ?? throw new ArgumentNullException(nameof(vismaBusinessCurrencyResolver));

			// Stored directly in the field. The Debtor getter replaces it through GetDebtorFunc
			// only if it has no number.
			Debtor = debtor;
			InvoiceNumber = transaction.InvoiceNumber;
			VoucherNumber = transaction.VoucherNumber;
			// The Date setter writes both "VoDt" and "Valdt".
			Date = transaction.Date;
			DateDue = transaction.DateDue;
			// Seeds the cached voucher type, so the getter never re-derives it from the columns of
			// a row built this way.
			VoucherType = transaction.VoucherType;

			// The type code is computed from the source transaction, not from this row's columns.
			VoucherTypeCode = VismaBusinessVoucherType.Get(transaction);
			// When no text is supplied, a payment, invoice or credit note with a debtor gets a
			// translated phrase containing the debtor's name. Other vouchers fall back to the
			// transaction's name when they have a voucher number; otherwise "Txt" stays unset.
			if (transaction.Text.IsNullOrEmpty())
			{
				if (debtor != null && transaction.VoucherType == VoucherType.Payment)
				{
					Text = string.Format(Translations.PaymentFromX, debtor.Name);
				}
				else if (debtor != null && transaction.VoucherType == VoucherType.Invoice)
				{
					Text = string.Format(Translations.InvoiceToX, debtor.Name);
				}
				else if (debtor != null && transaction.VoucherType == VoucherType.CreditNote)
				{
					Text = string.Format(Translations.CreditNoteToX, debtor.Name);
				}
				else if (!string.IsNullOrEmpty(transaction.VoucherNumber))
				{
					Text = transaction.GetName();
				}
			}
			else
			{
				Text = transaction.Text;
			}
			Currency = transaction.Currency;
			// Only the magnitude is stored; the sign comes back later from which account column is
			// filled. For example, Credit 0 and Debit 250 give 250, and Credit 100 with Debit 0
			// gives 100.
			var amount = transaction.Credit > 0 ? transaction.Credit : transaction.Debit;
			UnsignedCurrencyAmount = amount;
			// A null setting is treated like false, so "Am" and "ExRt" stay unwritten only when
			// the setting is explicitly true.
			if (doNotWriteExchangeRate != true)
			{
				// Without a currency, the amount is taken as already in the default currency. With
				// one, it is converted at the transaction date, so currencyRates must not be null
				// here.
				UnsignedAmount = transaction.Currency.IsNullOrEmpty()
					? amount
					: currencyRates.Convert(amount, transaction.Currency, _currencyResolver.DefaultCurrencyCode, transaction.Date);
				// The rate is 1 without a currency. Otherwise it is looked up for the transaction
				// date, with the default currency passed before the transaction's currency.
				ExchangeRate = transaction.Currency.IsNullOrEmpty()
					? 1
					: currencyRates.GetCurrencyRate(transaction.Date, _currencyResolver.DefaultCurrencyCode, transaction.Currency);
			}
			Kid = transaction.Kid;
			// Dimensions are written only when present. During construction _settings is still
			// null, even on the third constructor's path, so the department always goes to "R1"
			// here.
			if (transaction.DepartmentCode.IsNotNullOrEmpty()) DepartmentCode = transaction.DepartmentCode;
			if (transaction.ProjectCode.IsNotNullOrEmpty()) ProjectCode = transaction.ProjectCode;

			// This throws after several columns have already been written; the partly filled
			// object is simply never returned.
			if (transaction.AccountNumber.IsNullOrEmpty())
				throw new Exception("AccountNumber must be specified");

			// For result lines, the provider supplies a tax code only when the transaction carries
			// none.
			if (transaction.LedgerType == LedgerType.Result)
			{
				var taxCode = transaction.TaxCode.IsNullOrEmpty() && _taxCode != null
					? _taxCode.Get(transaction)
					: transaction.TaxCode;
				// When transaction classes are written, each result line must have a known VAT
				// class.
				if (writeTransactionClass && transaction.VatClass == VatClass.Unknown)
				{
					throw new Exception(
						"When writeTransactionClass is activated, VAT class must be specified on all general ledger transactions");
				}

				// Gives "1" for a listed sales account with known VAT, "2" for a listed sales
				// account without it, and "0" for every other account.
				var trnCl = NorwegianAccountingStandards.AllSalesAccounts.Contains(transaction.AccountNumber) ?
					(transaction.VatClass.HasKnownVat() ? "1" : "2")
					: "0";
				// Only one side is filled. When Debit and Credit are both zero, no account column
				// is written. Debit is tested first here and Credit first in the Ledger branch;
				// the order only matters when both are positive.
				if (transaction.Debit > 0)
				{
					DebitAccountNumber = transaction.AccountNumber;
					DebitTaxCode = taxCode;
					// Class "3" is what the LedgerType getter reads back as Result.
					DebitAccountClass = "3"; // ResultAccountClass
					if (writeTransactionClass) DebitTransactionClass = trnCl;

				}
				else if (transaction.Credit > 0)
				{
					CreditAccountNumber = transaction.AccountNumber;
					CreditTaxCode = taxCode;
					CreditAccountClass = "3"; // ResultAccountClass
					if (writeTransactionClass) CreditTransactionClass = trnCl;
				}

				// Result lines carry customer "0" rather than a customer number.
				CustomerNumber = "0";
			}
			else if (transaction.LedgerType == LedgerType.Ledger)
			{
				if (transaction.Credit > 0)
				{
					CreditAccountNumber = transaction.AccountNumber;
					// Class "1" makes IsCreditNote or IsInvoice true on read-back, which sets
					// LedgerType to Ledger.
					CreditAccountClass = "1"; // LedgerAccountClass
				}
				else if (transaction.Debit > 0)
				{
					DebitAccountNumber = transaction.AccountNumber;
					DebitAccountClass = "1"; // LedgerAccountClass
				}

				// Storing the account as "Cust" lets AccountNumber return it again when the
				// settings name a collective customer ledger account.
				CustomerNumber = transaction.AccountNumber;
			}
			else
				throw new NotSupportedException("Ledger type " + transaction.LedgerType + " not supported");

			// Every "{I}" in the template is replaced by the invoice number. For example,
			// "inv-{I}" with invoice "1001" gives "inv-1001". A null invoice number removes the
			// placeholder, as String.Replace does with a null replacement.
			if ( 
				webPgValueTemplate.IsNotNullOrEmpty())
			{
				WebPg = webPgValueTemplate.Replace("{I}", transaction.InvoiceNumber);
			}
			if (dstGrValueTemplate.IsNotNullOrEmpty())
			{
				// The value is copied exactly as given, with no placeholder substitution.
				DstGr = dstGrValueTemplate;
			}

			// The contra reference is chosen in this order: an explicit property first. For a
			// credit note, the credited invoice number is used, with the invoice number as
			// fallback. Payments and reminders point at their invoice. Any other voucher type
			// leaves "AgRef" unset.
			if (transaction.Properties != null && transaction.Properties.ContainsKey("VismaBusiness.CustTr.AgRef"))
			{
				ContraEntryNumber = transaction.Properties["VismaBusiness.CustTr.AgRef"];
			}
			else if (transaction.VoucherType == VoucherType.CreditNote)
			{
				ContraEntryNumber = transaction.CreditInvoiceNumber.GetValueOrDefault(transaction.InvoiceNumber);
			}
			else if (transaction.VoucherType == VoucherType.Payment || transaction.VoucherType == VoucherType.PaymentReminder)
			{
				ContraEntryNumber = transaction.InvoiceNumber;
			}

			// Each of R3–R6 is written only when the matching property key exists, so missing keys
			// leave those columns absent.
			if (transaction.Properties?.ContainsKey("VismaBusiness.R3") == true) R3 = transaction.Properties["VismaBusiness.R3"];
			if (transaction.Properties?.ContainsKey("VismaBusiness.R4") == true) R4 = transaction.Properties["VismaBusiness.R4"];
			if (transaction.Properties?.ContainsKey("VismaBusiness.R5") == true) R5 = transaction.Properties["VismaBusiness.R5"];
			if (transaction.Properties?.ContainsKey("VismaBusiness.R6") == true) R6 = transaction.Properties["VismaBusiness.R6"];
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VismaBusinessTransactionRecord" /> class
		/// based on the specified ledger transaction.
		/// </summary>
		/// <param name="lineNumber">Line number.</param>
		/// <param name="settings">Visma settings.</param>
		/// <param name="transaction">A specified ledger transaction.</param>
		/// <param name="debtor">Associated debtor.</param>
		/// <param name="taxCodeProvider">An object that may convert between Visma specific tax codes and general
		/// <see cref="Library.VatClass" /> values.</param>
		/// <param name="vismaBusinessCurrencyResolver">Object that may resolve currencies into or out from Visma currencies.</param>
		public VismaBusinessTransactionRecord(
			int lineNumber, IVismaBusinessFileSettings settings, ILedgerTransaction transaction, IDebtor debtor, ITaxCodeProvider taxCodeProvider, IVismaBusinessCurrencyResolver vismaBusinessCurrencyResolver, ICurrencyRateProvider currencyRates,
			string webPgValueTemplate, string dstGrValueTemplate, bool writeTransactionClass)
			: this(transaction, debtor, taxCodeProvider, vismaBusinessCurrencyResolver, currencyRates,
				webPgValueTemplate, dstGrValueTemplate, settings.DoNotWriteExchangeRate, writeTransactionClass)
		{
			if (transaction == null) throw new ArgumentNullException(nameof(transaction));
			// Assigned only after the chained constructor has finished, so every column written
			// there used the null-settings defaults.
			_settings = settings;
			// Stored in the "LnNo" column.
			LineNumber = lineNumber;
		}

		/// <inheritdoc />
		public override string[] GetColumns() => new[]
		{
			"LnNo",	// 1
			"VoNo",	// 2
			"Valdt",// 3
			"VoDt",	// 4
			"Votp",	// 5
			"Txt",	// 6
			"DbAcNo",// 7
			"DbTxCd",// 8
			"DbAcCl",// 9
			"CrAcNo",// 10
			"CrTxCd",// 11
			"CrAcCl",// 12
			"VatAm",// 13
			"Cur",	// 14
			"CurAm",// 15
			_settings?.DoNotWriteExchangeRate == true ? null : "ExRt",	// 16
			_settings?.DoNotWriteExchangeRate == true ? null : "Am",	// 17
			"InvoNo",// 19
			"DueDt",// Due date
			"AgRef",// 20
			"Cid", // 23
			"Cust", // 26
			"WebPg", // 27
		}.Where(k => k != null).Union(Keys).Distinct(StringComparer.InvariantCultureIgnoreCase).ToArray();

		/// <inheritdoc />
		public int LineNumber { get { return Get<int>("LnNo"); } set { Set("LnNo", value); } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.CreditAccountClass" />
		public string CreditAccountClass { get { return this["CrAcCl"]?.Trim(' '); } set { this["CrAcCl"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.DebitAccountClass" />
		public string DebitAccountClass { get { return this["DbAcCl"]?.Trim(' '); } set { this["DbAcCl"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.CreditAccountNumber" />
		public string CreditAccountNumber
		{
			// The debtor-zero setting is passed as false when there are no settings.
			get { return GetAccountNumber("CrAcNo", _settings?.DoNotTreatDebtorZeroAsNull ?? false); }
			set { this["CrAcNo"] = value; }
		}
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.DebitAccountNumber" />
		public string DebitAccountNumber
		{
			get { return GetAccountNumber("DbAcNo", _settings?.DoNotTreatDebtorZeroAsNull ?? false); }
			set { this["DbAcNo"] = value; }
		}
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.CreditTaxCode" />
		public string CreditTaxCode { get { return this["CrTxCd"]; } set { this["CrTxCd"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.DebitTaxCode" />
		public string DebitTaxCode { get { return this["DbTxCd"]; } set { this["DbTxCd"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.CreditTransactionClass" />
		public string CreditTransactionClass { get { return this["CrTrnCl"]; } set { this["CrTrnCl"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.DebitTransactionClass" />
		public string DebitTransactionClass { get { return this["DbTrnCl"]; } set { this["DbTrnCl"] = value; } }
		/// <inheritdoc />
		public string VoucherTypeCode { get { return this["VoTp"]; } set { this["VoTp"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.VoucherType" />
		public VoucherType VoucherType { get { return _voucherType ?? (_voucherType = VismaBusinessVoucherType.Get(this)).Value; } set { _voucherType = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.DepartmentCode" />
		public string DepartmentCode { get { return this[(_settings?.DepartmentDimension).GetValueOrDefault("R1")].IfNotNullOrZero(); } set { this[(_settings?.DepartmentDimension).GetValueOrDefault("R1")] = value; } }

		/// <inheritdoc cref="IVismaBusinessTransactionRecord.ProjectName" />
		public string ProjectName => _settings?.ProjectNameField.IsNullOrEmpty() == false ? this[_settings.ProjectNameField] : null;
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.ProjectCode" />
		public string ProjectCode { get { return this["R2"].IsNullOrDefault("0", StringComparison.Ordinal) ? null : this["R2"]; } set { this["R2"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.R3" />
		public string R3 { get { return this["R3"].IfNotNullOrDefault("0"); } set { this["R3"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.R4" />
		public string R4 { get { return this["R4"].IfNotNullOrDefault("0"); } set { this["R4"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.R5" />
		public string R5 { get { return this["R5"].IfNotNullOrDefault("0"); } set { this["R5"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.R6" />
		public string R6 { get { return this["R6"].IfNotNullOrDefault("0"); } set { this["R6"] = value; } }
		/// <inheritdoc cref="IVismaBusinessTransactionRecord.CostsBearer" />
		public string CostsBearer => null;

		/// <inheritdoc />
		public string TaxCode => IsCreditRecord ? CreditTaxCode : DebitTaxCode;

		/// <inheritdoc cref="IVismaBusinessTransactionRecord.DebtorRecordByTaxCode" />
		public bool DebtorRecordByTaxCode
		{
			get
			{
				return _debtorRecordByTaxCode;
			}
			set
			{
				// Acts only on a real change. The cached debtor is dropped only when a lookup
				// function exists, so the Debtor getter can fetch it again.
				if (value != _debtorRecordByTaxCode)
				{
					_debtorRecordByTaxCode = value;
					// DebtorNumber depends on IsCreditNote and IsInvoice, which read this flag, so
					// a debtor cached under the old value could be the wrong one.
					if (GetDebtorFunc != null) _debtor = null;
				}
			}
		}

		/// <inheritdoc cref="IVismaBusinessTransactionRecord.AccountNumberNull" />
		public string AccountNumberNull => (_settings?.DoNotTreatDebtorZeroAsNull ?? false) ? null : "0";

		/// <summary>
		/// When true, specified <see cref="VismaBusinessTransactionRecord"/> is an accounts receivable credit note, otherwise it is a general
		/// ledger record or an accounts receivable invoice.<para/>
		/// This will return true for both invoice and contra entry records in accounts receivable credit notes.
		/// </summary>
		public bool IsCreditNote
		{
			get
			{
				// With the four-digit setting on, a four-digit account is always treated as
				// general ledger and never as a credit note.
				if ((_settings?.FourDigitsGeneralLedgerAccounts ?? false) && AccountNumber.Length == 4) return false;
				// A row counts as a credit note in three cases. The first is a credit class of
				// "1". The second is a credit record whose two classes are both missing or equal
				// to AccountNumberNull, which has a number and an account that fails the
				// sales-account length rule. The third applies when DebtorRecordByTaxCode is set
				// and a credit record with null classes and a number has credit tax code "0".
				// Example without settings: credit account "10023", no classes and number "55"
				// give true, because 5 > 4.
				return
					CreditAccountClass == "1" ||
					(IsCreditRecord && CreditAccountClass.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) &&
					DebitAccountClass.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) &&
					!string.IsNullOrEmpty(NumberFormatted) && IsProbablyNotASalesAccount(AccountNumber)) ||
					(DebtorRecordByTaxCode && IsCreditRecord && CreditAccountClass == null && DebitAccountClass == null && !string.IsNullOrEmpty(NumberFormatted) && CreditTaxCode == "0");
			}
		}

		/// <inheritdoc cref="IVismaBusinessTransactionRecord.IsInvoice" />
		public bool IsInvoice
		{
			get
			{
				// Uses the same four-digit short-circuit as IsCreditNote.
				if ((_settings?.FourDigitsGeneralLedgerAccounts ?? false) && AccountNumber.Length == 4) return false;
				// Mirrors IsCreditNote on the debit side: a debit class of "1", an unclassed debit
				// record with a long account and a number, or the debit tax code "0" when matching
				// by tax code.
				return
					DebitAccountClass == "1" ||
					(IsDebitRecord && CreditAccountClass.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) &&
					DebitAccountClass.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) &&
					!string.IsNullOrEmpty(NumberFormatted) && IsProbablyNotASalesAccount(AccountNumber)) ||
					(DebtorRecordByTaxCode && IsDebitRecord && CreditAccountClass == null && DebitAccountClass == null && !string.IsNullOrEmpty(NumberFormatted) && DebitTaxCode == "0");
			}
		}

		/// <summary>
		/// Returns <c>true</c> if specified account number is not probably a main ledger account.
		/// </summary>
		/// <param name="accountNumber">An account number.</param>
		/// <returns><c>true</c> if specified account number is not probably a main ledger account.</returns>
		private bool IsProbablyNotASalesAccount([NotNull] string accountNumber)
		{
			if (accountNumber == null) throw new ArgumentNullException(nameof(accountNumber));
			// With the four-digit setting, any length other than 4 counts as not a sales account.
			// Without it, only lengths above 4 do. So "3000" gives false and "10023" gives true.
			return (_settings?.FourDigitsGeneralLedgerAccounts ?? false) ? (accountNumber.Length != 4) : (accountNumber.Length > 4);
		}

		/// <inheritdoc cref="IVismaBusinessVoucherTransaction.IsCreditRecord" />
		public bool IsCreditRecord
		{
			get
			{
				// A row is a credit record if its credit account is filled. Otherwise it is one
				// only when both accounts are empty and only the credit class is filled. "Empty"
				// includes the AccountNumberNull value, which is "0" unless
				// DoNotTreatDebtorZeroAsNull is set. When both accounts are filled, this and
				// IsDebitRecord are both true, and the credit side wins in TaxCode, AccountClass
				// and Amount.
				return
					!CreditAccountNumber.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) ||
					DebitAccountNumber.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) && !CreditAccountClass.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) && DebitAccountClass.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal);
			}
		}

		/// <inheritdoc cref="IVismaBusinessVoucherTransaction.IsDebitRecord" />
		public bool IsDebitRecord
		{
			get
			{
				// Mirror of IsCreditRecord for the debit side.
				return
					!DebitAccountNumber.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) ||
					CreditAccountNumber.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) && !DebitAccountClass.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) && CreditAccountClass.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal);
			}
		}

		/// <inheritdoc />
		public LedgerType LedgerType
		{
			get
			{
				// A configured collective customer account always makes the row a customer ledger
				// line, whatever its class.
				if (_settings != null &&
					_settings.CustomerLedgerAccountNumber.IsNotNullOrEmpty() &&
					_settings.CustomerLedgerAccountNumber == AccountNumberRaw)
				{
					return LedgerType.Ledger; // Custom account number is ledger account
				}

				// A configured collective supplier account likewise makes the row a supplier
				// ledger line.
				if (_settings != null &&
					_settings.SupplierLedgerAccountNumber.IsNotNullOrEmpty() &&
					_settings.SupplierLedgerAccountNumber == AccountNumberRaw)
				{
					return LedgerType.SupplierLedger; // Custom account number is supplier ledger account
				}

				// After the configured accounts, class "1" gives Ledger and class "3" gives
				// Result. A row with no class is guessed from the invoice and credit-note tests.
				return AccountClass == "1" ? LedgerType.Ledger : AccountClass == "3" ? LedgerType.Result : IsInvoice || IsCreditNote ? LedgerType.Ledger : LedgerType.Result;
			}
		}

		/// <inheritdoc />
		public AmountClass AmountClass
		{
			get
			{
				// Tax codes "3" and "4" are classed as Sales whatever the ledger type.
				if (TaxCode == "3" || TaxCode == "4")
				{
					return AmountClass.Sales;
				}
				// Any other tax code gives Sales for customer ledger lines and NoVat for the rest.
				return LedgerType == LedgerType.Ledger ? AmountClass.Sales : AmountClass.NoVat;
			}
		}

		/// <inheritdoc />
		public decimal Credit => Amount < 0 ? -Amount : 0;
		/// <inheritdoc />
		public decimal Debit => Amount > 0 ? Amount : 0;

		/// <summary>
		/// Typically identical to the voucher number.
		/// </summary>
		public string VoucherNumber
		{
			get
			{
				// The voucher number is trimmed. A blank one falls back to the invoice number.
				var voucherNumber = this["VoNo"];
				// The invoice number can also be null, so this can return null.
				return voucherNumber.IsNotNullOrWhiteSpace() ? voucherNumber.Trim() : InvoiceNumber;
			}
			set { this["VoNo"] = value; }
		}

		/// <summary>
		/// Gets or sets the invoice number. If this is not specified, voucher number is returned.
		/// </summary>
		/// <remarks>In Visma Business, this could either be imported as a voucher number or an invoice or credit note number.</remarks>
		public string NumberFormatted
		{
			// Uses the invoice number whenever an "InvoNo" column exists, even if its value is
			// empty. The setter writes only the voucher number.
			get { return ContainsKey("InvoNo") == false ? VoucherNumber : InvoiceNumber; }
			set { VoucherNumber = value; }
		}

		/// <inheritdoc cref="IVismaBusinessTransactionRecord.AccountName" />
		public string AccountName => null;

		/// <summary>
		/// Invoice number.
		/// </summary>
		public string InvoiceNumber { get { return this["InvoNo"]; } set { this["InvoNo"] = value; } }

		/// <inheritdoc />
		public string ContraEntryNumber { get { return this["AgRef"]; } set { this["AgRef"] = value; } }

		/// <inheritdoc />
		public long Number
		{
			get
			{
				// Parsing happens once per instance. An empty number returns 0 without caching, so
				// it is checked again on the next read.
				if (!_number.HasValue && !string.IsNullOrEmpty(NumberFormatted))
				{
					try
					{
						_number = NumberFormatted.GetNumber(true);
					}
					catch (Exception exception)
					{
						// Parse failures are wrapped so the caller sees that the failure came from
						// the invoice number.
						throw new Exception("Failed to get number part of invoice number", exception);
					}
				}
				return _number ?? 0;
			}
		}

		/// <summary>
		/// Gets the debtor number. Note that the debtor number might be stored in CreditAccountNumber or DebitAccountNumber.
		/// </summary>
		public string DebtorNumber
		{
			get
			{
				// A row that passes both tests uses the credit account, and falls back to the
				// debit account when the credit one is empty.
				if (IsCreditNote && IsInvoice)
				{
					return CreditAccountNumber.GetValueOrDefault(DebitAccountNumber);
				}
				if (IsCreditNote)
				{
					return CreditAccountNumber;
				}
				if (IsInvoice)
				{
					return DebitAccountNumber;
				}
				// General ledger rows have no debtor number.
				return null;
			}
		}

		/// <inheritdoc />
		public string AccountNumber
		{
			get
			{
				// Replaces the collective account with the real customer. For example, with
				// setting "1500", credit account "1500" and Cust "10023", this returns "10023".
				if (_settings != null && _settings.CustomerLedgerAccountNumber.IsNotNullOrEmpty() && AccountNumberRaw == _settings.CustomerLedgerAccountNumber && CustomerNumber.IsNotNullOrEmpty())
				{
					return CustomerNumber; // Custom account number is ledger account
				}
				// Does the same for a configured supplier collective account, using the "Sup"
				// column.
				if (_settings != null && _settings.SupplierLedgerAccountNumber.IsNotNullOrEmpty() && AccountNumberRaw == _settings.SupplierLedgerAccountNumber && SupplierNumber.IsNotNullOrEmpty())
				{
					return SupplierNumber; // Custom account number is ledger account
				}
				// Without a matching configured account, this is the credit account when it is
				// filled, otherwise the debit account.
				return AccountNumberRaw;
			}
		}

		/// <summary>
		/// Raw value.
		/// </summary>
		private string AccountNumberRaw => !CreditAccountNumber.IsNullOrDefault(AccountNumberNull, StringComparison.Ordinal) ? CreditAccountNumber : DebitAccountNumber;

		/// <inheritdoc cref="IVismaBusinessTransactionRecord.AccountClass" />
		public string AccountClass => IsCreditRecord ? CreditAccountClass : DebitAccountClass;

		/// <inheritdoc />
		public decimal UnsignedAmount { get { return GetDecimal("Am"); } set { Set("Am", value); } }

		/// <inheritdoc />
		public decimal? UnsignedCurrencyAmount { get { return GetDecimalNullable("CurAm"); } private set { Set("CurAm", value); } }

		/// <inheritdoc />
		public decimal? Rounding => null;

		/// <inheritdoc cref="IInvoiceAuthority.Amount" />
		public decimal Amount { get { var amount = _currencyResolver.IsDefaultCurrency(Currency) ? UnsignedAmount.GetValueOrDefault(UnsignedCurrencyAmount ?? 0) : UnsignedCurrencyAmount ?? UnsignedAmount; return IsCreditRecord ? -amount : amount; } set { UnsignedAmount = Math.Abs(value); } }

		/// <inheritdoc />
		decimal? IVoucher.Remainder => null;

		/// <inheritdoc />
		public bool IsDefaultCurrency => _currencyResolver.IsDefaultCurrency(Currency);

		/// <summary>
		/// Signed amount in currency (signed).
		/// </summary>
		public decimal? CurrencyAmount { get { return IsCreditRecord ? -UnsignedCurrencyAmount : UnsignedCurrencyAmount; } set { UnsignedCurrencyAmount = value != null ? Math.Abs(value.Value) : (decimal?)null; } }

		/// <inheritdoc />
		public decimal? ExchangeRate
		{
			get
			{
				// A stored rate of zero is reported as null, the same as no rate at all.
				var exchangeRate = GetDecimalNullable("ExRt");
				return exchangeRate == 0 ? null : exchangeRate;
			}
			set { Set("ExRt", value); }
		}

		/// <summary>
		/// Func that will be called last time debtor key is requested.
		/// </summary>
		public Func<string, IDebtor> GetDebtorFunc { get; set; }

		/// <inheritdoc cref="IVoucher.Debtor" />
		public IDebtor Debtor
		{
			get
			{
				// The lookup runs only when no debtor is cached or the cached debtor has no
				// number. Its result, even null, replaces the cache, so a null result is looked up
				// again on the next read.
				if ((_debtor?.Number).IsNullOrEmpty() && GetDebtorFunc != null)
				{
					_debtor = GetDebtorFunc(DebtorNumber);
				}
				return _debtor;
			}
			// Only the constructor sets the debtor directly; everything else goes through the
			// lookup function.
			private set { _debtor = value; }
		}

		/// <summary>
		/// Read by AccountNumber when the row uses the configured customer collective account;
		/// built result lines store "0" here.
		/// </summary>
		public string CustomerNumber { get { return this["Cust"]; } set { this["Cust"] = value; } }

		/// <summary>
		/// Read by AccountNumber for supplier collective accounts; no code in this class writes it.
		/// </summary>
		public string SupplierNumber { get { return this["Sup"]; } set { this["Sup"] = value; } }

		/// <summary>
		/// Voucher date.
		/// </summary>
		public DateTime Date
		{
			get
			{
				// The date is parsed from "VoDt" once and cached. The value date is never read
				// back.
				return _date ?? (_date = GetDate("VoDt")).Value;
			}
			set
			{
				// The cache and both date columns are updated together, so reads stay in step with
				// writes.
				_date = value;
				Set("VoDt", value);
				Set("Valdt", value);
			}
		}

		/// <inheritdoc />
		public DateTime? FromDate => null;
		/// <inheritdoc />
		public DateTime? EndDate => null;

		/// <inheritdoc />
		public VatClass VatClass
		{
			get
			{
				// VAT class depends entirely on the tax code mapping, so without a provider it
				// cannot be computed.
				if (_taxCode == null)
					throw new NullReferenceException("_taxCode is null. This must be set to get VatClass.");
				// Uses the same side precedence as TaxCode: credit first, then debit.
				if (IsCreditRecord)
				{
					return _taxCode.Get(CreditTaxCode);
				}
				if (IsDebitRecord)
				{
					return _taxCode.Get(DebitTaxCode);
				}
				// When neither side has an account, the debit tax code is used unless it is empty
				// or "0", in which case the credit code is used.
				return _taxCode.Get(DebitTaxCode.IsNullOrDefault("0", StringComparison.Ordinal) ? CreditTaxCode : DebitTaxCode);
			}
			set
			{
				if (_taxCode == null)
					throw new NullReferenceException("_taxCode is null. This must be set to set VatClass.");
				// Writes to the side the row belongs to. For a row with no account, it writes to
				// whichever side already has the only filled tax code.
				if (IsCreditRecord)
				{
					CreditTaxCode = _taxCode.Get(value);
					return;
				}
				if (IsDebitRecord)
				{
					DebitTaxCode = _taxCode.Get(value);
					return;
				}
				if (!DebitTaxCode.IsNullOrDefault("0", StringComparison.Ordinal) && CreditTaxCode.IsNullOrDefault("0", StringComparison.Ordinal))
				{
					DebitTaxCode = _taxCode.Get(value);
					return;
				}
				if (!CreditTaxCode.IsNullOrDefault("0", StringComparison.Ordinal) && DebitTaxCode.IsNullOrDefault("0", StringComparison.Ordinal))
				{
					CreditTaxCode = _taxCode.Get(value);
					return;
				}
				// Reached when both tax codes are filled, or both are empty or "0", with no
				// account to choose a side.
				throw new Exception("Failed to determine where to set tax code from VAT class " + value);
			}
		}

		/// <summary>
		/// Due date.
		/// </summary>
		public DateTime? DateDue
		{
			get
			{
				// The due date is parsed once. A parse failure, including a missing column, is
				// cached as "no due date" instead of being rethrown.
				if (_hasDateDue == null)
				{
					try
					{
						_dateDue = GetDate("DueDt");
						_hasDateDue = true;
					}
					catch (Exception)
					{
						_hasDateDue = false;
					}
				}
				return _hasDateDue.Value ? _dateDue : (DateTime?)null;
			}
			set
			{
				// A null value marks the due date as absent, but null is still written to the
				// column.
				if (value != null)
				{
					_dateDue = value.Value;
					_hasDateDue = true;
				}
				else
				{
					_hasDateDue = false;
				}

				// The column is always written, so the cache and the column match.
				Set("DueDt", value);
			}
		}
		/// <summary>
		/// Null means the due date has not been read yet; false means it is known to be absent.
		/// </summary>
		private bool? _hasDateDue;
		private DateTime _dateDue;

		/// <summary>
		/// KID.
		/// </summary>
		public string Kid { get { var kid = this["CID"]; return kid?.Trim(' ').IfNotNullOrZero(); } set { this["CID"] = value; } }

		/// <inheritdoc />
		public string Text { get { return this["Txt"]; } set { this["Txt"] = value; } }

		/// <inheritdoc />
		public string Currency { get { return _currencyResolver.Get(this["Cur"]); } set { this["Cur"] = _currencyResolver.Get(value); } }

		/// <summary>
		/// Written from the "{I}" template in the builder constructor.
		/// </summary>
		public string WebPg { get { return this["WebPg"]; } set { this["WebPg"] = value; } }

		/// <summary>
		/// Holds the template value exactly as given.
		/// </summary>
		public string DstGr { get { return this["DstGr"]; } set { this["DstGr"] = value; } }

		/// <summary>
		/// Stays null until the first add, so LedgerTransactions returns null rather than an empty
		/// sequence before then.
		/// </summary>
		private List<ILedgerTransaction> _ledgerTransactions;

		/// <inheritdoc />
		public IEnumerable<ILedgerTransaction> LedgerTransactions => _ledgerTransactions;

		/// <inheritdoc />
		public void AddLedgerTransaction(ILedgerTransaction transaction)
		{
			// The list is created on the first add.
			if (_ledgerTransactions == null)
			{
				_ledgerTransactions = new List<ILedgerTransaction>();
			}
			_ledgerTransactions.Add(transaction);
		}

		/// <inheritdoc />
		public void AddLedgerTransactions(IEnumerable<ILedgerTransaction> transactions)
		{
			// Uses the same lazy creation as AddLedgerTransaction.
			if (_ledgerTransactions == null)
			{
				_ledgerTransactions = new List<ILedgerTransaction>();
			}
			// A null sequence makes AddRange throw ArgumentNullException after the list has
			// already been created.
			_ledgerTransactions.AddRange(transactions);
		}

		/// <inheritdoc />
		string IVoucher.PaymentMethodCode => null;
		/// <inheritdoc />
		string IVoucher.PaymentMethod => null;

		/// <inheritdoc />
		string IVoucher.SourceEntryId => null;
		/// <inheritdoc />
		string IVoucher.SynchronizationReference => null;

		/// <inheritdoc />
		public IAddress DeliveryAddress => null;
		/// <inheritdoc />
		public bool? CashInvoice { get; set; }

		/// <inheritdoc />
		public bool? NoMonitoring => null;
		/// <inheritdoc />
		public DateTime? DeliveryDate => null;
		/// <inheritdoc />
		public string DebtorReference => null;
		/// <inheritdoc />
		public decimal? VatAmount => null;
		/// <inheritdoc />
		public decimal? NetAmount => null;
		/// <inheritdoc />
		public string SalesPerson => null;

		/// <inheritdoc />
		public string OrderNumber => null;

		/// <inheritdoc />
		public string Department => null;
		/// <inheritdoc />
		public string LanguageCode => null;

		/// <inheritdoc />
		/// <remarks>Some file formats might send this info</remarks>
		string IVoucher.BankAccountNumber => null;

		/// <inheritdoc />
		/// <remarks>Some file formats might send this info</remarks>
		string IVoucher.CreditorBankAccountNumber => null;

		/// <inheritdoc />
		public string CreditInvoiceNumber => VoucherType == VoucherType.CreditNote ? ContraEntryNumber : null;
		/// <inheritdoc />
		public IEnumerable<IInvoiceLine> Lines => null;
		/// <inheritdoc />
		public IEnumerable<ITotalLine> Totals => null;
		/// <inheritdoc />
		public IAttachment PrintedInvoice => null;
		/// <inheritdoc />
		public IEnumerable<IAttachment> Attachments => null;
		/// <inheritdoc />
		public IEnumerable<ICashPayment> CashPayments => null;

		/// <summary>
		/// Voucher properties expose every column of the row. Ledger-transaction properties expose
		/// only a "CurrencyRate" entry built from ExchangeRate.
		/// </summary>
		IReadOnlyDictionary<string, string> IVoucher.Properties => GetDictionary();
		/// <inheritdoc />
		IReadOnlyDictionary<string, string> ILedgerTransaction.Properties => new Dictionary<string, string>().AddOrCreateIfNotNullOrEmpty("CurrencyRate", ExchangeRate.ToInvariantCultureString());
	}
}
