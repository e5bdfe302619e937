/*
 * Builds the payment terms note text for a voucher.
 */
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using System;

namespace Galsarix.Ics.FileFormats
{
    public static class Ehf
    {
        public static string GetPaymentTermsNote(IVoucher v)
        {
            // Cash invoices and same-day due dates give Cash; otherwise the day gap, such as 30
            // for a due date 30 days later, fills XDays.
            var value = !v.CashInvoice.GetValueOrDefault()
                ? v.DateDue?.Date == v.Date.Date
                    ? Translations.Cash
                    : Translations.XDays.FormatString(Convert.ToInt32((v.DateDue.GetValueOrDefault(v.Date).Date - v.Date.Date).TotalDays))
                : Translations.Cash;

            return value.Append(v.Properties.TryGet("EHF.PaymentTerms.Note"));
        }
    }
}
