/*
 * Builds a voucher's total lines from its invoice lines, one for each distinct combination of VAT
 * rate, VAT class, account, project, department, period, account name and tax code. A rounding
 * line is then added to close any gap to the voucher amount. Debt, credit, account voucher,
 * payment and planned payment vouchers yield null, and a voucher without lines falls back to its
 * own net and VAT. Any failure is rethrown wrapped with the voucher's text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public class TotalsGenerator
    {
        private readonly string _roundingAccountNumber;
        private readonly string _countryCode;

        public TotalsGenerator(string roundingAccountNumber, string countryCode)
        {
            _roundingAccountNumber = roundingAccountNumber;
            _countryCode = countryCode;
        }

        /// <summary>
        /// With vatRoundingPerLine, the lines' own VAT is summed instead of applying the group rate
        /// to the summed net. With oneTotalPerLine, every line becomes its own total.
        /// </summary>
        public ITotalLine[]? GenerateTotals(IVoucher invoice, bool vatRoundingPerLine = false, bool oneTotalPerLine = false)
        {
            try
            {
                if (invoice.VoucherType == VoucherType.Debt || invoice.VoucherType == VoucherType.Credit)
                    return null;

                if (invoice.VoucherType == VoucherType.AccountVoucher)
                    return null;

                if (invoice.VoucherType == VoucherType.Payment || invoice.VoucherType == VoucherType.PlannedPayment)
                    return null;

                if (invoice.Lines.IsNullOrEmpty())
                {
                    if (invoice.NetAmount != null && invoice.VatAmount != null)
                        return new ITotalLine[]
                        {
                            new TotalLine
                            {
                                NetAmount = invoice.NetAmount,
                                VatAmount = invoice.VatAmount
                            }
                        };

                    // A zero-amount voucher with neither net nor VAT gives an empty array rather
                    // than null.
                    if (invoice.Amount == 0 && invoice.NetAmount == null && invoice.VatAmount == null)
                        return Array.Empty<ITotalLine>();

                    throw new Exception("Lines and net/VAT amount not specified");
                }

                var totals = new List<ITotalLine>();

                // Lines with zero or missing net and no sales account are dropped before grouping.
                foreach (var group in invoice.Lines
                    .Where(l => l.NetAmount.GetValueOrDefault(0) != 0 || !l.SalesAccount.IsNullOrEmpty())
                    .AsEnumerable()
                    .GroupBy(l =>
                    {
                        var date = l.Date.GetValueOrDefault(invoice.Date);
                        var net = l.NetAmount.GetValueOrDefault(0);
                        var vat = l.VatAmount.GetValueOrDefault(0);
                        var rate = VatRateMapping.GetRoundedRate(net, vat, date, _countryCode);
                        var vatClass = VatRateMapping.TryGetVatClass(net, vat, date, _countryCode);
                        var number = l.SalesAccount;
                        string? proj = l.ProjectCode;
                        var dep = l.DepartmentCode;
                        // The period is kept only when both Date and EndDate are set, so a line
                        // with just one of them groups with undated lines.
                        var start = l.EndDate != null && l.Date != null ? l.Date : null;
                        var end = l.EndDate != null && l.Date != null ? l.EndDate : null;
                        var name = l.SalesAccountName;
                        // A fresh Guid per line makes every key unique, so each line forms its own
                        // group.
                        Guid? guid = oneTotalPerLine ? Guid.NewGuid() : (Guid?)null;
                        return (rate, vatClass, number, proj, dep, start, end, name, guid, l.TaxCode);
                    }
                    ))
                {
                    var net = group.Sum(l => l.NetAmount ?? 0);
                    // If the group's rate is 0.25, lines of net 100 and 50 give net 150 and VAT
                    // 37.50; with vatRoundingPerLine, the lines' stored VAT values are summed
                    // instead.
                    var vat = vatRoundingPerLine ? group.Sum(l => l.VatAmount ?? 0) : net * group.Key.rate;
                    totals.Add(new TotalLine
                    {
                        NetAmount = RoundTotal(net),
                        VatAmount = RoundTotal(vat),
                        GeneralLedgerAccount = group.Key.number,
                        ProjectCode = group.Key.proj,
                        FromDate = group.Key.start,
                        ToDate = group.Key.end,
                        DepartmentCode = group.Key.dep,
                        VatClass = group.Key.vatClass,
                        GeneralLedgerAccountName = group.Key.name,
                        TaxCode = group.Key.TaxCode
                    });
                }
                var total = totals.Sum(l => (l.VatAmount ?? 0) + (l.NetAmount ?? 0));

                // A voucher amount of 188 against totals of 187.50 gives a rounding of 0.50. This
                // is accepted when the voucher's Rounding (null counts as 0) lies within 1 of it,
                // and since 0.50 is at least 0.01, a line on the rounding account is added.
                var rounding = invoice.Amount - total;
                if (Math.Abs(rounding - invoice.Rounding.GetValueOrDefault()) >= 1)
                    throw new ValidationException("Invalid calculated rounding amount " + rounding + ". Sum of generated totals is " + total + ", invoice amount is " + invoice.Amount + ". Invoice rounding is " + invoice.Rounding.GetValueOrDefault() + ".");

                if (Math.Abs(rounding) >= (1M / 100M))
                    totals.Add(new TotalLine
                    {
                        Rounding = rounding,
                        GeneralLedgerAccount = _roundingAccountNumber
                    });

                return totals.ToArray();
            }
            catch (Exception e)
            {
                // This also catches the ValidationException above, so callers see a plain
                // Exception with that as its inner exception.
                throw new Exception("Failed to generate total lines for " + invoice, e);
            }
        }

        private static decimal? RoundTotal(decimal? amount)
        {
            if (amount == null)
                return null;

            // Midpoints round away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35.
            return Math.Round(amount.Value, 2, MidpointRounding.AwayFromZero);
        }
    }
}
