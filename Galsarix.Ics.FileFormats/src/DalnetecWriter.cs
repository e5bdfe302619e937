/*
 * Abstract base for voucher file writers. Subclasses implement Write and can use two helpers.
 * Filter drops cash invoices and no-monitoring vouchers unless the matching Include flags are set.
 * Sort orders vouchers by date or by number format and number, as OrderBy selects.
 */
namespace Galsarix.Ics.FileFormats
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;

    using Library;
    using Contracts;

    
    public abstract class DalnetecWriter : IVoucherFileWriter
    {
        public bool IncludeCashInvoices { get; set; }

        public bool IncludeNoMonitoringInvoices { get; set; }

        public IkasWriterSortingOption OrderBy { get; set; }

        public abstract void Write(Stream stream, IEnumerable<IVoucher> vouchers);

        public IEnumerable<IVoucher> Filter(IEnumerable<IVoucher> vouchers)
        {
            return vouchers.Where(
                i =>
                    {
                        // Where is lazy, so this check runs only when the result is enumerated. It
                        // throws for any voucher without a debtor, even one the flags below would
                        // have dropped.
                        if (i.Debtor == null) throw new Exception("Debtor was not set on " + i);

                        return (IncludeCashInvoices || !i.CashInvoice.GetValueOrDefault()) &&
                               (IncludeNoMonitoringInvoices || (!i.NoMonitoring.GetValueOrDefault() && !i.Debtor.NoMonitoring.GetValueOrDefault()));
                    });
        }

        public IEnumerable<IVoucher> Sort(IEnumerable<IVoucher> vouchers)
        {
            // Each voucher is cast to INumberedFormatted, so an IVoucher that does not implement
            // it fails with InvalidCastException when the sort runs.
            return OrderBy == IkasWriterSortingOption.Date 
                       ? vouchers.OrderBy(v => v.Date).ThenBy(v => ((INumberedFormatted) v).GetNumberFormat()).ThenBy(v => v.Number) 
                       : vouchers.OrderBy(v => ((INumberedFormatted) v).GetNumberFormat()).ThenBy(v => v.Number);
        }

        public enum IkasWriterSortingOption
        {
            Number,
            Date
        }
    }
}
