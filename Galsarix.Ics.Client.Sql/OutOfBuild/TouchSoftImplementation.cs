/*
 * Builds the invoice query for a database whose order heads, customers and parameters live under
 * the connection's database and ObjectOwner schema. Optional criteria from the settings become
 * computed 1/0 flag columns at the front of the select list. A payment-terms parameter row
 * supplies the due-date offset and the payment method. Only the invoice query is changed here, and
 * everything else is left to the base class.
 */
using System;
using System.Data;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
    public class TouchSoftImplementation : SqlImplementationBase<TouchSoftSettings>
    {
        public TouchSoftImplementation(TouchSoftSettings settings)
            : base(settings)
        {
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction,
            bool exportOpenOnly, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // The optional TOP and flag columns come before the fixed list, and each flag ends
            // with ", " so the fixed columns follow on directly.
            var sql = "SELECT ";

            if (Settings.MaximumRows.HasValue)
                sql += "TOP " + Settings.MaximumRows.Value + " ";

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                sql += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";

            // NoDebtorMonitoring is 1 only when the customer's PurreFritak is 1 and the configured
            // criteria also hold.
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                sql +=
                    "CASE WHEN k.PurreFritak = 1 AND (" + Settings.NoDebtorMonitoringCriteria.GetValueOrDefault("1=1") +
                    ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";

            // DueDate is the invoice date plus VerdiTall2 of the customer's payment-terms
            // parameter row, so that number acts as the offset.
            sql +=
                @"o.FakturaNr InvoiceNumber,
o.KundeNr CustomerNumber,
k.KundeNavn Name,
k.Adresse1 Address1,
k.Adresse2 Address2,
k.Postnummer ZipCode,
k.Poststed City,
k.Kontaktperson DebtorReference, 
k.Telefon Phone, 
k.Epost Email, 
k.Foretaksnummer OrganisationNumber, 
o.DatoTid InvoiceDate,
(o.DatoTid+pt.VerdiTall2) AS DueDate, 
pt.VerdiString1 AS PaymentMethod, 
o.OrdreMva VatAmount,
o.Øreavrunding Rounding, 
o.OrdreSum Amount ";

            // The inner joins drop orders whose customer or whose payment-terms parameter row
            // (group 'Betalingsbet', VerdiTall1 equal to the customer's BetalingsBet) is missing.
            // Orders without a positive invoice number are never selected.
            sql +=
                string.Format(
                    "FROM [{0}].[{1}].[OrdreHoder] o INNER JOIN [{0}].[{1}].[Kunder] k ON k.KundeNr = o.KundeNr INNER JOIN [{0}].[{1}].[Parameter] pt ON pt.Gruppe='Betalingsbet' AND pt.VerdiTall1 = k.BetalingsBet where o.FakturaNr > 0",
                    connection.Database, Settings.ObjectOwner);

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " and (" + Settings.SqlFilter + ")";
            if (range.From.HasValue)
                sql += " and o.FakturaNr >= " + range.From.Value;
            if (range.To.HasValue)
                sql += " and o.FakturaNr <= " + range.To.Value;
            // The start date is written as a quoted year-month-day string.
            if (Settings.StartDate.HasValue)
                sql += string.Format(" AND o.DatoTid >= '{0:yyyy-MM-dd}'", Settings.StartDate.Value);
            sql += " order by o.FakturaNr";

            command.CommandText = sql;
            return command;
        }
    }
}
