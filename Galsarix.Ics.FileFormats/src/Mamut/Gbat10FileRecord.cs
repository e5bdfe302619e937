/*
 * Wraps one semicolon-separated GBAT10 line as both a ledger transaction and a voucher, reading
 * and writing each field by column position through the CsvLine indexer. The first constructor
 * wraps parsed columns and rejects any line whose first column is not the GBAT10 marker. The
 * second constructor builds a fresh line for writing, with the base given 29 and ';', and puts the
 * marker in column 0. Derived values such as ledger type, amount, voucher number and customer
 * number are recomputed from the raw columns on every read, using settings fixed at construction,
 * so they follow later edits to the columns. Virtual index properties let subclasses move most
 * columns from 15 onward.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Galsarix.Ics.FileFormats.Mamut
{
    public class Gbat10FileRecord : CsvLine, ILedgerTransaction, IVoucher
    {
        /// <summary>
        /// When this stays null, ILedgerTransaction.Properties returns null rather than a
        /// dictionary, so no source-file key is attached.
        /// </summary>
        [MaybeNull]
        private readonly string _fileIdentification;
        /// <summary>
        /// Used only when parsing Balance. Balance is always written with the invariant culture, so
        /// a line read with a comma-decimal culture and then re-saved changes its decimal
        /// separator.
        /// </summary>
        public CultureInfo AmountCulture { get; set; } = CultureInfo.InvariantCulture;
        /// <summary>
        /// The first constructor keeps this default provider. The second constructor replaces it
        /// with the one it is given, which decides how VatClass maps codes.
        /// </summary>
        private readonly IMamutVatCodeProvider _vatCodeProvider = new MamutVatCodeProvider();
        private readonly bool _alwaysUseFileVoucherNumber;
        private readonly string _customerLedgerAccountNumber;
        private readonly bool _usePosting1AsDepartmentCodeAndPosting2AsProjectCode;

        public Gbat10FileRecord([MaybeNull] string fileIdentification, int number, IList<string> csv, bool alwaysUseFileVoucherNumber, string customerLedgerAccountNumber, bool usePosting1AsDepartmentCodeAndPosting2AsProjectCode)
            : base(number, csv, ';')
        {
            // The comparison is ordinal and case-sensitive, so "gbat10" is rejected. The base
            // constructor has already run by this point, and an empty csv list fails at the
            // indexer before this message can appear.
            if (csv[0] != "GBAT10")
            {
                throw new Exception("All lines should start with GBAT10");
            }

            _fileIdentification = fileIdentification;

            _alwaysUseFileVoucherNumber = alwaysUseFileVoucherNumber;
            _customerLedgerAccountNumber = customerLedgerAccountNumber;
            _usePosting1AsDepartmentCodeAndPosting2AsProjectCode = usePosting1AsDepartmentCodeAndPosting2AsProjectCode;
        }

        /// <summary>
        /// Lines built here leave _fileIdentification, _customerLedgerAccountNumber and
        /// _alwaysUseFileVoucherNumber at their defaults (null, null and false).
        /// </summary>
        public Gbat10FileRecord(int number, IMamutVatCodeProvider vatCodeProvider, bool usePosting1AsDepartmentCodeAndPosting2AsProjectCode)
            : base(number, 29, ';')
        {
            _usePosting1AsDepartmentCodeAndPosting2AsProjectCode = usePosting1AsDepartmentCodeAndPosting2AsProjectCode;

            _vatCodeProvider = vatCodeProvider;

            // Writing the marker means the line passes the first constructor's check when it is
            // read back.
            this[0] = "GBAT10";
        }

        public int FileVoucherNumber
        {
            get
            {
                // When the parse of column 1 yields null, the number reads as 0, so
                // NumberFormatted would then append "000".
                return FileVoucherNumberString.ToInt32Nullable() ?? 0;
            }
            set
            {
                FileVoucherNumberString = value.ToString("0", CultureInfo.InvariantCulture);
            }
        }

        public string FileVoucherNumberString
        {
            get
            {
                return this[1];
            }
            set
            {
                this[1] = value;
            }
        }

        /// <summary>
        /// This writes a date into the same column 1 that FileVoucherNumber parses. The voucher
        /// number then comes from that date text instead of a counter.
        /// </summary>
        public void SetFileVoucherNumber(DateTime date)
        {
            SetDate(1, date);
        }

        public DateTime Date
        {
            get => GetDate(2);
            set => SetDate(2, value);
        }

        public DateTime? FromDate => null;
        public DateTime? EndDate => null;

        public int AccountingPeriod
        {
            get => this[4].ToInt32();
            set => this[4] = value.ToString("0");
        }
        
        public int AccountingYear
        {
            get => this[5].ToInt32();
            set => this[5] = value.ToString("0");
        }

        /// <summary>
        /// The getter returns column 6 unchecked, and LedgerType compares it against fixed and
        /// configured accounts.
        /// </summary>
        public string AccountNumber
        {
            get => this[6];
            set
            {
                // An empty string is rejected with ArgumentNullException as well as null.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException(nameof(value));
                }

                this[6] = value;
            }
        }

        public int? VatCode
        {
            get => VatCodeString.ToInt32Nullable();
            // Setting null clears column 7, which VatClass then reports as NotDefined because the
            // text is no longer numeric.
            set => VatCodeString = value == null ? (string)null : ((int)value).ToString(CultureInfo.InvariantCulture); 
        }

        /// <summary>
        /// This is the raw text that VatClass checks for being a number. It is also exposed
        /// unchanged as ILedgerTransaction.TaxCode.
        /// </summary>
        private string VatCodeString
        {
            get => this[7];
            set => this[7] = value;
        }

        public decimal Balance
        {
            // NumberStyles.Any accepts signs, currency symbols, thousands separators and
            // parentheses. An empty or missing column makes decimal.Parse throw rather than return
            // zero.
            get => decimal.Parse(BalanceString, NumberStyles.Any, AmountCulture);
            // The "0.0#" format keeps one to two decimals, for example 3m gives "3.0", 12.5m gives
            // "12.5" and 1.239m gives "1.24".
            set => BalanceString = value.ToString("0.0#", CultureInfo.InvariantCulture);
        }

        public string BalanceString
        {
            get => this[8];
            // The setter is private, so outside code can change the amount only through Balance
            // and its fixed format.
            private set => this[8] = value;
        }

        public string CustomerNumber 
        {
            get
            {
                var value = this[9];
                // When column 9 is empty or "0", the number is recovered from the description
                // text. If that recovery also fails, reading the property throws, which affects
                // Debtor and the customer-ledger account number.
                if (value.IsNullOrDefault("0", StringComparison.Ordinal) && !ExtractCustomerNumberFromText(out value))
                {
                    throw new Exception("Customer number was not specified on debtor record (line " + LineNumber + ")");
                }
                return value;
            }
            set => this[9] = value;
        }
        
        public string SupplierNumber
        {
            get => this[10];
            set => this[10] = value;
        }
        
        public string CustomerName 
        { 
            get => this[11];
            set => this[11] = value; 
        }
        
        public string CustomerAddressLines 
        { 
            get => this[12];
            // The value is passed through MaxLength with a limit of 200. The zip code and city
            // below use a limit of 30.
            set => this[12] = value.MaxLength(200, false);
        }
        
        public string CustomerZipCode 
        { 
            get => this[13];
            set => this[13] = value.MaxLength(30, false);
        }
        
        public string CustomerCity 
        {
            get => this[14];
            set => this[14] = value.MaxLength(30, false);
        }

        /// <summary>
        /// This feeds Debtor.Phone. The base record has no phone column, so it stays null unless a
        /// subclass overrides it.
        /// </summary>
        protected virtual string CustomerPhone => null;

        /// <summary>
        /// The index properties are virtual so a subclass can shift these columns, and every
        /// accessor goes through the property rather than a literal.
        /// </summary>
        protected virtual int InvoiceNumberIndex => 15;
        public string InvoiceNumber
        {
            get
            {
                var value = this[InvoiceNumberIndex];
                // Both an empty column and "0" read as no invoice number. That sends
                // NumberFormatted to its later cases and makes the text-based customer lookup fail
                // its invoice check.
                return !value.IsNullOrDefault("0", StringComparison.Ordinal) ? value : null;
            }
            set => this[InvoiceNumberIndex] = value;
        }

        string ILedgerTransaction.CreditInvoiceNumber => null;

        /// <summary>
        /// The cases are tried in order: the forced file voucher number, then the invoice number,
        /// then for general-ledger lines the yyMMdd date followed by FileVoucherNumber padded to
        /// three digits. For example, number 7 appends "007" and 1234 appends "1234". Customer or
        /// supplier lines without an invoice number throw.
        /// </summary>
        public string NumberFormatted
        {
            get
            {
                if (_alwaysUseFileVoucherNumber)
                {
                    return FileVoucherNumber.ToString(CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrEmpty(InvoiceNumber))
                {
                    return InvoiceNumber;
                }

                if (LedgerType == LedgerType.GeneralLedger)
                {
                    return Date.ToString("yyMMdd", CultureInfo.InvariantCulture) + FileVoucherNumber.ToString("000", CultureInfo.InvariantCulture);
                }

                throw new Exception("Failed to get voucher number for record " + GetText());
            }
        }

        protected virtual int KidIndex => 16;

        public string Kid
        {
            get => this[KidIndex];
            set => this[KidIndex] = value;
        }

        protected virtual int DateDueIndex => 17;

        /// <summary>
        /// This is init-only, so the due date can be given only when the record is created.
        /// </summary>
        public DateTime? DateDue
        {
            get => GetDateNullable(DateDueIndex);
            init => SetDate(DateDueIndex, value);
        }

        public DateTime? DeliveryDate => null;

        public string BankAccount
        {
            get => this[19];
            set => this[19] = value;
        }

        protected virtual int GeneralLedgerDescriptionIndex => 20;

        public string GeneralLedgerDescription
        {
            get => this[GeneralLedgerDescriptionIndex];
            // The description is flattened to one line and limited to 100 characters before it is
            // stored. Text chooses between this and the customer description.
            init => this[GeneralLedgerDescriptionIndex] = value.ToSingleLine().MaxLength(100, false);
        }

        protected virtual int CustomerLedgerDescriptionIndex => 21;

        public string CustomerLedgerDescription
        {
            get => this[CustomerLedgerDescriptionIndex];
            set => this[CustomerLedgerDescriptionIndex] = value.ToSingleLine().MaxLength(100, false);
        }

        protected virtual int InterestModeIndex => 22;

        public MamutInterestMode? InterestMode
        {
            get
            {
                var value = this[InterestModeIndex].ToInt32Nullable();
                // The integer is cast without checking that it names a defined MamutInterestMode,
                // so unknown codes come through as undefined enum values.
                return value != null ? (MamutInterestMode)value.Value : (MamutInterestMode?)null;
            }
            set
            {
                if (value != null)
                {
                    this[InterestModeIndex] = ((int)value).ToString("0");
                }
                else
                {
                    this[InterestModeIndex] = null;
                }
            }
        }

        /// <summary>
        /// The constructor flag chooses the mapping. When it is true, department is Posting1
        /// (column 23) and project is Posting2 (column 24). When it is false, the two are swapped,
        /// and ProjectCode mirrors this.
        /// </summary>
        public string DepartmentCode
        {
            get => _usePosting1AsDepartmentCodeAndPosting2AsProjectCode ? Posting1 : Posting2;
            set
            {
                if (_usePosting1AsDepartmentCodeAndPosting2AsProjectCode)
                {
                    Posting1 = value;
                }
                else
                {
                    Posting2 = value;
                }
            }
        }

        public string ProjectCode
        {
            get => _usePosting1AsDepartmentCodeAndPosting2AsProjectCode ? Posting2 : Posting1;
            set
            {
                if (_usePosting1AsDepartmentCodeAndPosting2AsProjectCode)
                {
                    Posting2 = value;
                }
                else
                {
                    Posting1 = value;
                }
            }
        }

        protected virtual int Posting1Index => 23;

        public string Posting1
        {
            get => this[Posting1Index].IfNotNullOrZero();
            set => this[Posting1Index] = value;
        }

        public string ProjectName => null;
        
        public virtual string CostsBearer => (string)null;

        protected virtual int Posting2Index => 24;

        public string Posting2
        {
            get => this[Posting2Index].IfNotNullOrZero();
            set => this[Posting2Index] = value;
        }
        
        protected virtual int PaymentTermsCodeIndex => 25;
        public int? PaymentTermsCode
        {
            get => this[PaymentTermsCodeIndex].ToInt32NullableSafe().IfNotNullOrDefault(0);
            // Written as a whole number, so the getter's integer parse reads the same code back.
            init => this[PaymentTermsCodeIndex] = value == null ? (string) null : value.Value.ToString("0", CultureInfo.InvariantCulture);
        }

        protected virtual int GrossModeIndex => 26;

        public bool? GrossMode
        {
            get
            {
                // Lines with fewer than 27 columns return null here instead of indexing past their
                // end. The setter has no such guard.
                if (Length <= GrossModeIndex)
                {
                    return null;
                }
                // Only the exact upper-case "T" and "F" count. Any other text, including "t",
                // reads as null and so as net mode.
                switch (this[GrossModeIndex])
                {
                    case "T": return true;
                    case "F": return false;
                    default: return null;
                }
            }
            set
            {
                if (value != null)
                {
                    this[GrossModeIndex] = value.Value ? "T" : "F";
                }
                else
                {
                    this[GrossModeIndex] = null;
                }
            }
        }

        protected virtual int GrossAmountIndex => 27;

        public decimal? GrossAmount
        {
            get
            {
                var value = this[GrossAmountIndex];
                // Unlike Balance, this always parses with the invariant culture. With
                // NumberStyles.Any, "1,5" is read with a thousands separator and gives 15, not
                // 1.5.
                return !string.IsNullOrEmpty(value) ? decimal.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture) : (decimal?)null;
            }
            set => this[GrossAmountIndex] = value != null ? ((decimal)value).ToString("0.0#", CultureInfo.InvariantCulture) : null;
        }

        public string Currency => null;

        private bool ExtractCustomerNumberFromText(out string debtorNumber)
        {
            // The text is split on single spaces, so double spaces produce empty parts that end up
            // inside the middle name segment.
            var parts = (Text ?? "").Split(" ");
            // The text must have at least three parts. The first part is the customer number, the
            // last must be numeric and equal InvoiceNumber, and the parts between must match
            // CustomerName after trimming spaces and commas and must not be numeric. For example,
            // "1234 Demo Shop 5001" with invoice "5001" and name "Demo Shop" gives "1234".
            if (parts.Length >= 3)
            {
                debtorNumber = parts.First();
                var invoiceNumber = parts.Last();
                var nameMaybe = string.Join(" ", parts.Skip(1).Take(parts.Length - 2));
                if (!debtorNumber.IsNumber())
                {
                    return false;
                }

                if (!invoiceNumber.IsNumber() || invoiceNumber != InvoiceNumber)
                {
                    return false;
                }

                if (nameMaybe.Trim(new[] {' ', ','}) != (CustomerName ?? "").Trim(new[] { ' ', ',' }) || nameMaybe.IsNumber())
                {
                    return false;
                }

                return true;
            }
            debtorNumber = null;
            return false;
        }

        /// <summary>
        /// A new Debtor is built on every read, and only for customer-ledger lines. Building it
        /// reads CustomerNumber, which can throw.
        /// </summary>
        public IDebtor Debtor => LedgerType == LedgerType.CustomerLedger
            ? new Debtor
            {
                Number = CustomerNumber,
                Name = CustomerName,
                Address = new Address
                {
                    Address1 = CustomerAddressLines,
                    ZipCode = CustomerZipCode,
                    City = CustomerCity,
                },
                Phone = CustomerPhone
            }
            : null;

        public LedgerType LedgerType
        {
            get
            {
                // The ledger type depends on the current thread's culture: a Danish culture
                // switches to the Danish account set, so the same line can classify differently on
                // different machines or threads. A neutral culture takes the region of its specific
                // culture ("da" gives DK); the invariant culture has none and keeps the default set.
                var culture = CultureInfo.CreateSpecificCulture(Thread.CurrentThread.CurrentCulture.Name);
                var country = string.IsNullOrEmpty(culture.Name) ? null : new RegionInfo(culture.Name).TwoLetterISORegionName;
                // INFO: Debitor konto
                if (_customerLedgerAccountNumber.IsNotNullOrEmpty() && AccountNumber == _customerLedgerAccountNumber)
                    return LedgerType.CustomerLedger;
                // A configured customer account wins in every culture. Without one, "5600" is a
                // customer account under DK, while "1500", "1510" and "1511" are customer accounts
                // elsewhere. The supplier accounts ("6800" under DK, and "2400" or "2410"
                // elsewhere) apply whether or not a customer account is configured. For example,
                // "5600" under a Norwegian culture is general ledger.
                if (country == "DK")
                {
                    // Hardcoded danske konti
                    if (_customerLedgerAccountNumber.IsNullOrEmpty() && AccountNumber == "5600")
                        return LedgerType.CustomerLedger;
                    if (AccountNumber == "6800")
                        return LedgerType.SupplierLedger;
                }
                else
                {
                    // INFO: Debitor og kreditor konti
                    if (_customerLedgerAccountNumber.IsNullOrEmpty() && (AccountNumber == "1500" | AccountNumber == "1510" | AccountNumber == "1511"))
                        return LedgerType.CustomerLedger;
                    if (AccountNumber == "2400" | AccountNumber == "2410")
                        return LedgerType.SupplierLedger;
                }
                // Anything unmatched is general ledger, including "5600" or "1500" when a
                // different customer account is configured.
                return LedgerType.GeneralLedger;
            }
        }

        public VoucherType VoucherType
        {
            get
            {
                // The code comes from column 3. Codes 1, 2 and 8 map to specific types, and every
                // other value, including text that does not parse, becomes a plain Voucher.
                switch (VoucherTypeCode.ToInt32Safe())
                {
                    case 1:
                        return VoucherType.Invoice;
                    case 2:
                        return VoucherType.CreditNote;
                    case 8:
                        return VoucherType.InvoiceWithoutMonitoring;
                    default:
                        return VoucherType.Voucher;
                }
            }
        }

        /// <summary>
        /// Only customer-ledger lines use column 21. Supplier and general-ledger lines both use the
        /// general-ledger description.
        /// </summary>
        public string Text => LedgerType != LedgerType.CustomerLedger ? GeneralLedgerDescription : CustomerLedgerDescription;

        public string VoucherTypeCode
        {
            get => this[3];
            set => this[3] = value;
        }

        /// <summary>
        /// This follows the same test as Amount, so the reported class always matches the field the
        /// amount was taken from.
        /// </summary>
        public AmountClass AmountClass => GrossMode != null && GrossMode.Value ? AmountClass.GrossWithVat : AmountClass.Balance;

        protected override string DateFormat => "yyyyMMdd";

        public ILedgerTransaction[] LedgerTransactions { get; set; }
        public bool? CashInvoice { get; set; }
        string ILedgerTransaction.AccountName => null;

        public decimal Amount
        {
            get
            {
                // In gross mode the gross amount is required and Balance is ignored. Otherwise
                // Balance is used, which throws if its column is empty.
                if (GrossMode != null && GrossMode.Value)
                {
                    if (GrossAmount == null)
                    {
                        throw new Exception("GrossAmount should be set when GrossMode is true");
                    }

                    return GrossAmount.Value;
                }

                return Balance;
            }
        }

        /// <summary>
        /// The sign of Amount decides the side. For example, -250 gives Credit 250 and Debit 0, 250
        /// gives Debit 250, and zero gives 0 on both.
        /// </summary>
        public decimal Credit => Amount < 0 ? -Amount : 0m;

        public decimal Debit => Amount > 0 ? Amount : 0m;

        string ILedgerTransaction.AccountNumber
        {
            get
            {
                // Customer-ledger lines post to the customer number, which may come from the
                // description text, instead of the account column.
                var value = LedgerType == LedgerType.CustomerLedger ? CustomerNumber : AccountNumber;
                if (string.IsNullOrEmpty(value))
                {
                    throw new Exception("Account number was not set on line " + LineNumber);
                }

                return value;
            }
        }

        VatClass ILedgerTransaction.VatClass
        {
            get
            {
                if (!VatCodeString.IsNumber())
                {
                    return VatClass.NotDefined;
                }

                // Only general-ledger lines are mapped. The checks run in order, so the first
                // provider code equal to VatCode wins, and customer or supplier lines always
                // report NotDefined.
                if (LedgerType == LedgerType.GeneralLedger)
                {
                    if (VatCode == _vatCodeProvider.HighVat)
                        return VatClass.HighVat;
                    if (VatCode == _vatCodeProvider.LowVat)
                        return VatClass.LowVat;
                    if (VatCode == _vatCodeProvider.MediumVat)
                        return VatClass.MediumVat;
                    if (VatCode == _vatCodeProvider.NoVat)
                        return VatClass.NoVat;
                    if (VatCode == _vatCodeProvider.OutsideVatArea)
                        return VatClass.OutsideArea;
                    if (VatCode == _vatCodeProvider.None)
                        return VatClass.None;
                }
                return VatClass.NotDefined;
            }
        }

        string ILedgerTransaction.TaxCode => VatCodeString;
        string _voucherNumber;
        public string VoucherNumber
        {
            // An explicitly set number overrides the computed one, and setting null returns to
            // NumberFormatted.
            get => _voucherNumber ?? NumberFormatted;
            set => _voucherNumber = value;
        }

        public IEnumerable<ICashPayment> CashPayments => null;
        IReadOnlyDictionary<string, string> ILedgerTransaction.Properties
        {
            get
            {
                // A new one-entry dictionary is created on each read, so changes to a returned
                // instance are not kept.
                return _fileIdentification == null
                    ? null
                    : new Dictionary<string, string> { ["GBAT10.SourceFileIdentification"] = _fileIdentification };
            }
        }

        /// <summary>
        /// NumberFormatted is parsed as a 64-bit integer, so this needs a numeric invoice or
        /// voucher number.
        /// </summary>
        long IIntegerNumbered.Number => NumberFormatted.ToInt64();

        IEnumerable<IAttachment> IVoucher.Attachments => null;

        string IVoucher.BankAccountNumber => null;

        string IVoucher.CreditInvoiceNumber => null;

        string IVoucher.CreditorBankAccountNumber => null;

        string IVoucher.DebtorReference => null;

        IAddress IVoucher.DeliveryAddress => null;

        DateTime? IVoucher.DeliveryDate => null;

        string IVoucher.Department => null;

        string IVoucher.LanguageCode => null;

        IEnumerable<IInvoiceLine> IVoucher.Lines => null;

        decimal? IVoucher.NetAmount => null;

        bool? IVoucher.NoMonitoring => null;

        string IVoucher.PaymentMethod => null;

        /// <summary>
        /// The payment terms code is passed on as text, and it is null when the getter yields no
        /// code.
        /// </summary>
        string IVoucher.PaymentMethodCode => this.PaymentTermsCode?.ToString();

        IAttachment IVoucher.PrintedInvoice => null;

        string IVoucher.ProjectName => null;

        IReadOnlyDictionary<string, string> IVoucher.Properties => null;

        decimal? IVoucher.Remainder => null;

        decimal? IVoucher.Rounding => null;

        decimal? IVoucher.VatAmount => null;

        string IVoucher.SalesPerson => null;

        string IVoucher.SourceEntryId => null;

        string IVoucher.SynchronizationReference => null;

        /// <summary>
        /// This exposes whatever array was assigned to LedgerTransactions, which stays null unless
        /// set.
        /// </summary>
        IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions => LedgerTransactions;

        IEnumerable<ITotalLine> IVoucher.Totals => null;

        string IVoucher.OrderNumber => null;
    }
}
