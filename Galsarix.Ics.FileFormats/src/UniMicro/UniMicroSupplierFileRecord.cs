/*
 * Holds one supplier row of the UniMicro accounting format as a 20-field record, built on
 * UniMicroFileRecord with the Supplier record type. Each property reads its slot from the base
 * indexer by its UniMicroSupplierFields position. On write, the value passes through MaxLength
 * with a limit set per field before it is stored.
 */
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UniMicro;

public class UniMicroSupplierFileRecord : UniMicroFileRecord
{
    /// <summary>
    /// The number of field slots handed to the base constructor; OrganisationNumber also uses it as
    /// its length limit, giving 20 characters.
    /// </summary>
    private const int FIELDS = 20;

    public UniMicroSupplierFileRecord( int lineNumber )
        : base( lineNumber, FIELDS, UniMicroAccountingFileRecordType.Supplier ) { }

    public string AccountNumber
    {
        get { return this[( int ) UniMicroSupplierFields.AccountNumber]; }
        // The value goes through MaxLength(10) and is then left-padded with zeros to ten
        // characters, so 123 is stored as 0000000123.
        set { this[( int ) UniMicroSupplierFields.AccountNumber] = value.MaxLength( 10 ).PadLeft( 10, '0' ); }
    }


    public string Name
    {
        get { return this[( int ) UniMicroSupplierFields.Name]; }
        set { this[( int ) UniMicroSupplierFields.Name] = value.MaxLength( 30 ); }
    }


    public string Address1
    {
        get { return this[( int ) UniMicroSupplierFields.Address1]; }
        set { this[( int ) UniMicroSupplierFields.Address1] = value.MaxLength( 25 ); }
    }


    public string Address2
    {
        get { return this[( int ) UniMicroSupplierFields.Address2]; }
        set { this[( int ) UniMicroSupplierFields.Address2] = value.MaxLength( 25 ); }
    }


    public string ZipCode
    {
        get { return this[( int ) UniMicroSupplierFields.ZipCode]; }
        set { this[( int ) UniMicroSupplierFields.ZipCode] = value.MaxLength( 6 ); }
    }


    public string City
    {
        get { return this[( int ) UniMicroSupplierFields.City]; }
        set { this[( int ) UniMicroSupplierFields.City] = value.MaxLength( 25 ); }
    }


    public string BankAccountNumber
    {
        get { return this[( int ) UniMicroSupplierFields.BankAccountNumber]; }
        // Null becomes empty, and dots and spaces are stripped before the 13-character limit, so
        // 1234.56.78903 is stored as 12345678903.
        set { this[( int ) UniMicroSupplierFields.BankAccountNumber] = ( value ?? "" ).Replace( ".", "" ).Replace( " ", "" ).MaxLength( 13 ); }
    }


    public string Phone
    {
        get { return this[( int ) UniMicroSupplierFields.PhoneNumber]; }
        set { this[( int ) UniMicroSupplierFields.PhoneNumber] = value.MaxLength( 14 ); }
    }


    public string CountryCode
    {
        get { return this[( int ) UniMicroSupplierFields.CountryCode]; }
        set { this[( int ) UniMicroSupplierFields.CountryCode] = value.MaxLength( 10 ); }
    }


    public string Country
    {
        get { return this[( int ) UniMicroSupplierFields.Country]; }
        set { this[( int ) UniMicroSupplierFields.Country] = value.MaxLength( 50 ); }
    }


    public string CurrencyCode
    {
        get { return this[( int ) UniMicroSupplierFields.CurrencyCode]; }
        set { this[( int ) UniMicroSupplierFields.CurrencyCode] = value.MaxLength( 10 ); }
    }


    public string OrganisationNumber
    {
        get { return this[( int ) UniMicroSupplierFields.OrganisationNumber]; }
        set { this[( int ) UniMicroSupplierFields.OrganisationNumber] = value.MaxLength( FIELDS ); }
    }
}
