/*
 * Reads and writes one fixed-width text line of 867 columns, where each property addresses its
 * field by an inclusive start and end column counted from 1. Several fields depend on others:
 * VatRate only works on Vat records, and Debit and Credit share one amount field with a sign
 * column. Kid and IncomingInvoiceNumber share columns 111-122, and the value of InvoiceType
 * selects which of them is read or written. So Type and InvoiceType must be set before the fields
 * that depend on them. AsLedgerTransaction turns a parsed record and its attached Debtor into a
 * LedgerTransaction.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.VismaContracting
{
    public class VismaContractingStandardRecord : RecordBase
    {
        /// <summary>
        /// Creates a blank record sized to 867 columns, the last column that UnusedSpace reaches.
        /// For example, BatchNumber spans columns 1-12, which matches its StringLength of 12.
        /// </summary>
        public VismaContractingStandardRecord()
            : base(867)
        {
        }

        public VismaContractingStandardRecord(string record)
            : base(record)
        {
        }

        /// <summary>
        /// Not stored in the text line. AsLedgerTransaction uses its address country for the VAT
        /// lookup and converts it to the transaction's debtor.
        /// </summary>
        public IDebtor Debtor { get; set; }

        [StringLength(12)]
        public string BatchNumber
        {
            get => GetField(1, 12);
            set => SetField(1, 12, value);
        }

        [StringLength(8)]
        public string ClientNumber
        {
            get => GetField(13, 20);
            set => SetField(13, 20, value);
        }

        [Required]
        [Range(1, 9999999)]
        public long VoucherNumber
        {
            // The seven columns 21-27 hold at most 9999999, the upper bound of the Range
            // attribute.
            get => GetField(21, 27).ToInt64();
            set => SetField(21, 27, value.ToString(CultureInfo.InvariantCulture));
        }

        public VismaContractingStandardRecordType Type
        {
            // Enum.Parse accepts the digit, so "9" reads as Invoice. A blank or non-numeric column
            // throws, while an undefined digit such as "5" parses without error.
            get => (VismaContractingStandardRecordType)Enum.Parse(typeof(VismaContractingStandardRecordType), TypeString);
            set => SetField(28, 28, ((int)value).ToString(CultureInfo.InvariantCulture));
        }

        public string TypeString => GetField(28, 28);

        public int? AccountNumber
        {
            get => GetField(29, 33).ToInt32NullableSafe();
            // ToString on a null int? gives an empty string, so setting null blanks the field, and
            // the same holds for the other nullable int setters.
            set => SetField(29, 33, value.ToString());
        }

        public int? Department
        {
            get => GetField(34, 36).ToInt32NullableSafe();
            set => SetField(34, 36, value.ToString());
        }

        public int? Facility
        {
            get => GetField(37, 43).ToInt32NullableSafe();
            set => SetField(37, 43, value.ToString());
        }

        public int? PhaseOrPoint
        {
            get => GetField(44, 48).ToInt32NullableSafe();
            set => SetField(44, 48, value.ToString());
        }

        public string Kb1
        {
            get => GetField(49, 56);
            set => SetField(49, 56, value);
        }

        public VismaContractingVatPostingCode VatPostingCode
        {
            // Parsed from the single digit in column 57, so "2" reads as PostAmountInclusiveVat.
            get => (VismaContractingVatPostingCode)Enum.Parse(typeof(VismaContractingVatPostingCode), GetField(57, 57));
            set => SetField(57, 57, ((int)value).ToString(CultureInfo.InvariantCulture));
        }

        public decimal? VatRate
        {
            // Reads a rate only on Vat records; on any other type this returns null whatever
            // column 58-61 holds. The field is in hundredths, so "2500" reads as 25.00 (percent).
            get => Type == VismaContractingStandardRecordType.Vat ? GetField(58, 61).ToDecimalNullable(CultureInfo.InvariantCulture) / 100 : null;
            set
            {
                const int multiplier = 100;
                // Type must already be Vat, or the setter throws. The rate is stored in hundredths
                // and truncated by the int cast, so 12.345 is written as 1234.
                if (Type == VismaContractingStandardRecordType.Vat)
                {
                    SetField(58, 61, ((int?)(value * multiplier))?.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    throw new Exception("Vat must be the type of this record if you want to set the VatRate");
                }
            }
        }

        [StringLength(3, MinimumLength = 3)]
        public string CurrencyCode
        {
            get => GetField(62, 64);
            set => SetField(62, 64, value);
        }

        public decimal? Credit
        {
            get
            {
                const int divisor = 100;
                // Credit and Debit share columns 65-79, and column 80 holds the sign, so at most
                // one of them is non-null. For example, "-" with "000000000012345" reads as a
                // Credit of 123.45 and a null Debit.
                return GetField(80, 80) == "-" ? (decimal?)GetField(65, 79).ToDecimalNullable() / divisor : null;
            }
            set
            {
                const int multiplier = 100;
                // Setting either amount overwrites the sign and the shared field, which replaces
                // the other amount. The sign is written even when value is null, and the cast
                // truncates any amount below a hundredth.
                SetField(80, 80, "-");
                SetField(65, 79, ((int?)(value * multiplier))?.ToString(CultureInfo.InvariantCulture));
            }
        }

        public decimal? Debit
        {
            get
            {
                const int divisor = 100;
                return GetField(80, 80) == "+" ? (decimal?)GetField(65, 79).ToDecimalNullable() / divisor : null;
            }
            set
            {
                const int multiplier = 100;
                SetField(80, 80, "+");
                SetField(65, 79, ((int?)(value * multiplier))?.ToString(CultureInfo.InvariantCulture));
            }
        }

        public decimal GetAmount()
        {
            // Gives a signed amount where debit is positive, so a Credit of 123.45 gives -123.45,
            // and a record with no sign gives 0.
            return Debit.GetValueOrDefault() - Credit.GetValueOrDefault();
        }

        public DateTime? Date
        {
            get => GetField(81, 88).ParseDateExactNullable("yyyyMMdd", CultureInfo.InvariantCulture);
            set => SetField(81, 88, value?.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        }

        [Range(1970, 2999)]
        public int? FiscalYear
        {
            get => GetField(89, 92).ToInt32NullableSafe();
            set => SetField(89, 92, value.ToString());
        }

        [Range(1, 12)]
        public int? FiscalMonth
        {
            get => GetField(93, 94).ToInt32NullableSafe();
            // Pads to two digits, so 3 is written as "03". A null month pads the empty string and
            // is written as "00".
            set => SetField(93, 94, value.ToString().PadLeft(2, '0'));
        }

        public int InvoiceTypeInt
        {
            get => GetInt32(95, 95);
            set => SetInt32(95, 95, value);
        }

        public VismaContractingRecordInvoiceType InvoiceType
        {
            // CreditInvoiceNumber, Kid and IncomingInvoiceNumber all branch on this value, so it
            // must be set before them.
            get => (VismaContractingRecordInvoiceType)Enum.Parse(typeof(VismaContractingRecordInvoiceType), InvoiceTypeInt.ToString());
            set => InvoiceTypeInt = (int)value;
        }

        public long? CreditInvoiceNumber
        {
            get => InvoiceType == VismaContractingRecordInvoiceType.OutgoingCreditNote ? GetField(96, 102).ToInt64NullableSafe() : null;
            // For any other invoice type, the setter blanks the field instead of throwing, unlike
            // Kid and IncomingInvoiceNumber.
            set => SetField(96, 102, InvoiceType == VismaContractingRecordInvoiceType.OutgoingCreditNote ? value.ToString() : "");
        }

        public DateTime? DueDate
        {
            // An all-zero field "00000000" reads as null instead of being parsed.
            get => GetField(103, 110).IfNotNullOrDefault("00000000")?.ParseDateExactNullable("yyyyMMdd", CultureInfo.InvariantCulture);
            set => SetField(103, 110, value?.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        }

        public string Kid
        {
            // Columns 111-122 are shared with IncomingInvoiceNumber, so this reads as null for
            // every invoice type other than OutgoingInvoice.
            get => InvoiceType == VismaContractingRecordInvoiceType.OutgoingInvoice ? GetField(111, 122) : null;
            set
            {
                if (InvoiceType == VismaContractingRecordInvoiceType.OutgoingInvoice)
                {
                    SetField(111, 122, value);
                }
                else
                {
                    throw new Exception("KID cannot be set because InvoiceType is not OutgoingInvoice");
                }
            }
        }

        public string IncomingInvoiceNumber
        {
            get => InvoiceType == VismaContractingRecordInvoiceType.IncomingInvoice ? GetField(111, 122) : null;
            set
            {
                if (InvoiceType == VismaContractingRecordInvoiceType.IncomingInvoice)
                {
                    SetField(111, 122, value);
                }
                else
                {
                    throw new Exception("Incoming Invoice Number cannot be set because InvoiceType is not IncomingInvoice");
                }
            }
        }

        public string Kid2
        {
            get => GetField(123, 147);
            set => SetField(123, 147, value);
        }

        public int? OrderNumber
        {
            get => GetField(148, 154).ToInt32NullableSafe();
            set => SetField(148, 154, value.ToString());
        }

        /// <summary>
        /// Returns the remaining columns 155-867 as they stand, and no property writes to them.
        /// </summary>
        public string UnusedSpace => GetField(155, 867);

        public LedgerTransaction AsLedgerTransaction()
        {
            // VatRate is already a percentage, so dividing by 100 gives a fraction, for example
            // 25.00 becomes 0.25. A missing rate counts as 0, a missing date uses today, and a
            // missing debtor country uses NO.
            var vatRate = VatRateMapping.GetVatRate((this.VatRate ?? decimal.Zero) / 100, this.Date ?? DateTime.Today, Debtor?.Address?.CountryCode ?? "NO");

            // Throws when Date is null. LedgerType is AppliedDebt only for Invoice records.
            // TaxCode takes the enum member name, such as "PostEu", not its digit. AmountClass is
            // TaxAmount for Vat records and otherwise follows the posting code: NetPrice,
            // AcceptedVat or NotDefined.
            return new LedgerTransaction
            {
                Date = this.Date ?? throw new Exception($"{nameof(Date)} can't be null. Vocuher #{VoucherNumber}"),
                DateDue = this.DueDate,
                VoucherNumber = VoucherNumber.ToString(CultureInfo.InvariantCulture),
                Debit = Debit ?? decimal.Zero,
                Debtor = Debtor.AsDebtor(),
                Credit = Credit ?? decimal.Zero,
                AccountNumber = AccountNumber?.ToString(CultureInfo.InvariantCulture),
                Currency = CurrencyCode,
                Kid = this.Kid,
                LedgerType = Type == VismaContractingStandardRecordType.Invoice ? LedgerType.AppliedDebt : LedgerType.LedgerAccount,
                VoucherTypeCode = ((int)InvoiceType).ToString(CultureInfo.InvariantCulture),
                DepartmentCode = Department.ToString(),
                TaxCode = VatPostingCode.ToString(),
                VatClass = vatRate.ToVatClass(),
                AmountClass =
                    Type == VismaContractingStandardRecordType.Vat
                        ? AmountClass.TaxAmount
                        : VatPostingCode == VismaContractingVatPostingCode.PostNetAmount
                            ? AmountClass.NetPrice
                            : VatPostingCode == VismaContractingVatPostingCode.PostAmountInclusiveVat ? AmountClass.AcceptedVat : AmountClass.NotDefined,
                Text = ClientNumber
            };
        }
    }
}
