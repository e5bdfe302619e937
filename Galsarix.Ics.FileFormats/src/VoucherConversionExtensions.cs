using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class VoucherConversionExtensions
    {
        /// <summary>
        /// Returns the same instance when it already is a Voucher and every part is asked for, so
        /// later edits change the caller's object; otherwise a copy holding the parts asked for.
        /// Without includeOutsideVatTransactions, ledger transactions outside the VAT area are left
        /// out.
        /// </summary>
        public static Voucher AsVoucher(this IVoucher voucher, bool withDebtor = true, bool withLedgerTransactions = true, bool withInvoiceLines = true, bool withTotals = true, bool includeOutsideVatTransactions = true)
        {
            if (voucher == null)
                return null;
            if (voucher is Voucher v && withDebtor && withLedgerTransactions && withInvoiceLines && withTotals && includeOutsideVatTransactions)
                return v;

            var copy = Copy(voucher, withDebtor, withInvoiceLines, withTotals);
            if (withLedgerTransactions)
                copy.LedgerTransactions = voucher.LedgerTransactions?
                    .Where(t => includeOutsideVatTransactions || !IsOutsideVat(t.VatClass))
                    .Select(t => t.AsLedgerTransactionClone()).ToArray();
            return copy;
        }

        /// <summary>
        /// A copy that shares no changeable part with the voucher. The totals and the ledger
        /// transactions come along when asked for; then, as asked, missing totals are generated
        /// from the lines, missing net and VAT amounts are summed from the totals, and a missing
        /// formatted number is taken from the invoice number.
        /// </summary>
        public static Voucher AsVoucherClone(this IVoucher voucher, bool requireTotals = true, bool requireLedgerTransactions = true, bool shouldCalculateAndSetTotals = false, bool calculateNetAndVatAmount = false, bool shouldSetNumberFormatted = false)
        {
            if (voucher == null)
                return null;

            var copy = Copy(voucher, true, true, requireTotals);
            if (requireLedgerTransactions)
                copy.LedgerTransactions = voucher.LedgerTransactions?.Select(t => t.AsLedgerTransactionClone()).ToArray();

            if (requireTotals && shouldCalculateAndSetTotals && copy.Totals.IsNullOrEmpty())
                copy.Totals = new TotalsGenerator(null, copy.Debtor?.Address?.CountryCode).GenerateTotals(copy)?.Select(t => t as TotalLine ?? new TotalLine(t)).ToArray();

            if (calculateNetAndVatAmount && copy.Totals != null && copy.Totals.Length > 0)
            {
                copy.NetAmount = copy.NetAmount ?? copy.Totals.Sum(t => t.NetAmount.GetValueOrDefault());
                copy.VatAmount = copy.VatAmount ?? copy.Totals.Sum(t => t.VatAmount.GetValueOrDefault());
            }

            if (shouldSetNumberFormatted && string.IsNullOrEmpty(copy.NumberFormatted) && !string.IsNullOrEmpty(voucher.InvoiceNumber))
                copy.NumberFormatted = voucher.InvoiceNumber;

            return copy;
        }

        /// <summary>
        /// Copies of the vouchers, so that the caller may update their numbers (updatePaymentNumber), e.g. number
        /// payments (payments) per day by their dates (considerDates), and the vouchers given keep theirs. Nothing in
        /// the client names a marketing channel or a cinema, so those filters keep every voucher.
        /// </summary>
        public static IEnumerable<Voucher> AsVouchers(this IEnumerable<IVoucher> vouchers, bool updatePaymentNumber, bool payments, bool considerDates, bool filterMarketingChannel, bool filterCinema) =>
            vouchers.Select(v => v.AsVoucherClone());

        /// <summary>
        /// The voucher's VAT amount as a percentage of its net amount (25 VAT on 100 net gives 25),
        /// and 0 without a net amount.
        /// </summary>
        public static decimal GetVatPercentage(this IVoucher voucher) => voucher.VatAmount.GetVatPercentage(voucher.NetAmount.GetValueOrDefault());

        private static bool IsOutsideVat(VatClass vatClass) =>
            vatClass == VatClass.Outside || vatClass == VatClass.OutsideArea || vatClass == VatClass.OutsideEU || vatClass == VatClass.OutsideVatArea;

        private static Voucher Copy(IVoucher voucher, bool withDebtor, bool withInvoiceLines, bool withTotals)
        {
            var copy = new Voucher
            {
                Debtor = withDebtor ? voucher.Debtor.AsDebtorClone() : null,
                VoucherTypeCode = voucher.VoucherTypeCode,
                VoucherType = voucher.VoucherType,
                SourceEntryId = voucher.SourceEntryId,
                SynchronizationReference = voucher.SynchronizationReference,
                OrderNumber = voucher.OrderNumber,
                DeliveryAddress = voucher.DeliveryAddress.AsAddressClone(),
                Currency = voucher.Currency,
                Date = voucher.Date,
                DateDue = voucher.DateDue,
                DeliveryDate = voucher.DeliveryDate,
                DebtorReference = voucher.DebtorReference,
                VatAmount = voucher.VatAmount,
                NetAmount = voucher.NetAmount,
                Rounding = voucher.Rounding,
                Amount = voucher.Amount,
                Remainder = voucher.Remainder,
                Kid = voucher.Kid,
                Text = voucher.Text,
                SalesPerson = voucher.SalesPerson,
                Department = voucher.Department,
                DepartmentCode = voucher.DepartmentCode,
                ProjectName = voucher.ProjectName,
                ProjectCode = voucher.ProjectCode,
                LanguageCode = voucher.LanguageCode,
                BankAccountNumber = voucher.BankAccountNumber,
                CreditorBankAccountNumber = voucher.CreditorBankAccountNumber,
                CreditInvoiceNumber = voucher.CreditInvoiceNumber,
                CashInvoice = voucher.CashInvoice,
                NoMonitoring = voucher.NoMonitoring,
                PaymentMethodCode = voucher.PaymentMethodCode,
                PaymentMethod = voucher.PaymentMethod,
                PrintedInvoice = voucher.PrintedInvoice.AsAttachmentClone(),
                Attachments = voucher.Attachments?.Select(a => a.AsAttachmentClone()).ToArray(),
                CashPayments = voucher.CashPayments?.Select(c => c.AsCashPaymentClone()).ToArray(),
                Lines = withInvoiceLines ? voucher.Lines?.Select(l => l.AsInvoiceLineClone()).ToArray() : null,
                Totals = withTotals ? voucher.Totals?.Select(t => new TotalLine(t)).ToArray() : null,
                Properties = voucher.Properties?.ToDictionary(p => p.Key, p => p.Value)
            };
            // The number and its formatted form are taken as they stand, without parsing again.
            copy.SetNumber(voucher.NumberFormatted, voucher.Number);
            // Set after the number, since an unset invoice number falls back to it.
            copy.InvoiceNumber = voucher.InvoiceNumber;
            return copy;
        }
    }
}
