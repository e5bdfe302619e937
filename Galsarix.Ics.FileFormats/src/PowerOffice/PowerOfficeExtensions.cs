/*
 * Helpers for PowerOffice export. They gather a section's header set from its records and map the
 * library's voucher types and VAT classes onto PowerOffice's own enums, throwing
 * NotSupportedException for values that have no mapping.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats.PowerOffice
{
    public static class PowerOfficeExtensions
    {
        /// <summary>
        /// Merges the columns of every record, dropping case-insensitive duplicates, so a section's
        /// header covers every column used by any of its rows. The order of the resulting array is
        /// whatever the HashSet enumerates.
        /// </summary>
        public static string[] GetHeaders<T>(this IEnumerable<T> records) where T : PowerOfficeFileRecord
        {
            return new HashSet<string>(records.SelectMany(r => r.GetColumns()), StringComparer.InvariantCultureIgnoreCase).ToArray();
        }
        public static PowerOfficeVoucherType AsPowerOfficeVoucherType(this Library.VoucherType voucherType)
        {
            // The zero value of the enum is treated as "not set" and rejected with
            // ArgumentNullException rather than being mapped.
            if (voucherType == (Library.VoucherType)0)
                throw new ArgumentNullException(nameof(voucherType));
            // The order of the tests matters: invoice types are checked first, and IncomingPayment
            // is checked before the general supplier test, so a type that matches more than one
            // test takes the first mapping.
            if (voucherType.IsInvoice())
                return PowerOfficeVoucherType.OutboundInvoice;
            else if (voucherType == Library.VoucherType.IncomingPayment)
                return PowerOfficeVoucherType.InboundPayment;
            else if (voucherType.IsSupplier())
                return PowerOfficeVoucherType.InboundInvoice;
            else if (voucherType == Library.VoucherType.ManualVoucher || voucherType == Library.VoucherType.Opening)
                return PowerOfficeVoucherType.ManualVoucher;
            throw new NotSupportedException($"VoucherType {voucherType} is not yet supported (no mapping defined)");
        }
        /// <summary>
        /// Maps each supported VAT class one-to-one onto a PowerOffice VAT code; any class not
        /// listed throws NotSupportedException.
        /// </summary>
        public static PowerOfficeVatCode AsPowerOfficeVatCode(this VatClass vatClass)
        {
            //https://doc.poweroffice.com/en/books/accounting/page/v-coding-vat-codes
            if (vatClass == VatClass.NoTax)
                return PowerOfficeVatCode.Exempt;
            else if (vatClass == VatClass.OutboundTaxHigh)
                return PowerOfficeVatCode.OutboundTaxHigh;
            else if (vatClass == VatClass.OutboundTaxMid)
                return PowerOfficeVatCode.OutboundTaxMid;
            else if (vatClass == VatClass.OutboundTaxLow)
                return PowerOfficeVatCode.OutboundTaxLow;
            else if (vatClass == VatClass.OutboundNoVat)
                return PowerOfficeVatCode.NoVatSales;
            else if (vatClass == VatClass.NoHandling)
                return PowerOfficeVatCode.NoVatHandling;
            else throw new NotSupportedException($"VAT class {vatClass} not yet supported");
        }
    }
}
