/*
 * Wraps one comma-separated line of a ledger export as a voucher and a ledger transaction, mapping
 * each property to a fixed column. Many columns are shifted by the settings' Offset, which
 * TryGetOffset derives from the line's field count. A block of columns 20–29 is read or written
 * only when Offset is 10. Account columns 8 and 9 decide the sign of Amount and, with the debtor
 * number column, whether the line counts as an invoice, a credit note and a customer-ledger entry.
 * Debtor and delivery address are built lazily from their columns and cached, so later writes to
 * those columns do not change the cached objects.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Galsarix.Ics.Library.EnumerableExtensions;
using static Galsarix.Ics.Library.GenericExtensions;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Columns come in two kinds: fixed ones for transaction data, and debtor, customer and
    /// delivery columns written as a base number plus Offset. The debtor name is therefore column
    /// 22 on a 46-field line (Offset 0) and column 32 on a 56-field line (Offset 10).
    /// </summary>
    [Serializable]
    public class RubiconFileRecord : CsvLine, IVoucher, ILedgerTransaction
    {
        /// <summary>
        /// Feeds the source record's own fields back through the main constructor, reuses its
        /// settings object and copies the LedgerTransactions reference. The cached debtor and
        /// delivery address are not copied, so the copy rebuilds them from its columns on first
        /// access.
        /// </summary>
        protected RubiconFileRecord(RubiconFileRecord record)
            : this(record.LineNumber, record, record.RubiconFileReaderSettings)
        {
            LedgerTransactions = record.LedgerTransactions;
        }

        /// <summary>
        /// Column read and written by DateDue; it is protected and not readonly, so derived record
        /// types can point it at another column.
        /// </summary>
        protected int DateDueIndex = 16;

        /// <summary>
        /// en-GB gives '.' as the decimal separator for amounts, quantities and exchange values;
        /// nb-NO is only the last-resort culture for dates in ParseDate.
        /// </summary>
        private static readonly IFormatProvider English = CultureInfo.GetCultureInfo("en-GB");
        private static readonly IFormatProvider Norwegian = CultureInfo.GetCultureInfo("nb-NO");
        /// <summary>
        /// Its Offset drives most column indexes below, and its flags switch the invoice,
        /// voucher-number and account rules.
        /// </summary>
        private readonly RubiconFileReader.RubiconFileReaderSettings _settings;
        /// <summary>
        /// Cache for Debtor; stays null until a debtor is built from the columns or assigned.
        /// </summary>
        private IDebtor _debtor;
        private IAddress _deliveryAddress;

        public RubiconFileRecord(int lineNumber, IEnumerable<string> csv, RubiconFileReader.RubiconFileReaderSettings settings)
            : base(lineNumber, csv, ',', "\"")
        {
            // Null settings are rejected because nearly every property reads Offset or a flag from
            // them.
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// Creates an empty line of fieldCount fields for writing, with the Offset that matches
        /// that count; a count TryGetOffset does not list, such as 50, throws.
        /// </summary>
        public RubiconFileRecord(int lineNumber, int fieldCount)
            : base(lineNumber, fieldCount, ',', "\"")
        {
            _settings = RubiconFileReader.RubiconFileReaderSettings.Default;

            if (TryGetOffset(fieldCount, out var offset) == false)
            {
                throw new Exception($"Failed to create file record with {fieldCount} fields");
            }

            // Offset is assigned on the settings object itself, so every record holding that same
            // object sees the new value.
            _settings.Offset = offset;
        }

        /// <summary>
        /// Virtual so derived record types can return copies of their own type.
        /// </summary>
        public virtual RubiconFileRecord Clone()
        {
            return new RubiconFileRecord(this);
        }

        public RubiconFileReader.RubiconFileReaderSettings RubiconFileReaderSettings => _settings;

        /// <summary>
        /// Reading past the last field yields an empty string instead of failing, and trailing
        /// whitespace is dropped; writes still go to the base indexer. Many getters rely on this to
        /// treat absent trailing columns as empty.
        /// </summary>
        public override string this[int index] 
        {
            get
            {
                if (index >= Length)
                {
                    return string.Empty;
                }

                return base[index].TrimEnd();
            }
        }

        /// <summary>
        /// Maps a line's field count to the shift applied to its variable columns: 46 fields give
        /// 0, 48 give 1, 55 give 9, 59 give 12 and 67 give 14. An unlisted count such as 50 returns
        /// false with offset 0.
        /// </summary>
        public static bool TryGetOffset(int fieldCount, out int offset)
        {
            switch (fieldCount)
            {
                case 46: offset = 0; return true;
                case 47:
                case 48: offset = 1; return true;
                case 53: offset = 10; return true;
                case 54: offset = 10; return true;
                case 55: offset = 9; return true;
                case 56:
                case 57:
                case 58: offset = 10; return true;
                case 59: offset = 12; return true;
                case 62:
                case 66:
                case 67:
                    offset = 14; return true;
                default: offset = 0; return false;
            }
        }

        #region Record fields

        /// <summary>
        /// Transaksjonstype;4201/5870
        /// </summary>
        public int TransType
        {
            get => this[0].ToInt32();
            set => Set(0, value);
        }

        /// <summary>
        /// With InvoiceNumberFromContraEntry on and a non-zero column 15, the number is that column
        /// without leading zeros ("000991" gives "991"). Otherwise it is VoucherNumber, with "0"
        /// passed as the fallback. InvoiceNumber and the numeric Number both come from here.
        /// </summary>
        public string NumberFormatted {
            get {
                if (_settings.InvoiceNumberFromContraEntry && ContraEntryNumber != 0)
                {
                    return this[15].TrimStart('0');
                }

                return VoucherNumber.GetValueOrDefault("0");
            }
        }

        /// <summary>
        /// Mottakonto, felt 16;0/91
        /// only used as invoice number
        /// </summary>
        public int ContraEntryNumber
        {
            get => this[15].ToInt32();
            set => Set(15, value);
        }

        /// <summary>
        /// Kjededebitor;0/666887
        /// </summary>
        public int ContraEntryChainNumber
        {
            get => this[17].ToInt32();
            set => Set(17, value);
        }

        /// <summary>
        /// Kvantum;Tall med 4 desimaler
        /// </summary>
        public decimal Quantity
        {
            // Parsed with '.' as the decimal separator; a missing value reads as 0 through
            // GetValueOrDefault.
            get => this[18].ToDecimalNullable(English).GetValueOrDefault();
            set => Set(18, value);
        }


        /// <summary>
        /// Mva.-Type (Numerisk 1-9);0/1
        /// </summary>
        public int? TaxClassNumber {
            // Columns 20–29 hold this and the following extra fields only on Offset 10 lines,
            // where the debtor number has moved to column 30. On other layouts these getters
            // return null and their setters do nothing.
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[20].ToInt32Nullable();
                }
                return null;
            }
            set
            {
                if (_settings.Offset == 10)
                {
                    Set(20, value);
                }
            }
        }

        public string SalesLedgerAccount {
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[21];
                }
                return null;
            }
            set
            {
                if (_settings.Offset == 10)
                {
                    // The account is cut to 8 characters, with "0" passed as the fallback for a
                    // missing value.
                    this[21] = value.MaxLength(8).GetValueOrDefault("0");
                }
            }
        }

        public string SuppliersInvoiceNumber {
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[22];
                }
                return null;
            }
            set
            {
                if (_settings.Offset == 10)
                {
                    this[22] = value;
                }
            }
        }

        public string RemittanceProfileNumber {
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[23];
                }
                return null;
            }
            set
            {
                if (_settings.Offset == 10)
                {
                    this[23] = value;
                }
            }
        }

        public string ProductNumber {
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[24];
                }
                return null;
            }
            set
            {
                // Non-numeric product numbers are ignored, and numeric ones are rewritten through
                // int, so "007" is stored as "7".
                if (_settings.Offset == 10 && int.TryParse(value, out var v))
                {
                    Set(24, v);
                }
            }
        }

        public string EmployeeNumber
        {
            // Column 39 + Offset; the setter writes only values that parse as int and leaves the
            // column unchanged otherwise.
            get => this[39 + _settings.Offset].IfNotNullOrZero();
            set
            {
                if (int.TryParse(value, out var v))
                {
                    Set(39 + _settings.Offset, v);
                }
            }
        }

        public string EmployeeNumber2
        {
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[25].IfNotNullOrZero();
                }
                return null;
            }
            set
            {
                if (_settings.Offset == 10)
                {
                    this[25] = value;
                }
            }
        }

        public string ExtraCostUnit1Number {
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[26];
                }
                return null;
            }
            set
            {
                if (_settings.Offset == 10)
                {
                    this[26] = value;
                }
            }
        }

        public string ExtraCostUnit2Number {
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[27];
                }
                return null;
            }
            set
            {
                if (_settings.Offset == 10)
                {
                    this[27] = value;
                }
            }
        }

        public string ExtraCostUnit3Number {
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[28];
                }
                return null;
            }
            set
            {
                if (_settings.Offset == 10)
                {
                    this[28] = value;
                }
            }
        }

        public string ExtraCostUnit4Number
        {
            get
            {
                if (_settings.Offset == 10)
                {
                    return this[29];
                }

                return null;
            }
            set
            {
                if (_settings.Offset == 10)
                {
                    this[29] = value;
                }
            }
        }

        /// <summary>
        /// Null, empty or non-numeric debtor text gives 0, which IsInvoice and IsCreditNote treat
        /// as no debtor.
        /// </summary>
        private int DebtorNumberInt
        {
            get
            {
                if (!int.TryParse(DebtorNumberField, out var debtorNumberInt))
                {
                    return 0;
                }

                return debtorNumberInt;
            }
        }

        private string DebtorNumberField
        {
            get
            {
                // The debtor number sits at column 20 for Offset 0 and 1 and at 20 + Offset
                // otherwise, for example column 30 for Offset 10. Leading zeros are removed, and
                // null means the line is too short to have the column.
                var index = 20 + (_settings.Offset > 1 ? _settings.Offset : 0);

                if (index < Length)
                {
                    return this[index].TrimStart('0');
                }

                return null;
            }
        }

        public string DebtorNumber
        {
            get
            {
                // Only a built Debtor with a non-empty number yields a value, so the four-digit
                // filter inside Debtor also applies here.
                if (Debtor != null && string.IsNullOrEmpty(Debtor.Number) == false)
                {
                    return Debtor.Number;
                }

                return null;
            }
        }

        public int DebitAccount
        {
            get
            {
                // A failed parse leaves the out value at 0, so a blank column means no debit
                // account.
                int.TryParse(this[8], out var debitAccount);
                return debitAccount;
            }

            set => Set(8, value);
        }

        public int CreditAccount
        {
            get
            {
                int.TryParse(this[9], out var creditAccount);
                return creditAccount;
            }

            set => Set(9, value);
        }

        /// <summary>
        /// Rounding, Remainder, NetAmount, VatAmount, CashInvoice and AmountClass are in-memory
        /// properties, not stored in any column.
        /// </summary>
        public decimal? Rounding { get; set; }

        public decimal Amount
        {
            get
            {
                // Offset 1 and 12 layouts keep the amount in column 15, the others in 14. The text
                // is parsed with '.' decimals, negated when a credit account is present and
                // rounded half away from zero, so "123.455" with credit account 2400 reads as
                // -123.46. An empty column makes decimal.Parse throw.
                var index = _settings.Offset == 1 || _settings.Offset == 12 ? 15 : 14;

                return Math.Round(decimal.Parse(this[index], English) * (IsCreditRecord ? -1 : 1), 2, MidpointRounding.AwayFromZero);
            }

            // Only the magnitude is stored. The sign on reading comes from whether CreditAccount
            // is set, so the account columns must be set to match.
            set => Set(_settings.Offset == 1 || _settings.Offset == 12 ? 15 : 14, Math.Abs(value));
        }

        public decimal? Remainder { get; set; }

        public bool IsInvoice
        {
            get
            {
                // Three rules are tried in order. First, a debit on debtor main accounts 1500–1510
                // with a debtor number present. Then, with FourDigitsGeneralLedgerAccounts, any
                // debit account above 9999, such as 12345. Otherwise, a debit account equal to a
                // positive debtor number, for example both 10042.
                if (IsDebtorLedgerMainAccount(DebitAccount))
                {
                    if (!string.IsNullOrEmpty(DebtorNumberField?.TrimStart('0')))
                    {
                        return true;
                    }
                }

                if (_settings.FourDigitsGeneralLedgerAccounts)
                {
                    return DebitAccount > 9999;
                }

                return DebtorNumberInt > 0 && DebitAccount == DebtorNumberInt;
            }
        }

        public bool IsCreditNote
        {
            get
            {
                // Mirrors IsInvoice on the credit account, except that the last rule accepts any
                // non-zero debtor number, not only positive ones.
                if (IsDebtorLedgerMainAccount(CreditAccount))
                {
                    if (!string.IsNullOrEmpty(DebtorNumberField?.TrimStart('0')))
                    {
                        return true;
                    }
                }

                if (_settings.FourDigitsGeneralLedgerAccounts)
                {
                    return CreditAccount > 9999;
                }

                return DebtorNumberInt != 0 && CreditAccount == DebtorNumberInt;
            }
        }

        private static bool IsDebtorLedgerMainAccount(int account)
        {
            return account >= 1500 && account <= 1510;
        }

        private static bool IsFourDigits(int account)
        {
            return account >= 1000 && account <= 9999;
        }

        /// <summary>
        /// A line counts as credit or debit purely by a non-zero account column; with both set,
        /// AccountNumber and AccountNumberInt throw.
        /// </summary>
        public bool IsCreditRecord => CreditAccount != 0;

        public bool IsDebitRecord => DebitAccount != 0;

        public IDebtor Debtor {
            get
            {
                // Built once and cached. A blank debtor column, or a rejection below, returns null
                // without caching, so the check runs again on each read.
                if (_debtor == null)
                {
                    var debtorNumber = DebtorNumberField;

                    if (!string.IsNullOrEmpty(debtorNumber))
                    {
                        if (_settings.FourDigitsGeneralLedgerAccounts)
                        {
                            // With four-digit ledger accounts, a debtor is kept only when the
                            // line's account is a main account 1500–1510 other than the debtor
                            // number itself, or lies outside 1000–9999 such as 10042. An account
                            // like 3000 yields null, and AccountNumberInt throws if both account
                            // columns are set.
                            if (!(IsDebtorLedgerMainAccount(AccountNumberInt) && AccountNumberInt.ToString() != debtorNumber || !IsFourDigits(AccountNumberInt)))
                            {
                                return null;
                            }
                        }

                        // Column 27 + Offset belongs to DebtorReference and is skipped; group,
                        // e-mail and organisation number come from their own properties.
                        _debtor = new Debtor
                        {
                            Number = debtorNumber,
                            Name = this[22 + _settings.Offset],
                            Address = new Address
                            {
                                Address1 = this[23 + _settings.Offset],
                                Address2 = this[24 + _settings.Offset],
                                ZipCode = this[25 + _settings.Offset],
                                City = this[26 + _settings.Offset]
                            },
                            Phone = this[28 + _settings.Offset],
                            CustomerGroup = CustomerTypeNoString,
                            Email = CustomerEmailAddress,
                            OrganisationNumber = CustomerOrganisationNumber
                        };
                    }
                }

                return _debtor;
            }
            set
            {
                _debtor = value;

                // EnsureCapacity is called with 29 + Offset, one past the highest column written
                // below.
                EnsureCapacity(29 + _settings.Offset, true);

                // The number is written as an integer, so "00123" becomes "123" and a null from
                // ToInt32Nullable becomes "0". Group, e-mail and organisation number are not
                // written back.
                Set(20 + _settings.Offset, value.TryGet(d => d.Number).ToInt32Nullable());
                this[22 + _settings.Offset] = value.TryGet(d => d.Name);
                this[23 + _settings.Offset] = value.TryGet(d => d.Address.TryGet(a => a.Address1));
                this[24 + _settings.Offset] = value.TryGet(d => d.Address.TryGet(a => a.Address2));
                this[25 + _settings.Offset] = value.TryGet(d => d.Address.TryGet(a => a.ZipCode));
                this[26 + _settings.Offset] = value.TryGet(d => d.Address.TryGet(a => a.City));
                this[28 + _settings.Offset] = value.TryGet(d => d.Phone);
            }
        }

        public int ChainNumber {
            get => this[21 + _settings.Offset].ToInt32Nullable().GetValueOrDefault();
            set => Set(21 + _settings.Offset, value);
        }

        public IAddress DeliveryAddress {
            get
            {
                // Cached on first read even when all five columns are empty, so the getter always
                // returns an Address object.
                if (_deliveryAddress == null)
                {
                    _deliveryAddress = new Address
                    {
                        Name = this[34 + _settings.Offset],
                        Address1 = this[35 + _settings.Offset],
                        Address2 = this[36 + _settings.Offset],
                        ZipCode = this[37 + _settings.Offset],
                        City = this[38 + _settings.Offset]
                    };
                }

                return _deliveryAddress;
            }
            set
            {
                // The assigned object becomes the value returned by later reads.
                _deliveryAddress = value;

                this[34 + _settings.Offset] = value.TryGet(d => d.Name);
                this[35 + _settings.Offset] = value.TryGet(d => d.Address1);
                this[36 + _settings.Offset] = value.TryGet(d => d.Address2);
                this[37 + _settings.Offset] = value.TryGet(d => d.ZipCode);
                this[38 + _settings.Offset] = value.TryGet(d => d.City);
            }
        }

        /// <summary>
        /// Dokumentdato
        /// </summary>
        public DateTime EntryDate
        {
            get => ParseDate(this[1]);
            set => Set(1, value);
        }

        public DateTime VoucherDate
        {
            get => ParseDate(this[3]);
            set => Set(3, value);
        }

        /// <summary>
        /// UseEntryDate picks column 1 over column 3 as the voucher's date.
        /// </summary>
        public DateTime Date => _settings.UseEntryDate ? EntryDate : VoucherDate;

        public DateTime? FromDate => null;

        public DateTime? EndDate => null;

        public virtual DateTime? DateDue
        {
            // Unparsable or "0" text reads as null, and a null write stores "0", so the two
            // round-trip.
            get => GetDateNullable(DateDueIndex);
            set => Set(DateDueIndex, value);
        }

        public String DebtorReference
        {
            get => this[27 + _settings.Offset];
            set => this[27 + _settings.Offset] = value;
        }

        public string Kid {
            get
            {
                // Values shorter than 5 characters or made only of zeros, such as "0" or "00000",
                // count as no reference. A blank write stores "0", which reads back as null.
                var kid = this[19].Trim();

                if (kid.Length < 5 || kid.All(k => k == '0'))
                {
                    kid = null;
                }

                return kid;
            }
            set
            {
                if (value.IsNullOrWhiteSpace())
                {
                    this[19] = "0";
                }
                else
                {
                    this[19] = value;
                }
            }
        }

        public string SortName {
            get => this[30 + _settings.Offset];
            // Written values are cut to 50 characters.
            set => this[30 + _settings.Offset] = value.MaxLength(50);
        }

        public decimal? CreditLimit {
            get => this[33 + _settings.Offset].ToDecimalNullable();
            // A null limit is written as "0.00".
            set => Set(33 + _settings.Offset, value.GetValueOrDefault());
        }

        public string SalesPerson {
            // Reads the first employee column, falling back to the second column that exists only
            // on Offset 10 lines; writes go to the first column only.
            get => EmployeeNumber.GetValueOrDefault(EmployeeNumber2);
            set => EmployeeNumber = value;
        }

        public int? DistrictNumber {
            get => this[40 + _settings.Offset].ToInt32Nullable();
            set => Set(40 + _settings.Offset, value);
        }

        public int? TermsOfPayCustNo {
            get => this[41 + _settings.Offset].ToInt32Nullable();
            set => Set(41 + _settings.Offset, value);
        }

        public int? CustomerTypeNo {
            get => CustomerTypeNoString.ToInt32Nullable();
            set => Set(43 + _settings.Offset, value);
        }
        /// <summary>
        /// Raw text also used as the debtor's CustomerGroup.
        /// </summary>
        public string CustomerTypeNoString => this[43 + _settings.Offset];

        public int? DiscountGroupCustNo {
            get => this[44 + _settings.Offset].ToInt32Nullable();
            set => Set(44 + _settings.Offset, value);
        }

        public int? CustomerProfileNo {
            get => this[45 + _settings.Offset].ToInt32Nullable();
            set => Set(45 + _settings.Offset, value);
        }


        public string VatRegistrationNumber {
            get => this[47 + _settings.Offset];
            set
            {
                var offset = 47 + _settings.Offset;

                // Writes only when 47 + Offset does not exceed the current length.
                if (offset <= Length)
                {
                    Set(offset, value, true);
                }
            }
        }

        public string CustomerEmailAddress {
            // The first column holding a parseable e-mail address wins, so 52 + Offset is a
            // fallback for 51 + Offset. The setter writes only the first column, and only when it
            // exists.
            get => EmailAddress.TryParse(this[51 + _settings.Offset]) ?? EmailAddress.TryParse(this[52 + _settings.Offset]);
            set
            {
                var offset = 51 + _settings.Offset;

                if (offset < Length)
                {
                    this[offset] = value;
                }
            }
        }

        public string CustomerOrganisationNumber {
            get
            {
                // Text counts as an organisation number when it is at least 9 characters long,
                // with at least 9 numeric and fewer than 6 letter characters. "NO 123456789 MVA"
                // passes (9 digits, 5 letters) and is returned unchanged.
                var value = this[46 + _settings.Offset];

                if (value != null && value.Length >= 9)
                {
                    if (value.Count(c => c.IsNumber()) >= 9)
                    {
                        if (value.Count(c => c.IsLetter()) < 6)
                        {
                            return value;
                        }
                    }
                }

                return null;
            }
            set
            {
                var offset = 46 + _settings.Offset;

                if (offset < Length)
                {
                    Set(offset, value, true);
                }
            }
        }

        public string Text {
            get => this[5];
            set => this[5] = value.MaxLength(50);
        }

        public int? DepartmentCode {
            get => this[6].ToInt32NullableSafe();
            set => Set(6, value);
        }
        string IVoucher.Department => null;
        /// <summary>
        /// A department code that is 0 or missing is exposed to both interfaces as null.
        /// </summary>
        string IVoucher.DepartmentCode => DepartmentCode.GetValueOrDefault() == 0 ? null : DepartmentCode.ToString();
        string ILedgerTransaction.DepartmentCode => DepartmentCode.GetValueOrDefault() == 0 ? null : DepartmentCode.ToString();
        public string ProjectNumberString {
            get
            {
                string projectNumber = this[7];

                // Text made only of spaces, zeros and dots, such as "0.00" or "000", counts as no
                // project; anything else is returned as written.
                if (string.IsNullOrWhiteSpace(projectNumber?.Replace(" ", "").Replace("0", "").Replace(".", "")))
                {
                    return null;
                }

                return projectNumber;
            }
        }
        string IVoucher.OrderNumber => null;

        string IVoucher.ProjectCode => ProjectNumberString;

        public string ProjectName => null;

        public string CostsBearer => null;

        string ILedgerTransaction.ProjectCode => ProjectNumberString;

        public int? ProjectNumber
        {
            get => ProjectNumberString.ToInt32Nullable();
            set => Set(7, value);
        }

        public int? TaxCode
        {
            get
            {
                // Offset 12 lines keep the tax code in column 11, the others in column 10.
                var taxCode = _settings.Offset == 12 ? this[11] : this[10];

                if (string.IsNullOrEmpty(taxCode))
                {
                    return null;
                }

                return taxCode.ToInt32();
            }
            set
            {
                // Values above 9 are rejected; null passes and is written as "0".
                if (value > 9)
                {
                    throw new ArgumentOutOfRangeException("Valid values are numbers 0-9");
                }

                if (_settings.Offset == 12)
                {
                    Set(11, value);
                    return;
                }

                Set(10, value);
            }
        }

        string ILedgerTransaction.TaxCode => TaxCode?.ToString();

        public string AccountNumber
        {
            get
            {
                if (IsDebitRecord && IsCreditRecord)
                {
                    throw new InvalidOperationException("The record is both a debit and credit record");
                }

                // Unless AlwaysUseAccountNumberOnDebtorRecords is set, invoice and credit-note
                // lines with a debtor report the debtor number instead of the ledger account, for
                // example "10042" rather than "1500". All other lines report the account in use,
                // or "0" when neither column is set.
                if (_settings.AlwaysUseAccountNumberOnDebtorRecords == false)
                {
                    if (IsInvoice || IsCreditNote)
                    {
                        if (Debtor != null)
                        {
                            return Debtor.Number;
                        }
                    }
                }

                return AccountNumberInt.ToString();
            }
        }

        public string AccountName => null;

        public int AccountNumberInt
        {
            get
            {
                if (IsDebitRecord && IsCreditRecord)
                {
                    throw new InvalidOperationException("The record is both a debit and credit record");
                }

                // The credit account wins when set; with neither set, this returns 0.
                if (IsCreditRecord)
                {
                    return CreditAccount;
                }

                return DebitAccount;
            }
        }

        public IEnumerable<ILedgerTransaction> LedgerTransactions { get; set; }

        /// <summary>
        /// A prefixed voucher number such as "3000123" is used here as one integer.
        /// </summary>
        long IIntegerNumbered.Number => NumberFormatted.ToInt64();

        public decimal? NetAmount { get; set; }

        public decimal? VatAmount { get; set; }


        string IVoucher.PaymentMethodCode => null;

        string IVoucher.PaymentMethod => null;

        public IEnumerable<ICashPayment> CashPayments => null;

        IReadOnlyDictionary<string, string> IVoucher.Properties => null;
        public DateTime? DeliveryDate => null;
        public string LanguageCode => null;
        string IVoucher.BankAccountNumber => null;
        string IVoucher.CreditorBankAccountNumber => null;
        public string CreditInvoiceNumber => null;
        public bool? CashInvoice { get; set; }
        public bool? NoMonitoring => null;
        public IEnumerable<IInvoiceLine> Lines => null;
        public IEnumerable<ITotalLine> Totals => null;
        public IAttachment PrintedInvoice => null;
        public IEnumerable<IAttachment> Attachments => null;
        public IReadOnlyDictionary<string, string> Properties => null;
        public string SourceEntryId => null;
        string IVoucher.SynchronizationReference => null;
        public VatClass VatClass => VatClass.None;

        public string InvoiceNumber => NumberFormatted;

        /// <summary>
        /// Splits the signed Amount: negative amounts become a positive Credit, positive ones a
        /// Debit, and zero gives 0 for both.
        /// </summary>
        public decimal Credit => Amount <= 0 ? -Amount : 0;

        public decimal Debit => Amount <= 0 ? 0 : Amount;

        public AmountClass AmountClass { get; set; }

        public string Currency
        {
            get
            {
                // Purely numeric text is treated as no currency; written values are cut to 9
                // characters.
                var currency = this[11];

                if (int.TryParse(currency, out var _))
                {
                    // No actual currency, only the fiscal year number
                    return null;
                }

                return currency;
            }
            set => this[11] = value.MaxLength(9);
        }

        public decimal ExchangeRate {
            // Parsed strictly with '.' decimals, so an empty column throws. Writes go through
            // Set(decimal?), so a rate of 10.4567 is stored as "10.46".
            get => decimal.Parse(this[12], English);
            set => Set(12, value);
        }

        public decimal ExchangeAmount {
            get => decimal.Parse(this[13], English);
            set => Set(13, value);
        }

        public LedgerType LedgerType {
            get
            {
                // Customer only for invoice or credit-note lines that also yield a Debtor, so the
                // four-digit filter in Debtor can turn such a line back into General.
                if (IsCreditNote || IsInvoice)
                {
                    if (Debtor != null)
                    {
                        return LedgerType.Customer;
                    }
                }

                return LedgerType.General;
            }
        }

        public VoucherType? VoucherType { get; set; }
        /// <summary>
        /// Without an assigned VoucherType, the ledger view gets the enum's default value, while
        /// the voucher view below picks Receipt or Invoice by whether a Debtor exists.
        /// </summary>
        VoucherType ILedgerTransaction.VoucherType => VoucherType.GetValueOrDefault();
        VoucherType IVoucher.VoucherType
        {
            get
            {
                if (VoucherType != null)
                {
                    return VoucherType.Value;
                }

                if (Debtor == null)
                {
                    return Library.VoucherType.Receipt;
                }

                return Library.VoucherType.Invoice;
            }
        }

        public int VoucherTypeCode
        {
            get => this[4].ToInt32();
            set => Set(4, value);
        }

        /// <summary>
        /// Type code without leading zeros, so "03" gives "3"; both interfaces expose this form.
        /// </summary>
        public string VoucherTypeCodeString => this[4].TrimStart('0');

        string ILedgerTransaction.VoucherTypeCode => VoucherTypeCodeString;
        string IVoucher.VoucherTypeCode => VoucherTypeCodeString;

        public string VoucherNumber
        {
            get
            {
                var v = this[2].TrimStart('0');

                // With AddVoucherTypeCodeToVoucherNumber set, the type code is prefixed to the
                // number padded to six digits, so type "03" and number "00123" give "3000123". The
                // setter writes the integer value of what it is given.
                if (_settings.AddVoucherTypeCodeToVoucherNumber && VoucherTypeCodeString.IsNotNullOrEmpty())
                {
                    return VoucherTypeCodeString + v.PadLeft(6, '0');
                }

                return v;
            }

            set => Set(2, value.ToInt32());
        }
        #endregion

        private static DateTime ParseDate(string date)
        {
            try
            {
                // Five or six characters are read as a day, month and two-digit year, eight digits
                // as ddMMyyyy, and anything else with Norwegian culture rules. Every failure,
                // including a month out of range, surfaces as FormatException.
                if (date.Length == 6 || date.Length == 5)
                {
                    return ParseStandardDate(date);
                }

                if (date.Length == 8 && date.IsNumber())
                {
                    return date.ParseDateExact("ddMMyyyy", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                }

                return DateTime.Parse(date, Norwegian);
            }
            catch (Exception exception)
            {
                throw new FormatException($"Failed to parse '{date}' as DateTime", exception);
            }
        }

        #region Setters

        protected void Set(int index, DateTime? date)
        {
            // Dates are written as ddMMyy, so 29 February 2024 becomes "290224", and null becomes
            // "0".
            Set(index, date.HasValue ? date.Value.ToString("ddMMyy") : "0");
        }

        protected void Set(int index, int? number)
        {
            // Null is written as "0".
            Set(index, number.GetValueOrDefault().ToString());
        }

        protected void Set(int index, decimal? value)
        {
            // Two decimals in '.' format, so 1234.5 becomes "1234.50"; null is passed on as null.
            Set(index, value.HasValue ? value.Value.ToString("0.00", English) : null);
        }

        #endregion

        #region Setters & Getters

        protected DateTime? GetDateNullable(int index)
        {
            // Unparsable text gives null instead of an exception.
            if (TryParseDate(this[index], out var date))
            {
                return date;
            }

            return null;
        }

        private static bool TryParseDate(string date, out DateTime result)
        {
            try
            {
                result = ParseDate(date);
                return true;
            }
            catch (FormatException)
            {
                // ParseDate wraps every failure in FormatException, so this catch covers all of
                // them.
                result = DateTime.MinValue;
                return false;
            }
        }

        #endregion

        private static DateTime ParseStandardDate(string date)
        {
            if (date.Length != 5 && date.Length != 6)
            {
                throw new ArgumentException("Length must be either 5 or 6");
            }

            if (date.IsNumber() == false)
            {
                throw new ArgumentException("Date must have numbers only");
            }

            int day, month, year;

            // A five-digit date has a one-digit day, so "10324" is 1 March 2024, while "310324" is
            // 31 March 2024.
            if (date.Length == 5)
            {
                day = Convert.ToInt32(date.Substring(0, 1));
                month = Convert.ToInt32(date.Substring(1, 2));
                year = Convert.ToInt32(date.Substring(3, 2));
            }
            else
            {
                day = Convert.ToInt32(date.Substring(0, 2));
                month = Convert.ToInt32(date.Substring(2, 2));
                year = Convert.ToInt32(date.Substring(4, 2));
            }

            year = FixYear(year);

            // Days beyond the month's end are clamped to its last day, so "310224" becomes 29
            // February 2024. A month outside 1–12 makes the DateTime constructor throw.
            var max = new DateTime(year, month, 1).AddMonths(1).AddDays(-1).Day;

            if (day > max)
            {
                day = max;
            }

            return new DateTime(year, month, day);
        }

        private static int FixYear(int year)
        {
            // Years above 1990 pass through. Two-digit years 91–99 map to the 1900s and 0–90 to
            // the 2000s, so 95 gives 1995 and 24 gives 2024.
            if (year > 1990)
            {
                return year;
            }

            if (year > 90)
            {
                return 1900 + year;
            }

            return 2000 + year;
        }
    }
}
