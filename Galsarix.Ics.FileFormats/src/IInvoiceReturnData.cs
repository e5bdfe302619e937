/*
 * Read-only return data; Date is required while AccruedFee may be null, and Number is an int
 * unlike the string-typed numbers.
 */
using System;

namespace Galsarix.Ics.FileFormats
{
    public interface IInvoiceReturnData
    {
        int Number { get; }
        string VoucherNumber { get; }
        string DebtorNumber { get; }
        string InvoiceNumber { get; }
        DateTime Date { get; }
        decimal? AccruedFee { get; }
        string Currency { get; }
    }
}
