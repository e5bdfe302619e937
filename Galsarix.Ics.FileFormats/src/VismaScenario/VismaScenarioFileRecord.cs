/*
 * Turns one fixed-width text line into a voucher and a ledger transaction, and reads every field
 * at a fixed offset each time a property is accessed. A filled credit debtor field marks a credit
 * note, a filled debit debtor field marks an invoice, and a line with neither is a general-ledger
 * line. The read mode and the always-use-voucher-number flag are fixed at construction. Together
 * they decide which field gives the voucher number, the invoice number and the voucher type. Only
 * the built debtor is cached. Most IVoucher and ILedgerTransaction members have no source in the
 * line and return null.
 */
using System;
using System.Collections.Generic;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaScenario
{
    public class VismaScenarioFileRecord : RecordBase, IVoucher, INumberedFormattedAndDated, INumberedFormatted, IDated, ILedgerTransaction
    {
        /// <summary>
        /// When true, credit notes take their number from Postnummer, as invoices do, and
        /// CreditInvoiceNumber returns null.
        /// </summary>
        private readonly bool _alwaysUseVoucherNumber;
        private readonly VismaScenarioInvoiceFileReader.VismaScenarioReadMode _readMode;
        private const int INVOICE_JOURNAL_LENGTH = 433;
        private const int CASH_BOOK_LENGTH = 455;
		/// <summary>
		/// Built on first access from the record's own fields, or replaced through the Debtor
		/// setter.
		/// </summary>
		private IDebtor _debtor;

		/// <summary>
		/// Rejects null or empty input, and any length other than 433 or 455. The reader pads short
		/// lines to 433, so in practice a line fails here when it is 434 to 454 characters long or
		/// longer than 455.
		/// </summary>
		public VismaScenarioFileRecord(string record, bool alwaysUseVoucherNumber, VismaScenarioInvoiceFileReader.VismaScenarioReadMode readMode)
            : base(record)
        {
            _alwaysUseVoucherNumber = alwaysUseVoucherNumber;
            _readMode = readMode;
            if (string.IsNullOrEmpty(record))
                throw new ArgumentNullException("record");

            // Different files can differ in record length.
            // Visma has a 433 length invoice journal and a 455 length record for cash books.
            if (record.Length != INVOICE_JOURNAL_LENGTH && record.Length != CASH_BOOK_LENGTH)
                throw new ArgumentOutOfRangeException("record", string.Format("Length was {0}, expected {1} or {2}", record.Length, INVOICE_JOURNAL_LENGTH, CASH_BOOK_LENGTH));
        }

        public string DebitDebtorNumber
        {
            // Takes 12 characters at offset 43, trims them and strips leading zeros. So
            // "000000012345" becomes "12345", and an all-zero field becomes empty, which counts as
            // no debtor.
            get { return Record.Substring(43, 12).Trim().TrimStart('0'); }
        }

        public string CreditDebtorNumber
        {
            get { return Record.Substring(104, 12).Trim().TrimStart('0'); }
        }

        public bool IsCreditNote
        {
            // A line can have both debtor fields filled, in which case IsCreditNote and IsInvoice
            // are both true.
            get { return !string.IsNullOrEmpty(CreditDebtorNumber); }
        }

        public bool IsInvoice
        {
            get { return !string.IsNullOrEmpty(DebitDebtorNumber); }
        }

        public string DebtorNumber
        {
            get { return CreditDebtorNumber.GetValueOrDefault(DebitDebtorNumber); }
        }

        public string DebitAccountNumber
        {
            get { return GetField(36, 43).TrimStart('0'); }
        }

        public string CreditAccountNumber
        {
            get { return GetField(97, 104).TrimStart('0'); }
        }

        public string AccountNumber
        {
            get
            {
                // Debtor lines report their debtor number here instead of an account number.
                if (IsCreditNote || IsInvoice)
                    return DebtorNumber;
                return CreditAccountNumber.GetValueOrDefault(DebitAccountNumber);
            }
        }

        public string Name
        {
            // Zeros are stripped before whitespace is trimmed, so "  00Bob" keeps its zeros and
            // becomes "00Bob".
            get { return Record.Substring(258, 35).TrimStart('0').Trim(); }
        }

        public string Address1
        {
            get { return Record.Substring(293, 35).Trim(); }
        }

        public string Address2
        {
            get { return Record.Substring(328, 35).Trim(); }
        }

        public string Address3
        {
            get { return Record.Substring(369, 29).Trim(); }
        }

        public string ZipCode
        {
            get { return Record.Substring(398, 8).Trim(); }
        }

        /// <summary>
        /// City ends at offset 433, the end of the shorter record, and every field this class reads
        /// lies inside those 433 characters, so both record lengths work.
        /// </summary>
        public string City
        {
            get { return Record.Substring(406, 27).Trim(); }
        }

        public string Text
        {
            get { return Record.Substring(169, 20).Trim(); }
        }

        public IDebtor Debtor
        {
			get
			{
				// The debtor is built only when a debtor number exists, so general-ledger lines
				// return null unless a debtor was set. Address3 has no slot of its own and is
				// joined onto Address2 through Append.
				if (_debtor == null && !string.IsNullOrEmpty(DebtorNumber))
					_debtor = new Debtor
							  {
								  Number = DebtorNumber,
								  Name = Name.GetValueOrDefault(Text),
								  Address = new Address
											{
												Address1 = Address1,
												Address2 = Address2.Append(Address3),
												City = City,
												ZipCode = ZipCode,
												Name = Name.GetValueOrDefault(Text)
											}
							  };
				return _debtor;
			}
			// Setting null makes the next get rebuild the debtor from the record.
			set { _debtor = value; }
        }

        public string Bilagsnummer
        {
            get
            {
                return GetField(12, 19).TrimStart('0');
            }
        }

        // ReSharper disable InconsistentNaming
        public string Postnummer
        {
            get
            {
                return GetField(158, 167).TrimStart('0');
            }
        }

        public string NumberFormatted
        {
            get
            {
                // In Payments mode the voucher number is always Bilagsnummer. This branch returns
                // before the empty check, so an empty number does not throw in that mode.
                if (_readMode == VismaScenarioInvoiceFileReader.VismaScenarioReadMode.Payments)
                    return Bilagsnummer;

                string result;
                // Invoices use Postnummer. Credit notes use Bilagsnummer unless the flag is set.
                // General-ledger lines use Bilagsnummer.
                if (IsCreditNote || IsInvoice)
                    result = !_alwaysUseVoucherNumber && IsCreditNote
                            ? Bilagsnummer
                            : Postnummer;
                else
                    result = Bilagsnummer;
                // An all-zero or blank number field becomes empty after the zeros are stripped,
                // and it ends up here.
                if (string.IsNullOrEmpty(result))
                    throw new Exception("NumberFormatted can not be null or empty");
                return result;
            }
        }
        // ReSharper restore InconsistentNaming

        public string CreditInvoiceNumber
        {
            get
            {
                // This gives a value only for credit notes in InvoicesAndCreditNotes mode without
                // the flag. That is exactly the case where NumberFormatted uses Bilagsnummer and
                // leaves Postnummer unused.
                if (_readMode == VismaScenarioInvoiceFileReader.VismaScenarioReadMode.InvoicesAndCreditNotes)
                {
                    if (!_alwaysUseVoucherNumber && IsCreditNote)
                        return Postnummer;
                }
                return null;
            }
        }

        public System.DateTime Date
        {
            get
            {
                // The year is read at offset 19, the month at 23 and the day at 25. Non-digit text
                // makes int.Parse throw, and an impossible date makes the DateTime constructor
                // throw.
                return new System.DateTime(int.Parse(Record.Substring(19, 4)), int.Parse(Record.Substring(23, 2)), int.Parse(Record.Substring(25, 2)));
            }
        }

        public System.DateTime? DateDue
        {
            get
            {
                // A blank or all-zero year means there is no due date. Otherwise the month at
                // offset 31 and the day at 33 are parsed, with the same exceptions as Date.
                string dueDate = Record.Substring(27, 4).Trim().TrimStart('0');
                if (!string.IsNullOrEmpty(dueDate))
                    return new System.DateTime(int.Parse(dueDate),
                        int.Parse(Record.Substring(31, 2)),
                        int.Parse(Record.Substring(33, 2)));
                return null;
            }
        }

        public System.DateTime? DeliveryDate
        {
            get { return null; }
        }

        public decimal Amount
        {
            get
            {
                // Credit notes are negated; this check also applies when both debtor fields are
                // filled.
                if (IsCreditNote)
                    return -UnsignedAmount;
                return UnsignedAmount;
            }
        }

        private decimal UnsignedAmount
        {
          get
          {
            // The whole part is 10 characters at offset 212 and the fraction is 3 characters at
            // 222, divided by 100. So "0000001500" and "050" give 1500.50. A sum of zero or less
            // falls back to 10 characters at 189 plus 2 at 199 divided by 100, so "0000000200" and
            // "25" give 200.25.
            decimal amount = System.Convert.ToDecimal(Record.Substring(212, 10))
                                  + System.Convert.ToDecimal(Record.Substring(222, 3)) / 100;
            if (amount > 0)
              return amount;
            return System.Convert.ToDecimal(Record.Substring(189, 10)) + System.Convert.ToDecimal(Record.Substring(199, 2)) / 100;
          }
        }

        public string Currency
        {
            // Three characters at offset 225. A blank field is passed through GetValueOrDefault
            // with "NOK".
            get { return Record.Substring(225, 3).Trim().GetValueOrDefault("NOK"); }
        }

        public string Kid
        {
            get { return Record.Substring(228, 25).Trim(); }
        }

        public VoucherType VoucherType
        {
            get
            {
                // In Payments mode every record is a payment. Otherwise invoice is tested first,
                // so a line with both debtor fields filled reports Invoice.
                if (_readMode == VismaScenarioInvoiceFileReader.VismaScenarioReadMode.Payments)
                    return VoucherType.Payment;

                if (IsInvoice)
                    return VoucherType.Invoice;
                if (IsCreditNote)
                    return VoucherType.CreditNote;
                return VoucherType.Unknown;
            }
        }

        public LedgerType LedgerType
        {
            get
            {
                // The reader's Payments mode keeps only the records for which this returns Debtor.
                if (IsCreditNote || IsInvoice)
                    return LedgerType.Debtor;
                return LedgerType.General;
            }
        }

        public string InvoiceNumber
        {
            get
            {
                // Only Payments mode exposes Postnummer as the invoice number.
                if (_readMode == VismaScenarioInvoiceFileReader.VismaScenarioReadMode.Payments)
                    return this.Postnummer;
                return null;
            }
        }

        public string VoucherTypeCode { get { return null; } }
        public string ProjectCode { get { return null; } }

        /// <summary>
        /// Derived from NumberFormatted, so it throws in the same cases.
        /// </summary>
        public long Number { get { return NumberedExtensions.GetNumber(NumberFormatted, true); } }



        System.Collections.Generic.IEnumerable<IAttachment> IVoucher.Attachments
        {
            get { return null; }
        }

        public IReadOnlyDictionary<string, string> Properties
        {
            // A new dictionary is built on each call. It maps this class's name to the raw record
            // line.
            get { return new Dictionary<string, string> {{typeof(VismaScenarioFileRecord).Name, Record}}; }
        }

        IEnumerable<ICashPayment> IVoucher.CashPayments
        {
            get { return null; }
        }

        string IVoucher.BankAccountNumber
        {
            get { return null; }
        }

        string IVoucher.CreditorBankAccountNumber
        {
            get { return null; }
        }

        bool? IVoucher.CashInvoice
        {
            get { return null; }
        }

        string IVoucher.DebtorReference
        {
            get { return null; }
        }

        string IVoucher.OrderNumber
        {
            get { return null; }
        }

        IAddress IVoucher.DeliveryAddress
        {
            get { return null; }
        }

        System.DateTime? IVoucher.DeliveryDate
        {
            get { return null; }
        }

        string IVoucher.Department
        {
            get { return null; }
        }

        string IVoucher.DepartmentCode
        {
            get { return null; }
        }

        string IVoucher.ProjectName
        {
            get { return null; }
        }

        string IVoucher.ProjectCode
        {
            get { return null; }
        }

        string IVoucher.LanguageCode
        {
            get { return null; }
        }


        string IVoucher.SalesPerson
        {
            get { return null; }
        }

        string IVoucher.SourceEntryId
        {
            get { return null; }
        }

        string IVoucher.SynchronizationReference
        {
            get { return null; }
        }

        IEnumerable<ITotalLine> IVoucher.Totals
        {
			get { return null; }
        }

        string IVoucher.PaymentMethod
        {
            get { return null; }
        }

        IEnumerable<IInvoiceLine> IVoucher.Lines
        {
			get { return null; }
        }

        decimal? IVoucher.NetAmount
        {
            get { return null; }
        }

        decimal? IVoucher.VatAmount
        {
            get { return null; }
        }

        decimal? IVoucher.Remainder
        {
            get { return null; }
        }

        decimal? IVoucher.Rounding
        {
            get { return null; }
        }

        bool? IVoucher.NoMonitoring
        {
            get { return null; }
        }

        string IVoucher.PaymentMethodCode
        {
            get { return null; }
        }

        IAttachment IVoucher.PrintedInvoice
        {
            get { return null; }
        }

        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions
        {
            get { return null; }
        }

        string ILedgerTransaction.AccountName
        {
            get { return null; }
        }

        Library.AmountClass ILedgerTransaction.AmountClass
        {
            get { return AmountClass.Principal; }
        }


        decimal ILedgerTransaction.Credit
        {
            get
            {
                // For debtor lines the side follows the sign of Amount. A credit note with an
                // unsigned amount of 100 has Amount -100, which gives Credit 100 and Debit 0.
                if (IsCreditNote || IsInvoice)
                {
                    if (Amount < 0)
                        return -Amount;
                    return 0;
                }
                // A general-ledger line puts the whole unsigned amount on credit when a credit
                // account is present, even if a debit account is also filled.
                return string.IsNullOrEmpty(CreditAccountNumber) ? 0 : UnsignedAmount;
            }
        }

        decimal ILedgerTransaction.Debit
        {
            get
            {
                if (IsCreditNote || IsInvoice)
                {
                    if (Amount > 0)
                        return Amount;
                    return 0;
                }
                // Mirrors Credit, so each general-ledger line has exactly one side non-zero unless
                // the amount is zero.
                return string.IsNullOrEmpty(CreditAccountNumber) ? UnsignedAmount : 0;
            }
        }

        string ILedgerTransaction.DepartmentCode
        {
            get { return null; }
        }

        string ILedgerTransaction.VoucherNumber
        {
            // Uses NumberFormatted, so it throws when that does.
            get { return NumberFormatted; }
        }

        string ILedgerTransaction.TaxCode
        {
            get { return null; }
        }

        Library.VatClass ILedgerTransaction.VatClass
        {
            get { return VatClass.NoVatLine; }
        }

        System.DateTime? ILedgerTransaction.FromDate
        {
            get { return null; }
        }

        System.DateTime? ILedgerTransaction.EndDate
        {
            get { return null; }
        }

        string ILedgerTransaction.ProjectName
        {
            get { return null; }
        }

        string ILedgerTransaction.CostsBearer
        {
            get { return null; }
        }
    }
}
