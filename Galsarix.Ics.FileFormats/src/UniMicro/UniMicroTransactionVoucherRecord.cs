/*
 * Represents one transaction voucher row of the UniMicro format as a 21-field record and presents
 * it to callers as an ILedgerTransaction. Typed properties convert between the base record's text
 * slots and numbers, dates and decimals, using the base indexer and its GetDate, GetDecimal and
 * Set helpers. The explicit interface members either map onto those properties or return fixed
 * null, None or Undefined values. Amount combines the record amount with the optional currency
 * amount, and Debit, Credit and LedgerType are worked out from Amount and AccountNumber on each
 * read.
 */
using System;
using System.Collections.Generic;

using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UniMicro;

public class UniMicroTransactionVoucherRecord : UniMicroFileRecord, ILedgerTransaction
{
    private const int FIELDS = 21;

    /// <summary>
    /// Builds an empty record; setting AccountNumber to empty stores ten zeros in the account slot.
    /// The line-parsing constructor below does not do this.
    /// </summary>
    public UniMicroTransactionVoucherRecord( int number )
        : base( number, FIELDS, UniMicroAccountingFileRecordType.TransactionVoucher )
    {
        AccountNumber = "";
    }


    public UniMicroTransactionVoucherRecord( int number, string line, char separator )
        : base( number, line, separator ) { }

    /// <summary>
    /// Overrides the base DateFormat with a pattern of two digits each for day, month and year.
    /// </summary>
    protected override string DateFormat
    {
        get { return "ddMMyy"; }
    }
    public long? RecordVoucherNumber
    {
        get { return this[( int ) TransactionVoucherFields.AccounnumCode].ToInt32Nullable(); }
        // Reads the AccounnumCode slot as a nullable number, but writing null throws
        // ArgumentNullException instead of clearing the slot.
        set { this[( int ) TransactionVoucherFields.AccounnumCode] = ( value ?? throw new ArgumentNullException( nameof( value ) ) ).ToString(); }
    }

    AmountClass ILedgerTransaction.AmountClass
        => AmountClass.Undefined;

    public DateTime Date
    {
        get { return GetDate( ( int ) TransactionVoucherFields.Bookdate ); }
        set { Set( ( int ) TransactionVoucherFields.Bookdate, value ); }
    }

    DateTime? ILedgerTransaction.FromDate
        => null;

    DateTime? ILedgerTransaction.EndDate
        => null;

    DateTime? ILedgerTransaction.DateDue
        => DateDue;

    DateTime? ILedgerTransaction.DeliveryDate
        => null;

    VatClass ILedgerTransaction.VatClass
        => VatClass.Undecided;

    string ILedgerTransaction.TaxCode
        => VatCode?.ToInvariantCultureString();

    VoucherType ILedgerTransaction.VoucherType
        => VoucherType.None;

    string ILedgerTransaction.VoucherTypeCode
        => null;

    string ILedgerTransaction.DepartmentCode
        => DepartmentNumber?.ToInvariantCultureString();

    string ILedgerTransaction.ProjectCode
        => ProjectNumber?.ToInvariantCultureString();
    string ILedgerTransaction.ProjectName
        => null;

    string ILedgerTransaction.CostsBearer
        => null;

    IReadOnlyDictionary<string, string> ILedgerTransaction.Properties
        => null;

    /// <summary>
    /// A plain auto-property that is not stored in any of the record's 21 field slots.
    /// </summary>
    public string VoucherNumber { get; set; }

    public string AccountNumber
    {
        get
        {
            var accountNumber = this[( int ) TransactionVoucherFields.AccountNumber];
            // A numeric account loses its leading zeros, so a stored 0000001920 reads back as
            // 1920; any other text is returned unchanged.
            return accountNumber.IsNumber() ? accountNumber.TrimStart( '0' ) : accountNumber;
        }
        set
        {
            // Null and empty pass the check and anything longer than ten characters throws. What
            // remains is left-padded with zeros to ten characters, and null gives 0000000000.
            if ( !string.IsNullOrEmpty( value ) && ( value.Length > 10 ) )
                throw new ArgumentOutOfRangeException( nameof( value ), "Max length is 10 characters" );
            this[( int ) TransactionVoucherFields.AccountNumber] = ( value ?? "" ).PadLeft( 10, '0' );
        }
    }

    string ILedgerTransaction.AccountName
        => null;

    string ILedgerTransaction.InvoiceNumber
        => InvoiceNumber?.ToInvariantCultureString();

    string ILedgerTransaction.CreditInvoiceNumber
        => null;

    /// <summary>
    /// Virtual and null here, so the ledger view has no KID unless a derived class overrides it.
    /// </summary>
    public virtual string Kid
        => null;


    public int? DepartmentNumber
    {
        get { return this[( int ) TransactionVoucherFields.DepartmentNumber].ToInt32Nullable(); }
        set { this[( int ) TransactionVoucherFields.DepartmentNumber] = value?.ToString(); }
    }


    public int? ProjectNumber
    {
        get { return this[( int ) TransactionVoucherFields.ProjectNumber].ToInt32Nullable(); }
        set { this[( int ) TransactionVoucherFields.ProjectNumber] = value?.ToString(); }
    }


    public int? VatCode
    {
        get { return this[( int ) TransactionVoucherFields.VatCode].ToInt32Nullable(); }
        set { this[( int ) TransactionVoucherFields.VatCode] = value?.ToString(); }
    }


    public string Text
    {
        get { return this[( int ) TransactionVoucherFields.Text]; }
        set { this[( int ) TransactionVoucherFields.Text] = value.MaxLength( 40 ); }
    }
    /// <summary>
    /// Credit and Debit split Amount by its sign: an Amount of -250 gives Credit 250 and Debit 0,
    /// and an Amount of zero gives zero for both.
    /// </summary>
    decimal ILedgerTransaction.Credit
        => Amount < 0 ? -Amount : 0;

    decimal ILedgerTransaction.Debit
        => Amount > 0 ? Amount : 0;

    public decimal RecordAmount
    {
        get { return GetDecimal( ( int ) TransactionVoucherFields.Amount ); }
        set { Set( ( int ) TransactionVoucherFields.Amount, value ); }
    }

    /// <summary>
    /// Uses CurrencyAmount when it is present and is not the exact negation of RecordAmount;
    /// otherwise uses RecordAmount. With a RecordAmount of 100, a CurrencyAmount of 12 gives 12,
    /// one of -100 gives 100, and none gives 100.
    /// </summary>
    public decimal Amount
        => CurrencyAmount.HasValue && CurrencyAmount != -RecordAmount ? CurrencyAmount.Value : RecordAmount;


    public string OperatorSignature
    {
        get { return this[( int ) TransactionVoucherFields.OperatorSignature]; }
        set { this[( int ) TransactionVoucherFields.OperatorSignature] = value.MaxLength( 3 ); }
    }


    public string Dimension6
    {
        get { return this[( int ) TransactionVoucherFields.Dimension]; }
        set { this[( int ) TransactionVoucherFields.Dimension] = value; }
    }


    public string Dimension7
    {
        get { return this[( int ) TransactionVoucherFields.Dimension7]; }
        set { this[( int ) TransactionVoucherFields.Dimension7] = value; }
    }


    public int Period
    {
        get { return this[( int ) TransactionVoucherFields.Period].ToInt32(); }
        set { Set( ( int ) TransactionVoucherFields.Period, value ); }
    }

    public long? InvoiceNumber
    {
        get { return this[( int ) TransactionVoucherFields.InvoiceNumber].ToInt32Nullable(); }
        // Reading parses the slot through ToInt32Nullable; writing null throws
        // ArgumentNullException instead of clearing the slot.
        set { Set( ( int ) TransactionVoucherFields.InvoiceNumber, value ?? throw new ArgumentNullException( nameof( value ) ) ); }
    }


    public DateTime DateDue
    {
        get
        {
            return GetDate( ( int ) TransactionVoucherFields.DateDue );
        }
        set
        {
            Set( ( int ) TransactionVoucherFields.DateDue, value );
        }
    }


    public string Currency
    {
        get { return this[( int ) TransactionVoucherFields.Currency]; }
        set
        {
            // Null or empty is stored as given; any other value must be exactly three characters,
            // or ArgumentOutOfRangeException is thrown.
            if ( !string.IsNullOrEmpty( value ) && ( value.Length != 3 ) )
                throw new ArgumentOutOfRangeException( nameof( value ), "Currency code must be 3 characters" );
            this[( int ) TransactionVoucherFields.Currency] = value;
        }
    }

    /// <summary>
    /// Decided from the trimmed AccountNumber: four characters mean General and anything else means
    /// Reskontro. So 0000001920, read as 1920, is General, while 0000012345, read as 12345, is
    /// Reskontro.
    /// </summary>
    public LedgerType LedgerType
        => AccountNumber.Length == 4 ? LedgerType.General : LedgerType.Reskontro;


    public decimal? CurrencyAmount
    {
        get { return GetDecimalNullable( ( int ) TransactionVoucherFields.CurrencyAmount ); }
        set { Set( ( int ) TransactionVoucherFields.CurrencyAmount, value ); }
    }


    public int? FunctionResponsibility
    {
        get { return this[( int ) TransactionVoucherFields.FunctionResponsibility].ToInt32Nullable(); }
        set
        {
            // The value is widened to long for Set, and a null value is passed on as null.
            Set( ( int ) TransactionVoucherFields.FunctionResponsibility, value.HasValue ? ( long ) value : null );
        }
    }
    public int? Area
    {
        get { return this[( int ) TransactionVoucherFields.Area].ToInt32Nullable(); }
        set
        {
            Set( ( int ) TransactionVoucherFields.Area, value.HasValue ? ( long ) value : null );
        }
    }
    /// <summary>
    /// A plain auto-property, not kept in the record's field slots.
    /// </summary>
    public IDebtor Debtor { get; set; }
}
