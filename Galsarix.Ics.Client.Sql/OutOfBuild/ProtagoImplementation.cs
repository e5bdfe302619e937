/*
 * Reads outgoing invoices and credit notes over ODBC from a schema queried with Oracle functions
 * (decode, NVL, TO_DATE). Voucher type 41 marks a credit note. The SQL negates its amounts, and
 * GetVoucherType maps it to Credit. Invoice-monitoring, debtor-monitoring and cash-invoice
 * criteria are refused before any command is built. Results can be narrowed by invoice-number
 * range, start date, a settings filter and an open-only flag, and are ordered by invoice number.
 */
using System;
using System.Data;
using System.Data.Odbc;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using VT = Galsarix.Ics.Library.VoucherType;

namespace Galsarix.Ics.Client.Sql
{
    public class ProtagoImplementation : SqlImplementationBase<ProtagoSettings>
    {
        public ProtagoImplementation(ProtagoSettings settings) : base(settings)
        {
        }

        protected override IDbConnection CreateConnection()
        {
            return new OdbcConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// VoucherTypeCode is the BILAGS_TYPE_NUMMER column. "41" gives Credit, and any other
        /// value, including null, gives Invoice.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            return invoice.VoucherTypeCode == "41" ? VT.Credit : VT.Invoice;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                throw new NotSupportedException("NoInvoiceMonitoringCriteria is not supported");
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                throw new NotSupportedException("NoDebtorMonitoringCriteria is not supported");
            }
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                throw new NotSupportedException("CashInvoiceCriteria is not supported");
            }

            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;

            var sql = "select ";
            
            // Remainder is the voucher amount less the paid amount, with null paid counted as 0,
            // and it is negated for type 41. For example, amount 1000 with 400 paid gives 600, or
            // -600 for a credit note.
            if (exportOpenOnly)
            {
                sql += "decode(B.BILAGS_TYPE_NUMMER,41,-(B.BILAGS_BELOP-NVL(B.BETALT_BELOP,0)),(B.BILAGS_BELOP-NVL(B.BETALT_BELOP,0))) \"Remainder\", ";
            }
            // The double-quoted aliases keep their mixed case, which Oracle would otherwise fold
            // to upper case.
            sql += @"B.FAKTURA_NUMMER ""InvoiceNumber"",
B.BILAGS_TYPE_NUMMER ""VoucherTypeCode"",
B.MANUELL_TEKST ""Text"",
B.KORT_NUMMER ""CustomerNumber"",
K.FAKTURA_EIERNAVN ""Name"",
K.FAKTURA_POSTADRESSE ""Address1"",
K.FAKTURA_POSTNUMMER ""ZipCode"",
K.FAKTURA_POSTSTED ""City"",
decode(B.BILAGS_TYPE_NUMMER,41,-B.BILAGS_BELOP,B.BILAGS_BELOP) ""Amount"",
B.FAKTURA_DATO ""InvoiceDate"",
B.FORFALLS_DATO ""DueDate"",
B.KID_REFERANSE ""KID""
from BILAG B,KONTO K 
where B.UTGAAENDE_FAKTURA = 'Y'
and B.BILAGS_BELOP is not null
and K.KONTO_NUMMER = B.KORT_NUMMER";
            
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " and (" + Settings.SqlFilter + ")";
            }
            if (range.From != null)
            {
                sql += " and B.FAKTURA_NUMMER >= " + range.From.Value;
            }
            if (range.To != null)
            {
                sql += " and B.FAKTURA_NUMMER <= " + range.To.Value;
            }
            // The date is passed as text and parsed on the server with the matching DD-MM-YYYY
            // mask.
            if (Settings.StartDate != null)
            {
                sql += " and B.FAKTURA_DATO >= TO_DATE('" + Settings.StartDate.Value.ToString("dd-MM-yyyy") + "', 'DD-MM-YYYY')";
            }
            // Open-only export skips fully paid vouchers and vouchers with a zero amount.
            if (exportOpenOnly)
            {
                sql += " and (B.BETALT_BELOP IS NULL OR B.BETALT_BELOP <> B.BILAGS_BELOP) and B.BILAGS_BELOP <> 0";
            }
            sql += " order by B.FAKTURA_NUMMER";
            command.CommandText = sql;
            return command;
        }
    }
}
