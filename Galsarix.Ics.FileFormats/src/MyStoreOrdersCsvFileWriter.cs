/*
 * Exports vouchers as CSV with a header row through GenericCsvFileWriter, one row per voucher.
 * Each row is an ordered list of column-name/value pairs. Values come from voucher fields, the
 * debtor and prefixed voucher properties, with fallbacks for some keys. Dates are rewritten as
 * yyyy-MM-dd and amounts go through ToAmountString.
 */
using System.ComponentModel;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Description("Made for Sample Wheels Ltd / Sample Partner")]
    public class MyStoreOrdersCsvFileWriter : IVoucherFileWriter
    {
        public void Write(System.IO.Stream stream, System.Collections.Generic.IEnumerable<IVoucher> vouchers)
        {
            var w = new GenericCsvFileWriter { WriteHeaders = true };

            var values = new System.Collections.Generic.List<System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string?>>>();
            foreach (var v in vouchers)
            {
                values.Add(new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string?>>
                {
                    new System.Collections.Generic.KeyValuePair<string, string?>("Ordrenr", v.OrderNumber),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Fakturanr", v.InvoiceNumber),
                    new System.Collections.Generic.KeyValuePair<string, string?>("BetalingsID", v.Properties.TryGet("MyStore.KCOV3_ID") ?? v.Properties.TryGet("MyStore.VIPPS_ID")),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Betalingsmetode", v.PaymentMethodCode),
                    new System.Collections.Generic.KeyValuePair<string, string?>("CreatedDate", v.Properties.TryGet("MyStore.OrderCreatedAt").ParseDateNullable(System.Globalization.CultureInfo.InvariantCulture, dateFormat: null)?.ToString("yyyy-MM-dd")),
                    new System.Collections.Generic.KeyValuePair<string, string?>("FinishedDate", v.Properties.TryGet("MyStore.OrderFinishedAt").ParseDateNullable(System.Globalization.CultureInfo.InvariantCulture, dateFormat: null)?.ToString("yyyy-MM-dd")),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Ordrestatus", v.Properties.TryGet("MyStore.OrderStatus") ?? v.Properties.TryGet("OrderStatus")),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Kundenr", v.Debtor!.Number),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Kundenavn", v.Debtor!.Name),
                    new System.Collections.Generic.KeyValuePair<string, string?>("E-post", v.Debtor!.Email),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Referanse", v.DebtorReference),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Orgnr", v.Debtor!.OrganisationNumber),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Valuta", v.Currency),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Rabatt (%)", v.Lines.Where(l => l.HasAmounts()).Select(l => l.DiscountPercentage).TrySingle()?.ToAmountString()),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Nettobeløp", v.NetAmount.ToAmountString()),
                    new System.Collections.Generic.KeyValuePair<string, string?>("MVA-beløp", v.VatAmount.ToAmountString()),
                    new System.Collections.Generic.KeyValuePair<string, string?>("Totalsum", v.Amount.ToAmountString()),
                });
            }

            // All rows are built in memory before anything is written to the stream.
            w.Write(stream, values);
        }
    }
}
