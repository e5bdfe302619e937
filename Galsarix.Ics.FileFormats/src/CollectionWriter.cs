/*
 * Base for voucher writers: subclasses implement Write and can use Filter and Sort, whose
 * behaviour is set by the three properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public abstract class CollectionWriter : IVoucherFileWriter
    {
        public bool IncludeCashInvoices { get; set; }
        public bool IncludeNoMonitoringInvoices { get; set; }
        public CollectionWriterSortingOption OrderBy { get; set; }

        public abstract void Write(System.IO.Stream stream, IEnumerable<IVoucher> vouchers);

        protected CollectionWriter()
        {
        }

        public IEnumerable<IVoucher> Filter(IEnumerable<IVoucher> vouchers)
        {
            return vouchers.Where(i =>
            {
                // The check runs lazily, so a voucher without a Debtor throws only when the
                // filtered sequence is enumerated.
                if (i.Debtor == null)
                {
                    throw new Exception($"Debtor was not set on {i}");
                }

                // Null flags count as false; a voucher is dropped as no-monitoring when either it
                // or its debtor is flagged.
                return (IncludeCashInvoices || !(i.CashInvoice ?? false))
                    && (IncludeNoMonitoringInvoices || !((i.NoMonitoring ?? false) || (i.Debtor.NoMonitoring ?? false)));
            });
        }

        public IEnumerable<IVoucher> Sort(IEnumerable<IVoucher> vouchers)
        {
                // Number, the first enum member, is the default; both orders end with number
                // format and then Number.
                return OrderBy == CollectionWriterSortingOption.Date ? vouchers.OrderBy(v => v.Date).ThenBy(v => v.GetNumberFormat()).ThenBy(v => v.Number) : vouchers.OrderBy(v => v.GetNumberFormat()).ThenBy(v => v.Number);
        }

        public enum CollectionWriterSortingOption
        {
            Number,
            Date
        }
    }
}
