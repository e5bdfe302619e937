/*
 * Represents one invoice row of the UniMicro format as a 29-field record and presents the same
 * object as an IVoucher, as its IDebtor and as that debtor's IAddress, so IVoucher.Debtor and
 * IDebtor.Address both return this instance. Typed properties read and write the base record's
 * text slots by their UniMicroInvoiceFields position. The explicit interface members map onto
 * these properties or return fixed nulls. Invoice lines live in the Lines list, separate from the
 * field slots, and Properties hands the record's full text back through GetText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UniMicro;

public class UniMicroVoucherFileRecord : UniMicroFileRecord, IVoucher, IDebtor, IAddress
{
    private const int FIELDS = 29;

    /// <summary>
    /// Builds an empty invoice record and starts Lines as an empty list; the line-parsing
    /// constructor below leaves Lines null until a caller assigns it.
    /// </summary>
    public UniMicroVoucherFileRecord( int lineNumber )
        : base( lineNumber, FIELDS, UniMicroAccountingFileRecordType.Invoice )
    {
        Lines = [];
    }

    public UniMicroVoucherFileRecord( int number, string line, char separator )
        : base( number, line, separator ) { }

    public int InvoiceNumber
    {
        get { return this[( int ) UniMicroInvoiceFields.InvoiceNumber].ToInt32(); }
        set { this[( int ) UniMicroInvoiceFields.InvoiceNumber] = value.ToString(); }
    }


    public string CustomerNumber
    {
        get { return this[( int ) UniMicroInvoiceFields.CustomerNumber]; }
        // Limited by MaxLength(10) and then left-padded with zeros to ten characters, so 4711 is
        // stored as 0000004711.
        set { this[( int ) UniMicroInvoiceFields.CustomerNumber] = value.MaxLength( 10 ).PadLeft( 10, '0' ); }
    }


    public UniMicroInvoiceStatus Status
    {
        // The slot holds the enum's integer value as text; reading casts the parsed number back to
        // UniMicroInvoiceStatus.
        get { return ( UniMicroInvoiceStatus ) this[( int ) UniMicroInvoiceFields.Status].ToInt32(); }
        set { this[( int ) UniMicroInvoiceFields.Status] = ( ( int ) value ).ToString(); }
    }
    /// <summary>
    /// Rounding and Remainder have no slot in the record and read null.
    /// </summary>
    public decimal? Rounding
        => null;


    public decimal Amount
    {
        // Parsed with the invariant culture, as VatAmount is; PaidAmount and ContributionMargin
        // call ToDecimal with no culture argument.
        get { return this[( int ) UniMicroInvoiceFields.Amount].ToDecimal( CultureInfo.InvariantCulture ); }
        set { Set( ( int ) UniMicroInvoiceFields.Amount, value ); }
    }

    public decimal? Remainder
        => null;


    public decimal PaidAmount
    {
        get { return this[( int ) UniMicroInvoiceFields.PaidAmount].ToDecimal(); }
        set { Set( ( int ) UniMicroInvoiceFields.PaidAmount, value ); }
    }


    public decimal? VatAmount
    {
        get { return this[( int ) UniMicroInvoiceFields.VatAmount].ToDecimalNullable( CultureInfo.InvariantCulture ); }
        set { Set( ( int ) UniMicroInvoiceFields.VatAmount, value ); }
    }


    public int NumberOfReminders
    {
        get { return this[( int ) UniMicroInvoiceFields.NumberOfReminders].ToInt32(); }
        set { this[( int ) UniMicroInvoiceFields.NumberOfReminders] = value.ToString(); }
    }


    public int? SalesPersonNumber
    {
        get { return this[( int ) UniMicroInvoiceFields.SalesPersonNumber].ToInt32Nullable(); }
        // A null value is written as the empty string, because ToString on an empty Nullable
        // returns empty.
        set { this[( int ) UniMicroInvoiceFields.SalesPersonNumber] = value.ToString(); }
    }


    public decimal ContributionMargin
    {
        get { return this[( int ) UniMicroInvoiceFields.ContributionMargin].ToDecimal(); }
        set { Set( ( int ) UniMicroInvoiceFields.ContributionMargin, value ); }
    }


    public string CustomerName
    {
        get { return this[( int ) UniMicroInvoiceFields.CustomerName]; }
        set { this[( int ) UniMicroInvoiceFields.CustomerName] = value.MaxLength( 30 ); }
    }


    public string Address1
    {
        get { return this[( int ) UniMicroInvoiceFields.Address1]; }
        set { this[( int ) UniMicroInvoiceFields.Address1] = value.MaxLength( 25 ); }
    }


    public string Address2
    {
        get { return this[( int ) UniMicroInvoiceFields.Address2]; }
        set { this[( int ) UniMicroInvoiceFields.Address2] = value.MaxLength( 25 ); }
    }


    public string ZipCode
    {
        get { return this[( int ) UniMicroInvoiceFields.ZipCode]; }
        set { this[( int ) UniMicroInvoiceFields.ZipCode] = value.MaxLength( 6 ); }
    }


    public string City
    {
        get { return this[( int ) UniMicroInvoiceFields.City]; }
        set { this[( int ) UniMicroInvoiceFields.City] = value.MaxLength( 25 ); }
    }


    public string DebtorReference
    {
        get { return this[( int ) UniMicroInvoiceFields.DebtorReference]; }
        set { this[( int ) UniMicroInvoiceFields.DebtorReference] = value; }
    }


    public DateTime PaidDate
    {
        get { return GetDate( ( int ) UniMicroInvoiceFields.PaidDate ); }
        set { Set( ( int ) UniMicroInvoiceFields.PaidDate, value ); }
    }


    public DateTime InvoiceDate
    {
        get { return GetDate( ( int ) UniMicroInvoiceFields.InvoiceDate ); }
        set { Set( ( int ) UniMicroInvoiceFields.InvoiceDate, value ); }
    }


    public DateTime? DueDate
    {
        // GetDate gives a non-nullable date here, so this getter never returns null even though
        // the property is nullable.
        get { return GetDate( ( int ) UniMicroInvoiceFields.DueDate ); }
        set { Set( ( int ) UniMicroInvoiceFields.DueDate, value ); }
    }

    public bool Factoring
    {
        // Only the exact text 1 reads as true; writing stores 1 or 0.
        get { return this[( int ) UniMicroInvoiceFields.Factoring] == "1"; }
        set { this[( int ) UniMicroInvoiceFields.Factoring] = value ? "1" : "0"; }
    }


    public string AvtalegiroStatus
    {
        get { return this[( int ) UniMicroInvoiceFields.AvtalegiroStatus]; }
        set { this[( int ) UniMicroInvoiceFields.AvtalegiroStatus] = value; }
    }


    public string ProjectCode
    {
        get { return this[( int ) UniMicroInvoiceFields.ProjectCode]; }
        set { this[( int ) UniMicroInvoiceFields.ProjectCode] = value; }
    }
    public string DepartmentCode
    {
        get { return this[( int ) UniMicroInvoiceFields.DepartmentCode]; }
        set { this[( int ) UniMicroInvoiceFields.DepartmentCode] = value; }
    }

    /// <summary>
    /// Invoice lines, exposed as IVoucher.Lines; only the lineNumber constructor sets them to an
    /// empty list.
    /// </summary>
    public List<UniMicroInvoiceLineFileRecord> Lines { get; set; }
    public IEnumerable<ICashPayment> CashPayments
        => null;

    IReadOnlyDictionary<string, string> IDebtor.Properties
        => null;

    /// <summary>
    /// The integer number is the invoice number, while INumbered.Number further down returns
    /// CustomerNumber, so the two Number views differ.
    /// </summary>
    long IIntegerNumbered.Number
        => InvoiceNumber;

    string INumberedFormatted.NumberFormatted
        => InvoiceNumber.ToString();

    DateTime IDated.Date
        => InvoiceDate;

    IDebtor IVoucher.Debtor
        => this;

    /// <summary>
    /// Goes through NumberFormatted, so the voucher's invoice number is InvoiceNumber as plain
    /// text.
    /// </summary>
    string IVoucher.InvoiceNumber
        => ( ( INumberedFormatted ) this ).NumberFormatted;

    public string SourceEntryId
        => null;

    string IVoucher.SynchronizationReference
        => null;

    IAddress IVoucher.DeliveryAddress
        => null;

    string IVoucher.Currency
        => null;

    /// <summary>
    /// The voucher due date is DueDate, which its getter never returns as null.
    /// </summary>
    DateTime? IVoucher.DateDue
        => DueDate;

    DateTime? IVoucher.DeliveryDate
        => null;
    decimal? IVoucher.NetAmount
        => null;

    decimal IVoucher.Amount
        => Amount;

    string IVoucher.Kid
        => null;

    string IVoucher.Text
        => null;

    /// <summary>
    /// Gives an empty string rather than null when SalesPersonNumber is null.
    /// </summary>
    string IVoucher.SalesPerson
        => SalesPersonNumber.ToString();

    public string Department
        => null;

    public string ProjectName
        => null;

    string IVoucher.LanguageCode
        => null;

    string IVoucher.BankAccountNumber
        => null;

    string IVoucher.CreditorBankAccountNumber
        => null;

    string IVoucher.CreditInvoiceNumber
        => null;

    bool? IVoucher.CashInvoice
        => null;

    /// <summary>
    /// Both Name views return the customer name, because this record serves as its own debtor and
    /// address.
    /// </summary>
    string IActor.Name
        => CustomerName;

    string IAddress.Name
        => CustomerName;

    string IDebtor.Title
        => null;

    string IDebtor.FirstName
        => null;

    string IDebtor.LastName
        => null;

    IAddress IDebtor.Address
        => this;

    string IActor.Email
        => null;

    string IActor.PrivatePhone
        => null;

    string IActor.Phone
        => null;

    string IActor.CellPhone
        => null;

    string IDebtor.CustomerGroup
        => null;
    bool? IDebtor.NoMonitoring
        => null;

    string IActor.OrganisationNumber
        => null;

    string IActor.PersonNumber
        => null;
    bool? IVoucher.NoMonitoring
        => null;

    IEnumerable<IInvoiceLine> IVoucher.Lines
        => Lines;

    IEnumerable<ITotalLine> IVoucher.Totals
        => null;

    IEnumerable<ILedgerTransaction> IVoucher.LedgerTransactions
        => null;

    IAttachment IVoucher.PrintedInvoice
        => null;

    public IEnumerable<IAttachment> Attachments
        => null;

    /// <summary>
    /// Builds a new dictionary on each read, holding the record's full text from GetText under the
    /// key UniMicroInvoiceFileRecord.
    /// </summary>
    public IReadOnlyDictionary<string, string> Properties
        => new Dictionary<string, string>()
        {
            { "UniMicroInvoiceFileRecord", GetText() }
        };

    public VoucherType VoucherType
        => VoucherType.None;

    public string VoucherTypeCode
        => null;

    /// <summary>
    /// The debtor number is CustomerNumber as stored, with its leading zeros.
    /// </summary>
    string INumbered.Number
        => CustomerNumber;

    string IAddress.Country
        => null;

    string IAddress.CountryCode
        => null;

    string IVoucher.PaymentMethodCode
        => null;

    string IVoucher.PaymentMethod
        => null;

    string IVoucher.OrderNumber
        => null;
}
