/*
 * Record numbers step by tens, and line records add one to their parent: Invoice 80 gives
 * InvoiceLine 81, and Order 85 gives OrderLine 86.
 */
namespace Galsarix.Ics.FileFormats.UniMicro
{
    public enum UniMicroAccountingFileRecordType
    {
        Unknown = 0,

        MainLedgerAccount = 20,

        Customer = 30,

        Supplier = 40,

        TransactionVoucher = 60,

        Product = 70,

        Invoice = 80,

        InvoiceLine = 81,

        Order = 85,

        OrderLine = 86
    }
}
