/*
 * Reads and writes one fixed-width customer ledger line of 111 to 114 characters through the
 * DuettRecord field helpers, and exposes it as an IVoucher. Every field after the customer number
 * is offset by _extraDebtorNumberCharacters, the length beyond 111, so a wider customer number
 * shifts the rest of the layout. Type and Debtor are built on first read and cached. Debtor asks
 * GetDebtorFunc only on that first read, so the delegate has to be set before then.
 * LedgerTransactions keeps asking its delegate until it gets a non-null result.
 */
using System;
using System.Collections.Generic;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Duett
{
    public class DuettCustomerLedgerRecord : DuettRecord, IVoucher
    {
        #region Private fields

        /// <summary>
        /// Number of characters beyond the base length of 111. It widens the customer number field
        /// and moves every later field by the same amount. It is set once, in either constructor.
        /// </summary>
        private readonly int _extraDebtorNumberCharacters;
        /// <summary>
        /// Cache for Type. It stays null until the first read, and the setter resets it.
        /// </summary>
        private DuettCustomerLedgerRecordType _type;
        private IDebtor _debtor;
        private IEnumerable<ILedgerTransaction> _ledgerTransactions;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty record of 111 + extraDebtorNumberCharacters characters for writing. The
        /// caller picks the widening; for example, 3 gives 114 characters.
        /// </summary>
        public DuettCustomerLedgerRecord(int extraDebtorNumberCharacters)
            : base(111 + extraDebtorNumberCharacters)
        {
            _extraDebtorNumberCharacters = extraDebtorNumberCharacters;
        }

        /// <summary>
        /// Parses an existing line. The base constructor receives the record before the checks
        /// below run. The widening is then taken from the length, so a 113-character line gives 2.
        /// </summary>
        public DuettCustomerLedgerRecord(string record, int lineNumber)
            : base(record, 111, lineNumber)
        {
            if (string.IsNullOrEmpty(record))
            {
                throw new ArgumentException("Argument is null or empty", nameof(record));
            }

            if (!IsCorrectRecordLength(record.Length))
            {
                throw new Exception("Invalid record length " + record.Length);
            }

            _extraDebtorNumberCharacters = record.Length - 111;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Accepts lengths from 111 to 114 inclusive, so the widening is between 0 and 3.
        /// </summary>
        public static bool IsCorrectRecordLength(int recordLength)
        {
            return recordLength >= 111 && (recordLength <= 114);
        }

        #endregion

        #region IVoucher

        public long Number
        {
            get { return GetField(1, 6).ToInt32(); }
            set { SetField(1, 6, value.ToString(), false, FieldSizeExceededBehavior.Trim, null, true); }
        }

        public string NumberFormatted => Number.ToString();

        public int CustomerNumber
        {
            // The customer number starts at 7 and ends at 14 plus the widening. With a widening of
            // 2 it ends at 16, Type sits at 17 and Date starts at 18.
            get { return GetField(7, 14 + _extraDebtorNumberCharacters).ToInt32(); }
            set { SetField(7, 14 + _extraDebtorNumberCharacters, value.ToString(), false, FieldSizeExceededBehavior.Trim, null, true); }
        }

        public DuettCustomerLedgerRecordType Type
        {
            get
            {
                // Type takes a single position. The wrapper is built once from that position and
                // reused on later reads.
                return _type ?? (_type = new DuettCustomerLedgerRecordType(GetField(15 + _extraDebtorNumberCharacters, 15 + _extraDebtorNumberCharacters)));
            }
            set
            {
                SetField(15 + _extraDebtorNumberCharacters, 15 + _extraDebtorNumberCharacters, value?.Value);
                // Clears the cache so the next read rebuilds the wrapper from the text just
                // written.
                _type = null;
            }
        }

        public string VoucherTypeCode => Type.ToString();

        public DateTime Date
        {
            get { return GetDateTime(16 + _extraDebtorNumberCharacters); }
            set { SetDateTime(16 + _extraDebtorNumberCharacters, value); }
        }

        public DateTime? DateDue
        {
            get { return GetDateTime(24 + _extraDebtorNumberCharacters); }
            set { SetDateTime(24 + _extraDebtorNumberCharacters, value); }
        }

        /// <summary>
        /// Rounding and the other IVoucher members below that return null have no position in this
        /// record layout.
        /// </summary>
        public decimal? Rounding => null;

        public decimal Amount
        {
            get { return GetAmount(32 + _extraDebtorNumberCharacters, 43 + _extraDebtorNumberCharacters); }
            set { SetAmount(32 + _extraDebtorNumberCharacters, 43 + _extraDebtorNumberCharacters, value); }
        }

        decimal? IVoucher.Remainder => null;

        public string Kid
        {
            get { return GetField(44 + _extraDebtorNumberCharacters, 68 + _extraDebtorNumberCharacters); }
            set { SetField(44 + _extraDebtorNumberCharacters, 68 + _extraDebtorNumberCharacters, value); }
        }

        public string CustomerName
        {
            get { return GetField(69 + _extraDebtorNumberCharacters, 93 + _extraDebtorNumberCharacters); }
            set { SetField(69 + _extraDebtorNumberCharacters, 93 + _extraDebtorNumberCharacters, value, FieldSizeExceededBehavior.Trim); }
        }

        public string OrderNumber
        {
            get { return GetField(94 + _extraDebtorNumberCharacters, 99 + _extraDebtorNumberCharacters); }
            set { SetField(94 + _extraDebtorNumberCharacters, 99 + _extraDebtorNumberCharacters, value); }
        }

        public decimal ContributionMargin
        {
            get { return GetAmount(100 + _extraDebtorNumberCharacters, 111 + _extraDebtorNumberCharacters); }
            set { SetAmount(100 + _extraDebtorNumberCharacters, 111 + _extraDebtorNumberCharacters, value); }
        }

        string IVoucher.PaymentMethodCode => null;

        string IVoucher.PaymentMethod => null;

        public IDebtor Debtor
        {
            get
            {
                // Tries the delegate first. If it is missing or returns null, builds a Debtor from
                // CustomerName and CustomerNumber. The first result is kept, so later changes to
                // the name, the number or the delegate are not seen.
                if (_debtor == null)
                {
                    _debtor = GetDebtorFunc?.Invoke();

                    if (_debtor == null)
                    {
                        _debtor = new Debtor { Name = CustomerName, Number = CustomerNumber.ToString() };
                    }
                }
                return _debtor;
            }
        }

        public Func<IDebtor> GetDebtorFunc { get; set; }

        string IVoucher.Text => null;

        string IVoucher.SalesPerson => null;

        public string Department => null;

        public string DepartmentCode => null;

        public string ProjectName => null;

        public string ProjectCode => null;

        string IVoucher.LanguageCode => null;

        string IVoucher.BankAccountNumber => null;

        string IVoucher.CreditorBankAccountNumber => null;

        string IVoucher.CreditInvoiceNumber => null;

        bool? IVoucher.CashInvoice => null;

        bool? IVoucher.NoMonitoring => null;
        
        IEnumerable<IInvoiceLine> IVoucher.Lines => null;

        IEnumerable<ITotalLine> IVoucher.Totals => null;

        public IEnumerable<ILedgerTransaction> LedgerTransactions
        {
            get
            {
                // Caches the result only once a delegate returns non-null. With no delegate, or a
                // null result, this returns null and tries again on the next read.
                if (_ledgerTransactions == null && GetLedgerTransactionsFunc != null)
                {
                    _ledgerTransactions = GetLedgerTransactionsFunc();
                }

                return _ledgerTransactions;
            }
        }

        public Func<IEnumerable<ILedgerTransaction>> GetLedgerTransactionsFunc { get; set; }

        IAttachment IVoucher.PrintedInvoice => null;

        public IEnumerable<IAttachment> Attachments => null;

        public IEnumerable<ICashPayment> CashPayments => null;

        public IReadOnlyDictionary<string, string> Properties => null;

        public VoucherType VoucherType => VoucherType.CustomerLedger;

        /// <summary>
        /// The invoice number reuses the voucher number text.
        /// </summary>
        public string InvoiceNumber => NumberFormatted;

        string IVoucher.SourceEntryId => null;

        string IVoucher.SynchronizationReference => null;

        IAddress IVoucher.DeliveryAddress => null;

        string IVoucher.Currency => null;

        DateTime? IVoucher.DeliveryDate => null;

        string IVoucher.DebtorReference => null;

        decimal? IVoucher.VatAmount => null;

        decimal? IVoucher.NetAmount => null;
        
        #endregion
    }
}
