/*
 * Reads invoices from a Fakt2000 database through OLE DB with one query over the Fakt table,
 * ordered by Fakturanr. Optional flag columns come from configured criteria through IIF, giving -1
 * when the criterion holds and 0 otherwise. GetDebtor accepts rows without a customer number and
 * then uses the invoice number instead. GetInvoice drops invoices dated before StartDate, and
 * OnInvoiceRead keeps the raw Status as an extra invoice property.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using Newtonsoft.Json;
    using ServiceContracts;

    /// <summary>
    /// Represents a Fakt2000 database importer
    /// </summary>
    public class Fakt2000Implementation : SqlImplementationBase<Fakt2000Settings>
    {
        public Fakt2000Implementation(Fakt2000Settings settings)
            : base(settings)
        { }

        protected override IDbConnection CreateConnection()
        {
            return new OleDbConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// Date values that arrive as strings are parsed day first, then month, then a four-digit
        /// year, separated by dots.
        /// </summary>
        protected override string StringDateFormat
        {
            get { return "dd.MM.yyyy"; }
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);
            // StartDate is applied here in code rather than in SQL. An invoice dated earlier than
            // StartDate returns null, while one dated exactly at StartDate is kept.
            if (Settings.StartDate.HasValue)
            {
                if (Settings.StartDate.Value > invoice.Date)
                {
                    return null;
                }
            }

            return invoice;
        }

        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, IList<InvoiceProperty> properties, Range range)
        {
            base.OnInvoiceRead(reader, invoice, properties, range);
            // The query selects f.Status unaliased, so its column name here is "Status".
            properties.Add("Fakt2000Status", ReadString(reader, "Status"));
        }

        protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            // The base is always called with true, whatever the caller passed, so a row without a
            // customer number still yields a debtor for the fallback below.
            var debtor = base.GetDebtor(reader, includeAddress, true);
            if (debtor != null && string.IsNullOrEmpty(debtor.Number))
            {
                // When the debtor number is not present in Customers, use InvoiceNumber in Fakt, because this
                // will be the export number.
                debtor.Number = ReadString(reader, "InvoiceNumber");
            }

            return debtor;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection,
            IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");

            string sql = "SELECT ";

            // These optional columns are placed before the fixed column list, and each ends with a
            // comma so the list stays valid whichever ones are present.
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                sql += " IIF((" + Settings.NoDebtorMonitoringCriteria + "),-1,0) AS NoDebtorMonitoring, ";
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                sql += " IIF((" + Settings.NoInvoiceMonitoringCriteria + "),-1,0) AS NoMonitoring, ";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                sql += " IIF((" + Settings.CashInvoiceCriteria + "),-1,0) AS CashInvoice, ";
            
            sql += 
@" f.Fakturanr AS InvoiceNumber,
f.Kundnr AS CustomerNumber,
f.Adresse AS Address1,
f.Adresse2 AS Address2,
f.Postnr AS ZipCode,
f.Sted AS City,
f.Navn AS Name,
f.Forfallsdato AS DueDate,
f.Fakturadato AS InvoiceDate,
f.Levdato AS DeliveryDate, 
f.Ladr AS DeliveryAddress1,
f.Ladr2 AS DeliveryAddress2, 
f.Lpostnr AS DeliveryZipCode, 
f.Lsted AS DeliveryCity,
f.[Pris inkl] AS Amount,
f.[Pris eks] AS NetAmount,
f.Moms AS VatAmount,
f.Status
FROM Fakt f 
Where f.Status <> 'O' ";

            // Open items are those whose Betalt text equals 'Nei'.
            if (exportOpenOnly) sql += " and f.Betalt = 'Nei'";

            // Both range bounds are inclusive and apply to Fakturanr.
            if (range.From.HasValue)
                sql += string.Format(" and f.Fakturanr >= {0}", range.From.Value);

            if (range.To.HasValue)
                sql += string.Format(" and f.Fakturanr <= {0}", range.To.Value);

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " and (" + Settings.SqlFilter + ") ";

            sql += " order by f.Fakturanr";

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = sql;

            return command;
        }
    }
}
