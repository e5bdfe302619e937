namespace Galsarix.Ics.FileFormats.UniMicro
{
    /// <summary>
    /// Column indexes of the transaction voucher record; column 0 holds the record type.
    /// </summary>
    public enum TransactionVoucherFields
    {
        AccounnumCode = 1,
        Bookdate = 2,
        AccountNumber = 3,
        DepartmentNumber = 4,
        ProjectNumber = 5,
        VatCode = 6,
        Text = 7,
        Amount = 8,
        OperatorSignature = 9,
        Dimension = 10,
        Dimension7 = 11,
        Period = 12,
        InvoiceNumber = 13,
        DateDue = 14,
        Currency = 15,
        CurrencyAmount = 16,
        FunctionResponsibility = 17,
        Area = 18
    }
}
