/*
 * Fetches invoice headers from a SQL Server database whose schema varies, probing it once per
 * instance before the first fetch. Configure sets two flags that the query builders read:
 * _hasCustomerId picks how customers are joined, and _useInvoicesView switches from joined tables
 * to an Invoice view. CreateSelectInvoicesCommand chooses one of the two query texts. Both follow
 * the same pattern: optional leading columns, fixed columns, then filters and ordering.
 */
using System;

namespace Galsarix.Ics.Client.Sql
{
    using System.Collections.Generic;
    using System.Data;
    using Galsarix.Ics.ServiceContracts;

    public class TouchSoftImplementation : SqlImplementationBase<TouchSoftSettings>
    {
        /// <summary>
        /// Set only after Configure returns, so if Configure throws outside its try blocks, probing
        /// is tried again on the next fetch.
        /// </summary>
        private bool _isConfigured;
        private bool _hasCustomerId;
        private bool _useInvoicesView;

        public TouchSoftImplementation(TouchSoftSettings settings)
            : base(settings)
        {
        }

        protected override IReadOnlyCollection<Invoice> FetchWcfInvoices(
            Range range,
            bool exportOpenOnly,
            IDbConnection connection,
            IDbTransaction transaction)
        {
            if (!this._isConfigured)
            {
                this.Configure(connection, transaction);
                this._isConfigured = true;
            }

            return base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);
        }

        /// <summary>
        /// Runs two probes and swallows their errors. If a non-null CustomerID is found, customers
        /// are joined by ID and the view is not used. Otherwise the table itself is read: success,
        /// even with no rows, keeps the table query, and only an error from that read selects the
        /// view.
        /// </summary>
        private void Configure(IDbConnection connection, IDbTransaction transaction)
        {
            IDbCommand command = connection.CreateCommand(
                transaction,
                $@"SELECT top 1 CustomerID FROM [{connection.Database}].[{this.Settings.ObjectOwner}].[OrdreHoder] WHERE CustomerID IS NOT NULL");
            try
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    // If ReadString returns null, or the column is missing and the query throws
                    // into the catch, the flag stays false and the table probe runs.
                    if (reader.Read() && reader.ReadString("CustomerID") != null)
                    {
                        this._hasCustomerId = true;
                        return;
                    }
                }
            }
            catch
            {
            }

            command = connection.CreateCommand(
                transaction,
                $@"SELECT top 3 * FROM [{connection.Database}].[{this.Settings.ObjectOwner}].[OrdreHoder]");

            try
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        this._useInvoicesView = false;
                    }
                }
            }
            catch
            {
                this._useInvoicesView = true;
            }
        }

        protected override IDbCommand CreateSelectInvoicesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            bool exportOpenOnly,
            Range range)
        {
            // Only full exports are built; an open-only request fails before any SQL is made.
            if (exportOpenOnly)
            {
                throw new NotSupportedException("exportOpenOnly is not supported");
            }

            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            string commandText = this._useInvoicesView
                ? this.CreateSelectInvoicesFromViewQuery(connection.Database, range)
                : this.CreateSelectInvoicesQuery(connection.Database, range);

            return connection.CreateCommand(transaction, commandText);
        }

        /// <summary>
        /// Each optional CASE column ends with a comma because the fixed column list always follows
        /// it, and each gives 1 when its criterion holds and 0 otherwise. A MaximumRows of 50
        /// becomes TOP 50 right after SELECT.
        /// </summary>
        private string CreateSelectInvoicesQuery(string database, Range range)
        {
            string commandText = "SELECT ";
            if (this.Settings.MaximumRows.HasValue)
            {
                commandText += $"TOP {this.Settings.MaximumRows.Value} ";
            }

            if (!string.IsNullOrEmpty(this.Settings.CashInvoiceCriteria))
            {
                commandText += "CASE WHEN (" + this.Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            }

            if (!string.IsNullOrEmpty(this.Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += "CASE WHEN (" + this.Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(this.Settings.NoDebtorMonitoringCriteria))
            {
                commandText += "CASE WHEN (" + this.Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }

            // DueDate adds the payment term value VerdiTall2 to the invoice date. With a datetime
            // DatoTid, a term of 14 gives a date 14 days later. The term comes from the Parameter
            // row whose VerdiTall1 matches the customer's BetalingsBet.
            commandText += @"o.FakturaNr InvoiceNumber,
k.KundeNr CustomerNumber,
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

            // Customers are joined on ID when the probe found CustomerID values, and on KundeNr
            // otherwise. The inner joins drop invoices whose customer or payment terms row is
            // missing, and FakturaNr > 0 drops rows with a zero or negative number.
            commandText += $"FROM [{database}].[{this.Settings.ObjectOwner}].[OrdreHoder] o " +
                           $"INNER JOIN [{database}].[{this.Settings.ObjectOwner}].[Kunder] k " +
                           $"ON " + (this._hasCustomerId ? "k.ID = o.CustomerID " : "k.KundeNr = o.KundeNr ") +
                           $"INNER JOIN [{database}].[{this.Settings.ObjectOwner}].[Parameter] pt ON pt.Gruppe='Betalingsbet' AND pt.VerdiTall1 = k.BetalingsBet " +
                           $"where o.FakturaNr > 0";

            if (!string.IsNullOrEmpty(this.Settings.SqlFilter))
            {
                commandText += " and (" + this.Settings.SqlFilter + ")";
            }

            // Both range bounds are inclusive: From 100 and To 200 give >= 100 and <= 200. A
            // missing bound adds no clause.
            if (range.From.HasValue)
            {
                commandText += " and o.FakturaNr >= " + range.From.Value.ToString();
            }

            if (range.To.HasValue)
            {
                commandText += " and o.FakturaNr <= " + range.To.Value.ToString();
            }

            if (this.Settings.StartDate.HasValue)
            {
                // The start date is written as quoted yyyy-MM-dd text and compared with the
                // invoice date.
                commandText += $" AND o.DatoTid >= '{this.Settings.StartDate.Value:yyyy-MM-dd}'";
            }

            commandText += " order by o.FakturaNr";

            return commandText;
        }

        /// <summary>
        /// Same shape as the table query, but reads everything from the Invoice view. It has no
        /// DebtorReference column, and it renames the view's Adress1 and Adress2 columns to
        /// Address1 and Address2.
        /// </summary>
        public string CreateSelectInvoicesFromViewQuery(string database, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            string commandText = "SELECT ";
            if (this.Settings.MaximumRows.HasValue)
            {
                commandText += $"TOP {this.Settings.MaximumRows.Value} ";
            }

            if (!string.IsNullOrEmpty(this.Settings.CashInvoiceCriteria))
            {
                commandText += "CASE WHEN (" + this.Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            }

            if (!string.IsNullOrEmpty(this.Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += "CASE WHEN (" + this.Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(this.Settings.NoDebtorMonitoringCriteria))
            {
                commandText += "CASE WHEN (" + this.Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }

            commandText += @"InvoiceNumber,
CustomerNumber,
Name,
Adress1 AS Address1,
Adress2 AS Address2,
ZipCode,
City,
Phone, 
Email, 
OrganisationNumber, 
InvoiceDate,
DueDate, 
PaymentMethod, 
VatAmount,
Rounding, 
Amount ";

            commandText += $"FROM [{database}].[{this.Settings.ObjectOwner}].[Invoice] i where i.InvoiceNumber > 0";

            if (!string.IsNullOrEmpty(this.Settings.SqlFilter))
            {
                commandText += " and (" + this.Settings.SqlFilter + ")";
            }

            if (range.From.HasValue)
            {
                commandText += " and i.InvoiceNumber >= " + range.From.Value.ToString();
            }

            if (range.To.HasValue)
            {
                commandText += " and i.InvoiceNumber <= " + range.To.Value.ToString();
            }

            if (this.Settings.StartDate.HasValue)
            {
                commandText += $" AND i.InvoiceDate >= '{this.Settings.StartDate.Value:yyyy-MM-dd}'";
            }

            commandText += " ORDER BY i.InvoiceNumber";

            return commandText;
        }
    }
}
