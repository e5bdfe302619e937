/*
 * Plain data holder implementing IInvoiceReturnData, with settable properties for a voucher and
 * debtor reference, invoice number, date, currency and an accrued fee that may be null.
 */
using System;
using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats
{
    public class InvoiceReturnData : IInvoiceReturnData
    {
        public int Number { get; set; }
        public string VoucherNumber { get; set; }
        public string DebtorNumber { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime Date { get; set; }
        public decimal? AccruedFee { get; set; }
        public string Currency { get; set; }
    }
}
