/*
 * Serializes vouchers as an XML payment transfer. The vouchers are filtered, all checked to be
 * credits, mapped to one transaction each, validated with data annotations and written to the
 * stream, and nothing is written when filtering leaves none.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    [DisplayName("UnicornBOX Import format for payments - File type type 5 USDF-Direct Payment and/or Credit notes (DP)")]
    [FileFormatType(FileFormatType.Xml)]
    public class UnicornSolutionsDataFormatPaymentFileWriter : UnicornBaseWriter
    {
        public override void Write(Stream stream, IEnumerable<IVoucher> vouchersEnumerable)
        {
            // Materialized once, so the emptiness check, the type check and the mapping do not
            // enumerate the source again.
            var vouchers = Filter(vouchersEnumerable).ToReadOnlyCollection();

            if (!vouchers.Any())
                return;

            if ( vouchers.Any(v => v.VoucherType != Library.VoucherType.Credit))
                throw new System.Exception($"All invoices must be of voucher type '{Library.VoucherType.Credit}'");

            // HeaderInfo uses a nested initializer without new, which sets properties on the
            // object its getter returns instead of assigning a new object.
            var transfer = new PaymentTransfer
            {
                HeaderInfo =
                {
                    PrincipalId = this.PrincipalId,
                    FileVersion = "1.0",
                    FileCreator = "melvilio"
                },
                Transactions = AsUnicornPaymentTransactions(vouchers)
            };

            // Validation runs before serialization, so an invalid transfer throws before any bytes
            // reach the stream.
            DataAnnotationsValidation.Validate(transfer);

            var serializer = new XmlSerializer(typeof(PaymentTransfer));
            serializer.Serialize(stream, transfer);
        }

        private List<PaymentTransaction> AsUnicornPaymentTransactions(IEnumerable<IVoucher> vc)
        {
            // Dates use the "s" sortable pattern, yyyy-MM-ddTHH:mm:ss. Amount is the voucher
            // remainder with two decimals, so 12.5 becomes 12.50 with the decimal separator of
            // CurrencyFormat.
            return vc.Select(v => new PaymentTransaction
            {
                PrincipalId = this.PrincipalId,
                DebtorNumber = v.Debtor.Number.ToInt32(),
                Date = v.Date.ToString("s"),
                DueDate = v.Date.ToString("s"),
                Amount = GetRemainder(v).ToString("0.00", CurrencyFormat),
                Info = v.Text,
                Kid = v.Kid,
                Number = v.NumberFormatted
            }).ToList();
        }
    }
}
