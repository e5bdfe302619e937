/*
 * Writes credit-note vouchers as one XML document of file type DP, with one transaction per
 * voucher. The vouchers are filtered, checked for type, turned into transactions with the base
 * writer's formats and remainder rule, validated, and then serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    [DisplayName("UnicornBOX Import format for credit notes - File type type 5 USDF-Direct Payment and/or Credit notes (DP)")]
    [FileFormatType(FileFormatType.Xml)]
    public class UnicornSolutionsDataFormatCreditNotesFileWriter : UnicornBaseWriter
    {
        public override void Write(Stream stream, IEnumerable<IVoucher> vouchersEnumerable)
        {
            IReadOnlyCollection<IVoucher> vouchers = Filter(vouchersEnumerable).ToReadOnlyCollection();

            // With no vouchers left after filtering, nothing is written to the stream.
            if (!vouchers.Any()) return;

            // One voucher of another type aborts the whole write before any output.
            if (vouchers.Any(v => v.VoucherType != VoucherType.CreditVoucher)) throw new Exception(string.Format("All invoices must be of voucher type '{0}'", VoucherType.CreditVoucher));

            // The object initializer sets values on the HeaderInfo that the constructor created,
            // which keeps its FileType of DP.
            CreditNoteTransfer transfer = new CreditNoteTransfer
            {
                HeaderInfo =
                {
                    PrincipalId = PrincipalId,
                    FileVersion = "1.0",
                    FileCreator = "melvilio"
                },
                Transactions = AsUnicornCreditNoteTransactions(vouchers)
            };

            DataAnnotationsValidation.Validate(transfer);

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(CreditNoteTransfer));

            xmlSerializer.Serialize(stream, transfer);
        }

        /// <summary>
        /// The voucher date fills both Date and DueDate. The amount is the remainder chosen by
        /// GetRemainder, with two decimals, so 12.5 becomes "12.50".
        /// </summary>
        private List<CreditNoteTransaction> AsUnicornCreditNoteTransactions(IReadOnlyCollection<IVoucher> vc)
        {
            return vc.Select(v => new CreditNoteTransaction
            {
                CreditInvoice = v.InvoiceNumber,
                PrincipalId = PrincipalId,
                DebtorNumber = v.Debtor.Number.ToInt32(),
                Date = v.Date.ToString(DateTimeFormat),
                DueDate = v.Date.ToString(DateTimeFormat),
                Amount = GetRemainder(v).ToString("0.00", CurrencyFormat),
                Info = v.Text,
                Kid = v.Kid,
                Number = v.NumberFormatted
            }).ToList();
        }
    }
}
