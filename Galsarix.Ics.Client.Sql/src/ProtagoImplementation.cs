/*
 * Builds Oracle-style SQL that reads outgoing vouchers, together with the matching account
 * holder's address, from an ODBC source, and maps voucher type code 41 to a credit memo. The query
 * negates amounts for type 41, so credit memos come back with negative values. When only open
 * items are requested, it also returns the unpaid remainder and leaves out fully paid vouchers and
 * zero-amount vouchers. Range bounds, a configured filter and a start date narrow the rows, which
 * are sorted by invoice number.
 */
using System;
using System.Data;
using System.Data.Odbc;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class ProtagoImplementation : SqlImplementationBase<ProtagoSettings>
    {
        public ProtagoImplementation(ProtagoSettings settings)
            : base(settings)
        {
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new OdbcConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// The type comes from the VoucherTypeCode already read onto the invoice; only the string
        /// "41" gives a credit memo, and any other code, or null, gives an invoice.
        /// </summary>
        protected override Library.VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            if (invoice.VoucherTypeCode == "41")
            {
                return Library.VoucherType.CreditMemo;
            }
            else
            {
                return Library.VoucherType.Invoice;
            }
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            // Settings this query cannot express raise NotSupportedException up front rather than
            // being silently ignored.
            if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria)) throw new NotSupportedException("NoInvoiceMonitoringCriteria is not supported");
            if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria)) throw new NotSupportedException("NoDebtorMonitoringCriteria is not supported");
            if (!String.IsNullOrEmpty(Settings.CashInvoiceCriteria)) throw new NotSupportedException("CashInvoiceCriteria is not supported");

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var text = "select ";
            if (exportOpenOnly)
            {
                // The remainder is the voucher amount minus the paid amount, with a null paid
                // amount counted as 0 and the sign flipped for type 41; for example, amount 1000
                // with 250 paid gives 750, or -750 for a credit memo.
                text += "decode(B.BILAGS_TYPE_NUMMER,41,-(B.BILAGS_BELOP-NVL(B.BETALT_BELOP,0)),(B.BILAGS_BELOP-NVL(B.BETALT_BELOP,0))) \"Remainder\", ";
            }
            // The column aliases are quoted so that the reader sees them in exactly this case;
            // Amount is negated for type 41 in the same way as Remainder.
            text += "B.FAKTURA_NUMMER \"InvoiceNumber\",\r\n" +
                "B.BILAGS_TYPE_NUMMER \"VoucherTypeCode\",\r\n" +
                "B.MANUELL_TEKST \"Text\",\r\n" +
                "B.KORT_NUMMER \"CustomerNumber\",\r\n" +
                "K.FAKTURA_EIERNAVN \"Name\",\r\n" +
                "K.FAKTURA_POSTADRESSE \"Address1\",\r\n" +
                "K.FAKTURA_POSTNUMMER \"ZipCode\",\r\n" +
                "K.FAKTURA_POSTSTED \"City\",\r\n" +
                "decode(B.BILAGS_TYPE_NUMMER,41,-B.BILAGS_BELOP,B.BILAGS_BELOP) \"Amount\",\r\n" +
                "B.FAKTURA_DATO \"InvoiceDate\",\r\n" +
                "B.FORFALLS_DATO \"DueDate\",\r\n" +
                "B.KID_REFERANSE \"KID\"\r\n" +
                "from BILAG B,KONTO K \r\n" +
                "where B.UTGAAENDE_FAKTURA = 'Y'\r\n" +
                "and B.BILAGS_BELOP is not null\r\n" +
                "and K.KONTO_NUMMER = B.KORT_NUMMER";
            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                text += " and (" + Settings.SqlFilter + ")";
            }
            if (range.From != null)
            {
                text += " and B.FAKTURA_NUMMER >= " + range.From.Value.ToString();
            }
            if (range.To != null)
            {
                text += " and B.FAKTURA_NUMMER <= " + range.To.Value.ToString();
            }
            // The date is sent as day-month-year text and parsed back by TO_DATE with the matching
            // mask, so the .NET format and the SQL mask must stay in step.
            if (Settings.StartDate != null)
            {
                text += " and B.FAKTURA_DATO >= TO_DATE('" + Settings.StartDate.Value.ToString("dd-MM-yyyy") + "', 'DD-MM-YYYY')";
            }
            if (exportOpenOnly)
            {
                // A voucher counts as open when nothing is paid or the paid amount differs from
                // the voucher amount; zero-amount vouchers are excluded.
                text += " and (B.BETALT_BELOP IS NULL OR B.BETALT_BELOP <> B.BILAGS_BELOP) and B.BILAGS_BELOP <> 0";
            }
            // The sort order is appended last, after every filter condition.
            text += " order by B.FAKTURA_NUMMER";
            command.CommandText = text;
            return command;
        }
    }
}
