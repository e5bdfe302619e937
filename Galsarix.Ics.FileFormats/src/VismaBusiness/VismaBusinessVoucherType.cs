/*
 * Translates in both directions between Visma Business voucher type codes and VoucherType values
 * using a fixed four-entry table. It also derives a record's type from its code and its invoice or
 * credit-note flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public static class VismaBusinessVoucherType
    {
        private static readonly Dictionary<string, VoucherType> Values = new Dictionary
            <string, VoucherType>
            {
                {"3", VoucherType.DebitSupplierInvoice},
                {"11", VoucherType.DebitInvoice},
                {"12", VoucherType.CreditInvoice},
                {"17", VoucherType.CreditNote},
            };

        public static string Get(ILedgerTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            // An explicit code on the transaction is returned as it is, without checking the
            // table.
            if (transaction.VoucherTypeCode.IsNotNullOrEmpty())
            {
                return transaction.VoucherTypeCode;
            }
            try
            {
                return Get(transaction.VoucherType);
            }
            catch (Exception ex)
            {
                // Wraps the lookup failure, e.g. for a type with no table entry, and asks for an
                // explicit VoucherTypeCode instead.
                throw new Exception(string.Format(
                    "There is no default code for the voucher type {0}. Please specifiy {1}", transaction.VoucherType,
                    "VoucherTypeCode"), ex);
            }
        }

        public static string Get(VoucherType voucherType)
        {
            if (Values.ContainsValue(voucherType))
            {
                // Each VoucherType appears once in the table, so Single finds exactly one key,
                // e.g. CreditNote gives "17".
                return Values.Single(v => v.Value == voucherType).Key;
            }
            throw new Exception(string.Format("Voucher Type {0} unknown", voucherType));
        }

        public static VoucherType Get(VismaBusinessTransactionRecord record)
        {
            VoucherType type = VoucherType.None;
            if (!string.IsNullOrEmpty(record.VoucherTypeCode) && Values.ContainsKey(record.VoucherTypeCode))
            {
                type = Values[record.VoucherTypeCode];
            }
            // Codes 3 and 17 are kept as they are; otherwise the flags decide. IsCreditNote is
            // checked last, so it wins when both flags are set, e.g. code "11" with IsCreditNote
            // gives CreditInvoice. An unknown or empty code with neither flag set stays None.
            if (type == VoucherType.None || type == VoucherType.DebitInvoice || type == VoucherType.CreditInvoice)
            {
                // overwrite
                if (record.IsInvoice)
                {
                    type = VoucherType.DebitInvoice;
                }
                if (record.IsCreditNote)
                {
                    type = VoucherType.CreditInvoice;
                }
            }
            return type;
        }
    }
}
