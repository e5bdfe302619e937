namespace Galsarix.Ics.FileFormats.UniMicro
{
    /// <summary>
    /// Column indexes of the invoice record; column 0 holds the record type.
    /// </summary>
    public enum UniMicroInvoiceFields
    {
        InvoiceNumber = 1,
        CustomerNumber = 2,
        Status = 3,
        Amount = 4,
        PaidAmount = 5,
        VatAmount = 6,
        NumberOfReminders = 7,
        SalesPersonNumber = 8,
        ContributionMargin = 9,
        CustomerName = 10,
        Address1 = 11,
        Address2 = 12,
        ZipCode = 13,
        City = 14,
        DebtorReference = 15,
        PaidDate = 16,
        InvoiceDate = 17,
        DueDate = 18,
        Factoring = 19,
        AvtalegiroStatus = 20,
        ProjectCode = 21,
        DepartmentCode = 22
    }
}
