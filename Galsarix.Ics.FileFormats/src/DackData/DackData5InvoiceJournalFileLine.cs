using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.DackData
{
    /// <summary>
    /// Represents a line in the Invoice file of the DackData 5 file format.
    /// </summary>
    /// <seealso cref="CsvLine" />
    public class DackData5InvoiceJournalFileLine : CsvLine, ILedgerTransaction
    {
        /// <summary>
        /// An account equal to this value marks a line as the customer-ledger side; see
        /// IsCustomerLedgerTransaction.
        /// </summary>
        private readonly string _customerLedgerAccountNumber;
        /// <summary>
        /// Index 9 is the last column; it is set to empty so every line carries all ten fields.
        /// </summary>
        private const int ColumnCount = 10;

        private static NumberFormatInfo NumberFormat
        {
            get
            {
                // Decimal comma, no thousands separator and two decimals, e.g. -1234.5 is written
                // as "-1234,50".
                return new NumberFormatInfo() { NumberGroupSeparator = "", NumberDecimalDigits = 2, NegativeSign = "-", NumberDecimalSeparator = ",", CurrencyDecimalSeparator = ",", CurrencyDecimalDigits = 2 };
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DackData5InvoiceJournalFileLine" /> class.
        /// </summary>
        /// <param name="number">The line number.</param>
        /// <param name="line">The line to read.</param>
        /// <param name="customerLedgerAccountNumber">The customer ledger account number.</param>
        public DackData5InvoiceJournalFileLine(int number, string line, string customerLedgerAccountNumber)
            : base(number, line, ";")
        {
            // A null or empty ledger account falls back to "1500"; both constructors must use the
            // same fallback so read and written lines classify alike.
            _customerLedgerAccountNumber = customerLedgerAccountNumber.GetValueOrDefault("1500");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DackData5InvoiceJournalFileLine" /> class.
        /// </summary>
        /// <param name="number">The line number.</param>
        /// <param name="ledgerType">Type of the ledger.</param>
        /// <param name="accountNumber">The account number (debit).</param>
        /// <param name="voucherNumber">The document code.</param>
        /// <param name="invoiceNumber">The document reference.</param>
        /// <param name="amount">The amount.</param>
        /// <param name="kid">The KID.</param>
        /// <param name="date">The date.</param>
        /// <param name="dueDate">The due date.</param>
        /// <param name="customerLedgerAccountNumber">The customer ledger account number.</param>
        /// <param name="customerNumber">The customer number (ledger account).</param>
        /// <param name="costCenter">The cost center (department code).</param>
        public DackData5InvoiceJournalFileLine(int number, LedgerType ledgerType, string accountNumber, string voucherNumber, string invoiceNumber, decimal amount, string kid, DateTime date, DateTime? dueDate, string customerLedgerAccountNumber, string customerNumber, string costCenter)
            : base(number, ColumnCount, ';')
        {
            _customerLedgerAccountNumber = customerLedgerAccountNumber.GetValueOrDefault("1500");
            JournalNumber = voucherNumber;
            // On the debtor line the customer number comes from the account number itself, and the
            // account column gets the customer ledger account. Other lines keep their own account
            // and carry the voucher's customer number.
            if (ledgerType == LedgerType.Debtor)
            {
                CustomerNumber = accountNumber;
                Account = _customerLedgerAccountNumber;
            }
            else
            {
                CustomerNumber = customerNumber;
                Account = accountNumber;
            }

            InvoiceNumber = invoiceNumber;
            Amount = amount;
            Kid = kid;

            InvoiceDate = date;
            DueDate = dueDate;
            CostCenter = costCenter;
            this[9] = string.Empty;
        }

        /// <summary>
        /// Gets or sets the journal number.
        /// </summary>
        public string JournalNumber
        {
            get
            {
                return this[0];
            }

            set
            {
                // Text fields are cut to 13 characters, so longer numbers are truncated and may
                // collide, with no error raised.
                this[0] = value.MaxLength(13);
            }
        }

        /// <summary>
        /// Gets or sets the customer number.
        /// </summary>
        public string CustomerNumber
        {
            get
            {
                return this[1];
            }

            set
            {
                this[1] = value.MaxLength(13);
            }
        }

        /// <summary>
        /// Gets or sets the invoice number.
        /// </summary>
        public string InvoiceNumber
        {
            get
            {
                return this[2];
            }

            set
            {
                this[2] = value.MaxLength(13);
            }
        }

        /// <summary>
        /// Gets or sets the invoice date.
        /// </summary>
        /// <exception cref="FormatException"> is not in a valid format.</exception>
        /// <exception cref="ArgumentOutOfRangeException"> is not in a range bounded by the <see cref="System.DateTime.MinValue"/> and <see cref="System.DateTime.MaxValue"/> values.</exception>
        public DateTime InvoiceDate
        {
            get
            {
                // Throws if the column is empty or not in "yyyy-MM-dd"; DueDate uses a try-parse
                // instead and gives null.
                return this[3].ParseDateExact("yyyy-MM-dd");
            }

            set
            {
                this[3] = value.ToInvariantCultureString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Gets or sets the due date.
        /// </summary>
        public DateTime? DueDate
        {
            get
            {
                return this[4].TryParseDateExact("yyyy-MM-dd");
            }

            set
            {
                // A missing due date leaves the column empty.
                this[4] = value.HasValue ? value.GetValueOrDefault().ToInvariantCultureString("yyyy-MM-dd") : null;
            }
        }

        /// <summary>
        /// Gets or sets the KID.
        /// </summary>
        public string Kid
        {
            get
            {
                return this[5];
            }

            set
            {
                this[5] = value;
            }
        }

        /// <summary>
        /// Gets or sets the account number (debit).
        /// </summary>
        public string Account
        {
            get
            {
                return this[6];
            }

            set
            {
                this[6] = value;
            }
        }

        /// <summary>
        /// Gets or sets the cost center.
        /// </summary>
        public string CostCenter
        {
            get
            {
                return this[7];
            }

            set
            {
                this[7] = value.MaxLength(13);
            }
        }

        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <exception cref="OverflowException">
        /// If the string's value is less than <see cref="decimal.MinValue"/> .Or- If the string's value is greater than <see cref="decimal.MaxValue"/> .Or- If the string's value is greater than the range of the two-decimal architecture.
        /// </exception>
        public decimal Amount
        {
            get
            {
                return this[8].ToDecimal(NumberFormat);
            }

            set
            {
                // Kept to 15 characters including sign and comma; a larger value is cut off and no
                // longer matches the amount.
                this[8] = value.ToString("0.00", NumberFormat).MaxLength(15);
            }
        }

        /// <summary>
        /// Plain string comparison; when the account is the customer ledger account,
        /// ILedgerTransaction reports the customer number as the account, with a Debtor ledger
        /// type.
        /// </summary>
        public bool IsCustomerLedgerTransaction => Account == _customerLedgerAccountNumber;

        string ILedgerTransaction.VoucherNumber => JournalNumber;

        string ILedgerTransaction.AccountNumber => IsCustomerLedgerTransaction ? CustomerNumber : Account;

        string ILedgerTransaction.AccountName => null;

        string ILedgerTransaction.Text => null;

        /// <summary>
        /// A negative amount is reported as a credit of its absolute value, and a non-negative one
        /// as a debit, so for each line one of the two is always zero.
        /// </summary>
        decimal ILedgerTransaction.Credit => Amount < 0 ? Math.Abs(Amount) : 0;

        decimal ILedgerTransaction.Debit => (Amount < 0 ? 0 : Amount);

        string ILedgerTransaction.Currency => null;

        string ILedgerTransaction.CreditInvoiceNumber => null;

        IDebtor ILedgerTransaction.Debtor => IsCustomerLedgerTransaction ? new Debtor() { Number = CustomerNumber } : null;

        LedgerType ILedgerTransaction.LedgerType => IsCustomerLedgerTransaction ? LedgerType.Debtor : LedgerType.Ledger;

        AmountClass ILedgerTransaction.AmountClass => AmountClass.None;

        DateTime ILedgerTransaction.Date => InvoiceDate;

        DateTime? ILedgerTransaction.FromDate => null;

        DateTime? ILedgerTransaction.EndDate => null;

        DateTime? ILedgerTransaction.DateDue => DueDate;

        DateTime? ILedgerTransaction.DeliveryDate => null;

        VatClass ILedgerTransaction.VatClass => VatClass.None;

        string ILedgerTransaction.TaxCode => null;

        VoucherType ILedgerTransaction.VoucherType => VoucherType.None;

        string ILedgerTransaction.VoucherTypeCode => null;

        string ILedgerTransaction.DepartmentCode => null;

        string ILedgerTransaction.ProjectCode => null;

        string ILedgerTransaction.ProjectName => null;

        string ILedgerTransaction.CostsBearer => null;

        IReadOnlyDictionary<string, string> ILedgerTransaction.Properties => null;
    }
}
