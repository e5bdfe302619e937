using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Xledger
{
    /// <summary>
    /// One GL02 journal line, a semicolon-separated record where each property reads and writes a
    /// fixed column index. Several indices (9, 44 to 47) have no property here and stay empty
    /// unless set through the indexer.
    /// </summary>
    public class XledgerGL02CsvLine : CsvLine
    {
        public XledgerGL02CsvLine(int number, string line, string regexColumnDelimiter = ";", char columnDelimiter = ';',
            string qualifier = null)
            : base(number, line, regexColumnDelimiter, columnDelimiter, qualifier)
        {
        }

        /// <summary>
        /// Creates an empty line sized for 61 columns and puts the end-of-line marker "x" in column
        /// 48, so every new line carries it even when no other field is set.
        /// </summary>
        public XledgerGL02CsvLine(int number, char columnDelimiter = ';', string qualifier = null)
            : base(number, 61, columnDelimiter, qualifier)
        {
            Eol = "x";
        }

        /// <summary>
        /// Builds a line from existing column values and then overwrites column 48 with "x",
        /// replacing any marker taken from the input.
        /// </summary>
        public XledgerGL02CsvLine(int number, IEnumerable<string> csv, char columnDelimiter = ';',
            string qualifier = null)
            : base(number, csv, columnDelimiter, qualifier)
        {
            Eol = "x";
        }

        /// <summary>
        /// All date columns use this compact form, for example 5 March 2024 is written as 20240305.
        /// </summary>
        protected override string DateFormat => "yyyyMMdd";

        // ImpSystem= ImpSYSTEM
        public string ImpSystem
        {
            get { return this[0]; }
            // MaxLength differs from IfNoLongerThan used elsewhere. Fields set through MaxLength
            // are capped at the given length, while the others apply their own handling to values
            // that are too long.
            set { this[0] = value.MaxLength(25); }
        }

        // ImpSystemRef= ImpSYSTEMREF
        public string ImpSystemRef
        {
            get { return this[1]; }
            set { this[1] = value.MaxLength(25); }
        }

        [Required]
        public string VoucherType
        {
            get { return this[2]; }
            set { this[2] = value.IfNoLongerThan(255); }
        }

        /// <summary>
        /// Invoice number or voucher number, depending on parameter P253
        /// </summary>
        [Required]
        public long VoucherNo
        {
            // Trim comes before parsing because the column is read back as text and may carry
            // padding. An empty column can fail here.
            get { return this[3].Trim().ToInt64(); }
            // Written with no grouping or decimals, for example 1234 becomes "1234".
            set { this[3] = value.ToInvariantCultureString("0"); }
        }

        /// <summary>
        /// Only used for OLD-format. EXCEL parameter "NVAAR". If no fiscal year is supplied, FY is collected from VdtDate. Defaults to the earliest current or future open fiscal year.
        /// </summary>
        [Obsolete("Not used")]
        public long FiscalYear
        {
            get { return this[4].Trim().ToInt64(); }
            // The "0000" format pads with zeros, so 24 would be written as "0024".
            set { this[4] = value.ToInvariantCultureString("0000"); }
        }

        /// <summary>
        /// Accounting period. 1-16, last period (16) is normally reserved for FY closure and CCYY = FY+1. Defaults to the current open accounting period.
        /// </summary>
        [Obsolete("Not used")]
        public long PeriodNo
        {
            get { return this[5].Trim().ToInt64(); }
            set { this[5] = value.ToInvariantCultureString("00"); }
        }

        /// <summary>
        /// Posting date. Format YYYYMMDD. If any part of the date is missing, error message and import is rejected.
        /// </summary>
        [Required]
        public DateTime VoucherDate
        {
            get
            {
                // An exact parse in the invariant culture, so a value that does not fit yyyyMMdd
                // is not accepted.
                return this[6].Trim()
                    .ParseDateExact(DateFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
            }
            set { this[6] = value.ToInvariantCultureString(DateFormat); }
        }

        /// <summary>
        /// Account number. The verification of the account must match the Document type
        /// </summary>
        [Required]
        public string Account
        {
            get { return this[7]; }
            set { this[7] = value.IfNoLongerThan(25); }
        }

        /// <summary>
        /// Debit ledger account number. Only required for journals on two ledger accounts. Defaults to Ledger Account.
        /// Shares its column with Posting1.
        /// </summary>
        public string AccountLedger
        {
            // AccountLedger and Posting1 both use column 8. Setting one overwrites the other, and
            // the last value set is what gets written.
            get { return this[8]; }
            set { this[8] = value.IfNoLongerThan(25); }
        }

        /// <summary>
        /// Posting 1. A dimension that can be used for any purpose.
        /// Shares its column with AccountLedger.
        /// </summary>
        public string Posting1
        {
            get { return this[8]; }
            set { this[8] = value.IfNoLongerThan(25); }
        }

        /// <summary>
        ///  Posting 2. A dimension that can be used for any purpose.
        /// </summary>
        public string Posting2
        {
            get { return this[10]; }
            set { this[10] = value.IfNoLongerThan(25); }
        }

        /// <summary>
        /// Posting XGL. A dimension that can be used for any purpose.
        /// 
        /// Note this it very confusing how this is called NVAXGL in excel guide double X :(
        /// </summary>
        public string XGL
        {
            get { return this[11]; }
            set { this[11] = value.IfNoLongerThan(25); }
        }

        /// <summary>
        /// Debtor
        /// </summary>
        public IDebtor Debtor => (SubledgerNo.IsNullOrEmpty() && SubledgerName.IsNullOrEmpty())
                ? null
                : new Debtor
                {
                    Number = SubledgerNo, // SUNUMBER. Customer number
                    Name = SubledgerName, // Only to be used for new customers
                    CustomerGroup = SubledgerGroup,
                    OrganisationNumber = CompanyNo, // Company number, plugin to see if valid
                    Address = (BillingAddress.IsNullOrEmpty(true) ? StreetAddress : BillingAddress).AsAddress(), // Only to be used for new customers
                    Phone = Phone,
                    Email = Email
                };

        /// <summary>
        /// Debtor. Customer number (SUNUMBER). For manual entry only.
        /// </summary>
        public string SubledgerNo
        {
            get { return this[12]; }
            set { this[12] = value.IfNoLongerThan(25); }
        }

        /// <summary>
        /// Debtor name (SUNAME). Only to be used for new customers
        /// When importing text must be given in ascii,
        /// latin1 is default character values, utf8 cannot be used
        /// </summary>

        public string SubledgerName
        {
            get { return this[13]; }
            set { this[13] = value.MaxLength(255); }
        }

        /// <summary>
        /// Invoice reference (SURSUIV). Invoice date for sales.
        /// </summary>
        public DateTime? InvoiceDate
        {
            get
            {
                // A blank column gives null rather than an error, because of the nullable parse.
                return this[14].Trim()
                    .ParseDateExactNullable(DateFormat, DateTimeFormatInfo.InvariantInfo);
            }
            set { this[14] = value.ToInvariantCultureString(DateFormat); }
        }

        /// <summary>
        /// Invoice Reference (SURSENAV). Invoice number for sales.
        /// </summary>
        public string InvoiceNo
        {
            get { return this[15]; }
            set { this[15] = value.IfNoLongerThan(50); }
        }

        /// <summary>
        /// Invoice Reference (SURS). Contains the K I D anyway, because of solving the missing debtor account problem.  We have changed Dnvoice No as KID. This is to be able to update sub ledger account without the customer number.
        /// </summary>
        public string XIdentifierKid
        {
            get { return this[16]; }
            set { this[16] = value.IfNoLongerThan(50); }
        }

        /// <summary>
        /// Due date (SUFO). Override due date
        /// </summary>
        public DateTime? DueDateImp
        {
            get
            {
                return this[17]
                    .Trim()
                    .ParseDateExactNullable(DateFormat, DateTimeFormatInfo.InvariantInfo);
            }
            set { this[17] = value.ToInvariantCultureString(DateFormat); }
        }

        /// <summary>
        /// Debtor bank Account (SUKONTO).
        /// </summary>
        public string SubledgerBankAccount
        {
            get { return this[18]; }
            set { this[18] = value.IfNoLongerThan(50); }
        }

        /// <summary>
        /// Debtor payment term (SUBET). If emplty when creating new debtor, heading debtor grp determines the payment term.
        /// </summary>
        public string PaymentTerms
        {
            get { return this[19]; }
            set { this[19] = value.IfNoLongerThan(25); }
        }

        /// <summary>
        /// Description after 101 posting (HYTT).
        /// </summary>
        public string Text
        {
            get { return this[20]; }
            set { this[20] = value.MaxLength(255); }
        }

        /// <summary>
        /// VAT/tax rule (AVRE). Only for 101 postings.
        /// </summary>
        public string TaxRule
        {
            get { return this[21]; }
            set { this[21] = value.IfNoLongerThan(25); }
        }

        /// <summary>
        /// Currenct code (FTSOVALU). Required when NaerCurAmount is given.
        /// </summary>
        public string Currency
        {
            get { return this[22]; }
            // IfLengthEquals(3) keeps only three-letter codes such as "NOK".
            set { this[22] = value.IfLengthEquals(3); }
        }

        /// <summary>
        /// Transaction amount in specified currency (NAER). Also requires posting currency NAVALU.
        /// </summary>
        public decimal? CurrencyAmount
        {
            // A comma is replaced with a point before the invariant parse, so "12,50" and "12.50"
            // both read as 12.5.
            get { return this[23]?.Trim().Replace(",", ".").ToDecimalNullable(CultureInfo.InvariantCulture); }
            // "0000.00" pads to four integer digits and always writes two decimals, for example 5
            // becomes "0005.00".
            set { this[23] = value.ToInvariantCultureString("0000.00"); }
        }

        /// <summary>
        /// Transaction amount in posting currency NOK (IXAER). For foreign currency journals, the value is only used if it is set in the VAT caclulation (posted in VAT base account)
        /// </summary>
        public decimal? Amount
        {
            get { return this[24]?.Trim().Replace(",", ".").ToDecimalNullable(CultureInfo.InvariantCulture); }
            set { this[24] = value.ToInvariantCultureString("0000.00"); }
        }

        /// <summary>
        /// Update subledger flag (KOGFL).
        /// Can be one of the following values:
        /// 1. Update subledger = YES (1)
        /// 2. Update subledger = NO. If sundries exist, post to subledger manager. (0)
        /// 3. Update subledger = NO. If sundries exist, post to sundries (2). Not recommended.
        /// </summary>
        public bool? UpdateSubledger
        {
            get
            {
                var value = this[25];
                return value?.ToBoolean();
            }
            set
            {
                // Null clears the column, so the flag is left out instead of being written as
                // false.
                if (!value.HasValue)
                {
                    this[25] = null;
                    return;
                }

                SetBool(25, value.Value);
            }
        }

        /// <summary>
        /// Debtor group (SUGRUPPE). For new debtors only.
        /// </summary>
        public string SubledgerGroup
        {
            get { return this[26]; }
            set { this[26] = value.IfNoLongerThan(25); }
        }

        /// <summary>
        /// Company number ( EXCEL = SUFIRNA) (SUORGNO). Plugin to see if the orgnumber is valid.
        /// </summary>
        public string CompanyNo
        {
            get { return this[27]; }
            set { this[27] = value.IfNoLongerThan(25); }
        }

        public string StreetAddress1
        {
            get { return this[28]; }
            set { this[28] = value.MaxLength(255); }
        }

        public string StreetAddress2
        {
            get { return this[29]; }
            set { this[29] = value.MaxLength(255); }
        }

        public string ZipCode
        {
            get { return this[30]; }
            set { this[30] = value.MaxLength(25); }
        }

        public string Place
        {
            get { return this[31]; }
            set { this[31] = value.MaxLength(255); }
        }

        public string State
        {
            get { return this[32]; }
            set { this[32] = value.MaxLength(50); }
        }

        public string Country
        {
            get { return this[33]; }
            set { this[33] = value.MaxLength(25); }
        }

        /// <summary>
        /// State is appended to the second address line because there is no separate state field in
        /// the result. Each access builds a new Address.
        /// </summary>
        public IAddress StreetAddress => new Address
        {
            Address1 = StreetAddress1,
            Address2 = StreetAddress2.Append(State),
            ZipCode = ZipCode,
            City = Place,
            Country = Country
        };

        /// <summary>
        /// Address (SUADRE)
        /// </summary>
        public IAddress BillingAddress => new Address
        {
            Address1 = BillingStreetAddress1,
            Address2 = BillingStreetAddress2.Append(BillingState),
            ZipCode = BillingZipCode,
            City = BillingPlace,
            Country = BillingCountry
        };
        public string BillingStreetAddress1
        {
            get { return this[34]; }
            set { this[34] = value.MaxLength(255); }
        }

        public string BillingStreetAddress2
        {
            get { return this[35]; }
            set { this[35] = value.MaxLength(255); }
        }

        public string BillingZipCode
        {
            get { return this[36]; }
            set { this[36] = value.MaxLength(25); }
        }

        public string BillingPlace
        {
            get { return this[37]; }
            set { this[37] = value.MaxLength(255); }
        }

        public string BillingState
        {
            get { return this[38]; }
            set { this[38] = value.MaxLength(25); }
        }

        public string BillingCountry
        {
            get { return this[39]; }
            set { this[39] = value.MaxLength(25); }
        }

        /// <summary>
        /// Phone number 1 (SUTELEF1)
        /// </summary>
        public string Phone
        {
            get { return this[40]; }
            set { this[40] = value.IfNoLongerThan(50, false); }
        }

        /// <summary>
        /// E-mail 1 (SUEMAIL1). For mass mail
        /// </summary>
        public string Email
        {
            get { return this[41]; }
            set { this[41] = value.IfNoLongerThan(50, false); }
        }
        /// <summary>
        /// Your reference (HSVREF)
        /// </summary>
        public string YourRef
        {
            get { return this[42]; }
            set { this[42] = value.MaxLength(255); }
        }

        /// <summary>
        /// Archive number (HKXNR). Used for I-tool warehousing solutions, like DOCUWARE.
        /// </summary>
        public int? ArchiveNo
        {
            get { return this[43]?.ToInt32InvariantCulture(); }
            // Null leaves the column empty. Any other value is written in the invariant culture.
            set { this[43] = value == null ? null : value.Value.ToInvariantCultureString(); }
        }

        /// <summary>
        /// Column 48 holds the end-of-line marker, which the creating constructors set to "x".
        /// </summary>
        public string Eol
        {
            get { return this[48]; }
            set { this[48] = value.MaxLength(255); }

        }
    }
}
