/*
 * Reads rows from a customer ledger view joined to a customer register and turns them into
 * invoices and payments. Each row's Art code decides which query selects it and how GetVoucherType
 * classifies it. Both select commands and GetVoucherType share the five code arrays, so moving a
 * code between arrays changes both selection and typing. Both queries fill the database and
 * ObjectOwner placeholders first, then append SqlFilter, a range filter and StartDate.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Data;
    using System.Linq;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;

    public class DuettImplementation : SqlImplementationBase<DuettSettings>
    {
        /// <summary>
        /// Art codes by category: invoice selection uses the first three arrays, payment selection
        /// the last two.
        /// </summary>
        private readonly int[] _invoiceVoucherTypes = new[] {3, 4, 123, 124};
        private readonly int[] _cashInvoiceVoucherTypes = new[] { 9, 126, 127, 128 };
        private readonly int[] _interestNoteVoucherTypes = new[] { 5, 125 };
        private readonly int[] _paymentVoucherTypes = new[] { 2, 122 };
        private readonly int[] _cashPaymentVoucherTypes = new[] { 6 };

        public DuettImplementation(DuettSettings settings) : base(settings) {}

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // Open-only rows carry Restbeløp as Remainder, with Beløp as the amount and currency
            // fixed to NOK. Full exports prefer the currency amount and code, falling back to
            // Beløp and NOK when those are null.
            var restBeløp = "";
            if (exportOpenOnly)
            {
                restBeløp = @",
[Restbeløp] Remainder,
'NOK' CurrencyCode, 
[Beløp] Amount";
            }
            else
            {
                restBeløp = @",
ISNULL([Valutabeløp], [Beløp]) Amount,
ISNULL([Valutakode], 'NOK') CurrencyCode";
            }

            // Address2 joins Adresse2 and Adresse3, each prefixed with CR LF. A null part drops
            // out because adding a string to NULL gives NULL under SQL Server's default setting,
            // e.g. Adresse2 'Box 5' and a null Adresse3 give CR LF plus 'Box 5'.
            var commandText = @"SELECT 
r.Art VoucherTypeCode, 
ISNULL(r.Fritekst, r.ArtNavn) Text, 
r.Kunde CustomerNumber,
k.Kundenavn Name,
isnull([Adresse1], '') Address1,
isnull(char(13) + char(10) + Adresse2, '') + isnull(char(13) + char(10) + Adresse3, '') Address2,
[Postnr] ZipCode,
[Poststed] City,
[Epost] Email,
[TlfPrivat] PrivatePhone,
[Dato] InvoiceDate,
[Forfallsdato] DueDate,
[KID],
[Bilag] VoucherNumber, 
[Refnr] InvoiceNumber,
[Ansatt] SalesPerson" + restBeløp + @"
FROM [{0}].[{1}].[vReskontroKunder] r
LEFT join [{0}].[{1}].[vKunderegister] k on r.Kunde = k.Kunde
WHERE 1=1 ";
            commandText = string.Format(commandText, connection.Database, Settings.ObjectOwner);

            // Open-only selection ignores Art and keeps any row with a nonzero remainder, payments
            // included.
            if (exportOpenOnly)
            {
                commandText += @" and [Restbeløp] <> 0";
            }
            else
            {
                commandText += " and Art in (" + string.Join(",", _invoiceVoucherTypes.Concat(_cashInvoiceVoucherTypes).Concat(_interestNoteVoucherTypes)) + ")";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ")";
            }

            // The range applies to Refnr here; a null result from the builder adds no condition.
            var invoiceNumberFilter = new AlphaNumericSqlRangeFilterBuilder("[Refnr]").Get(range);
            if (invoiceNumberFilter != null)
            {
                commandText += " and (" + invoiceNumberFilter + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                commandText += string.Format(" AND [Dato] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
            }

            commandText += " ORDER BY InvoiceNumber";

            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Cash-invoice and cash-payment codes set CashInvoice before typing. Invoice and
        /// cash-invoice codes get the base type, interest-note codes get RentenoteKredit, and any
        /// other code gets FakturaKredit. Example: code 6 gives CashInvoice true and FakturaKredit.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            var voucherType = invoice.VoucherTypeCode.ToInt32();

            if (_cashInvoiceVoucherTypes.Concat(_cashPaymentVoucherTypes).Contains(voucherType))
            {
                invoice.CashInvoice = true;
            }

            if (_invoiceVoucherTypes.Concat(_cashInvoiceVoucherTypes).Contains(voucherType))
            {
                return base.GetVoucherType(reader, invoice);
            }

            if (_interestNoteVoucherTypes.Contains(voucherType))
            {
                return VoucherType.RentenoteKredit;
            }

            return VoucherType.FakturaKredit;
        }

        protected override bool RequiresFirstAndLastWithSameDigits
        {
            get { return true; }
        }

        /// <summary>
        /// Amounts are negated. Art is limited to the union of payment and cash-payment codes, and
        /// the range filters Bilag, the payment number, instead of Refnr.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            const string commandText = @"SELECT 
r.Art VoucherTypeCode, 
ISNULL(r.Fritekst, r.ArtNavn) Text, 
r.Kunde CustomerNumber,
k.Kundenavn Name,
isnull([Adresse1], '') Address1,
isnull(char(13) + char(10) + Adresse2, '') + isnull(char(13) + char(10) + Adresse3, '') Address2,
[Postnr] ZipCode,
[Poststed] City,
[Epost] Email,
[TlfPrivat] PrivatePhone,
[Dato] PaymentDate,
[KID],
[Bilag] PaymentNumber, 
[Refnr] InvoiceNumber,
[Ansatt] SalesPerson, 
-ISNULL([Valutabeløp], [Beløp]) Amount,
ISNULL([Valutakode], 'NOK') CurrencyCode
FROM [{0}].[{1}].[vReskontroKunder] r
LEFT join [{0}].[{1}].[vKunderegister] k on r.Kunde = k.Kunde
WHERE 1=1 ";

            command.CommandText = string.Format(commandText, connection.Database, Settings.ObjectOwner);
            command.CommandText += " and Art in (" + string.Join(",", _paymentVoucherTypes.Union(_cashPaymentVoucherTypes)) + ")";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                command.CommandText += " and (" + Settings.SqlFilter + ")";
            }

            var invoiceNumberFilter = new AlphaNumericSqlRangeFilterBuilder("[Bilag]").Get(range);
            if (invoiceNumberFilter != null)
            {
                command.CommandText += " and (" + invoiceNumberFilter + ")";
            }

            if (Settings.StartDate.HasValue)
            {
                command.CommandText += string.Format(" AND [Dato] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
            }

            command.CommandText += " ORDER BY PaymentNumber";

            return command;
        }
    }
}
