namespace Galsarix.Ics.FileFormats.UniMicro
{
    /// <summary>
    /// Column indexes of the supplier record; column 0 holds the record type.
    /// </summary>
    public enum UniMicroSupplierFields
    {
        AccountNumber = 1,
        Name = 2,
        Address1 = 3,
        Address2 = 4,
        ZipCode = 5,
        City = 6,
        BankAccountNumber = 7,
        PhoneNumber = 8,
        CountryCode = 9,
        Country = 10,
        CurrencyCode = 11,
        OrganisationNumber = 12
    }
}
