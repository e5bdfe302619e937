/*
 * Generates Oracle SQL that reads invoices from BEREN views and runs it over an ODBC connection.
 * GenerateSqlQueryGetInvoicesPartial produces the same select twice, once for customer order
 * invoices and once for instant invoices. GenerateSqlQueryGetInvoices unions the two, sorts them
 * and can cap the row count. OnInvoiceRead then moves foreign-currency invoices to domestic
 * amounts, using columns that the instant-invoice half leaves NULL. Three criteria settings are
 * rejected before any command is built.
 */
using System.Data;
using System.Data.Odbc;
using Galsarix.Ics.Client.Sql;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Ifs is based on OracleSQL
    /// </summary>
    [Description("Ifs is based on OracleSQL")]
    public class IfsImplementation : OracleSqlImplementationBase<IfsSettings>
    {
        public IfsImplementation(IfsSettings settings) : base(settings)
        {
            
        }

        /// <summary>
        /// The flag selects the source view and one of two alias sets: I, AI, CI, PI or O, AO, CO,
        /// PO. Columns selected as NULL for instant invoices keep both halves' column lists the
        /// same, which UNION requires.
        /// </summary>
        protected static string GenerateSqlQueryGetInvoicesPartial(IfsSettings settings, Range range, bool exportOpenOnly, bool fetchFromInstantInvoices)
        {
            string prefix = fetchFromInstantInvoices ? "I" : "O";
            string addressPrefix = fetchFromInstantInvoices ? "AI" : "AO";
            string customerInfoprefix = fetchFromInstantInvoices ? "CI" : "CO";
            string paymentPlanPrefix = fetchFromInstantInvoices ? "PI" : "PO";

            // InvoiceNumber joins series and number, so series CD with number 1001 gives CD1001.
            // In open-only mode Remainder is the open amount. Otherwise it is gross minus the
            // advance matched amount, so 1250 minus 250 gives 1000. Because the address key test
            // sits in WHERE, an invoice with no address row matching INVOICE_ADDRESS_ID is left
            // out despite the outer join.
            var statement = $@"
            select
            	
                CONCAT({prefix}.SERIES_ID, {prefix}.INVOICE_NO) as InvoiceNumber,
                
                {prefix}.INVOICE_DATE as InvoiceDate,
                {prefix}.DUE_DATE as DueDate,
                {prefix}.CREATORS_REFERENCE as OrderNumber,

                {prefix}.IDENTITY as CustomerNumber,
	            {prefix}.NAME as Name,
	            {addressPrefix}.ADDRESS1 as Address1,
	            {addressPrefix}.ADDRESS2 as Address2,
                {addressPrefix}.ZIP_CODE as ZipCode,
                {addressPrefix}.CITY as City,
                {addressPrefix}.COUNTRY AS Country, 
                {addressPrefix}.COUNTRY_DB AS CountryCode, 
                {customerInfoprefix}.ASSOCIATION_NO as OrganisationNumber,

                {prefix}.CURRENCY as CurrencyCode,

                {(fetchFromInstantInvoices ? "NULL" : prefix + ".NET_DOM_AMOUNT")} as DomNetAmount,
                {(fetchFromInstantInvoices ? "NULL" : prefix + ".VAT_DOM_AMOUNT")} as DomVatAmount,

                {prefix}.NET_AMOUNT as NetAmount,
                {prefix}.VAT_AMOUNT as VatAmount,
                {prefix}.GROSS_AMOUNT as Amount,
                {(fetchFromInstantInvoices ? "NULL" : prefix + ".OUR_REFERENCE")} as OurReference,

                {prefix}.INVOICE_ID as SourceEntryId,
                {prefix}.NCF_REFERENCE as KID,

                {(exportOpenOnly ? paymentPlanPrefix + ".OPEN_AMOUNT as Remainder," : "(" + prefix + ".GROSS_AMOUNT - " + paymentPlanPrefix + ".ADVANCE_INVOICE_MATCHED_AMOUNT) as Remainder,")}
                {paymentPlanPrefix}.ADVANCE_INVOICE_MATCHED_AMOUNT as PrePaidAmount

            from

                BEREN.{(fetchFromInstantInvoices ? "INSTANT_INVOICE" : "CUSTOMER_ORDER_INV_HEAD_UIV")} {prefix}
                left outer join BEREN.CUSTOMER_INFO {customerInfoprefix}
                    on {customerInfoprefix}.CUSTOMER_ID = {prefix}.IDENTITY
                left outer join BEREN.CUSTOMER_INFO_ADDRESS {addressPrefix}
                    on {addressPrefix}.CUSTOMER_ID = {customerInfoprefix}.CUSTOMER_ID
                left outer join BEREN.PAYMENT_PLAN_CFV {paymentPlanPrefix}
	                on {paymentPlanPrefix}.INVOICE_ID = {prefix}.INVOICE_ID

            where

                {addressPrefix}.ADDRESS_ID = {prefix}.INVOICE_ADDRESS_ID
            ";

            if (exportOpenOnly)
            {
                // Any non-zero open amount is kept, negative ones included. A row with no payment
                // plan has a NULL OPEN_AMOUNT and fails this test.
                statement += $@" and {paymentPlanPrefix}.OPEN_AMOUNT <> 0";
            }

            if (!string.IsNullOrEmpty(settings.SqlFilter))
            {
                // The same filter text goes into both halves, even though their aliases differ (O
                // versus I, and so on).
                statement += " and (" + settings.SqlFilter + ")";
            }

            if (range.From.HasValue || range.To.HasValue)
            {
                // The series filter applies only together with a number bound. The number format,
                // rendered by FormatString with an empty argument and with its quotes doubled,
                // must then equal SERIES_ID.
                if (!range.NumberFormat.IsNullOrEmpty())
                {
                    statement += $" and {prefix}.SERIES_ID = '{range.NumberFormat.FormatString(string.Empty)?.Replace("'", "''")}'";
                }

                if (range.From.HasValue)
                {
                    // Bounds compare INVOICE_NO alone, without the series, and are written as bare
                    // numbers.
                    statement += $" and {prefix}.INVOICE_NO >= " + range.From;
                }

                if (range.To.HasValue)
                {
                    statement += $" and {prefix}.INVOICE_NO <= " + range.To;
                }
            }

            if (settings.StartDate.HasValue)
            {
                // Written as an Oracle DATE literal in yyyy-MM-dd form.
                statement += $" and {prefix}.INVOICE_DATE >= DATE '" + settings.StartDate.Value.ToString("yyyy-MM-dd") + "'";
            }

            if (settings.CompanyId.HasValue)
            {
                statement += $" and {prefix}.COMPANY = " + settings.CompanyId.Value;
            }

            return statement;
        }

        /// <summary>
        /// Every filter is already inside each half. The UNION also removes duplicate rows, both
        /// across and within the halves.
        /// </summary>
        public static string GenerateSqlQueryGetInvoices(IfsSettings settings, Range range, bool exportOpenOnly)
        {
            string statement = $@"
                ({GenerateSqlQueryGetInvoicesPartial(settings, range, exportOpenOnly, false)})
                UNION
                ({GenerateSqlQueryGetInvoicesPartial(settings, range, exportOpenOnly, true)})";

            // Oracle folds the unquoted alias InvoiceNumber to INVOICENUMBER, which is the name
            // this ORDER BY uses on the derived table.
            statement = $"select * from ({statement}) order by INVOICENUMBER";

            if (settings.MaximumRows.HasValue)
            {
                // ROWNUM is applied in an outer select after ORDER BY, so the limited rows are
                // the lowest invoice numbers.
                statement = $"select * from ({statement})" + string.Format(" where ROWNUM <= {0}", settings.MaximumRows);
            }

            return statement;
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new OdbcConnection(Settings.ConnectionString);
        }
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            // Nothing is changed when domestic currency is off, the invoice is already in the
            // domestic currency, or it has no domestic amounts (instant invoices), which keep their
            // own currency and amounts. NOK is used when no domestic currency code is set.
            if (!Settings.UseDomesticCurrency || invoice.Currency == Settings.DomesticCurrencyCode.GetValueOrDefault("NOK"))
            { return; }
            if (!reader.ReadDecimal("DomNetAmount").HasValue)
            { return; }

            // The original currency and the foreign net and VAT amounts are saved as properties
            // before the amounts are overwritten.
            properties.AddOrCreate("Ifs.OriginalForegnCurrency", invoice.Currency);
            properties.AddOrCreate("Ifs.OriginalNetAmountForeignCurrency", invoice.NetAmount.ToAmountString());
            properties.AddOrCreate("Ifs.OriginalVatAmountForeignCurrency", invoice.VatAmount.ToAmountString());

            invoice.NetAmount = reader.ReadDecimal("DomNetAmount");
            invoice.VatAmount = reader.ReadDecimal("DomVatAmount");
            // Instant invoices, whose DomNetAmount is null, returned above and never reach this.
            if (!invoice.NetAmount.HasValue)
            {
                throw new Exception("Could not get net amount from invoice number " + invoice.NumberFormatted);
            }

            // Amount is rebuilt from the domestic parts, so net 800 plus VAT 200 gives 1000.
            // Without domestic VAT, Amount equals net.
            if (invoice.VatAmount.HasValue)
            {
                invoice.Amount = invoice.NetAmount.Value + invoice.VatAmount.Value;
            }
            else
            {
                invoice.Amount = invoice.NetAmount.Value;
            }

            // The currency is switched last, so the exception above leaves the currency as it was
            // read.
            invoice.Currency = Settings.DomesticCurrencyCode.GetValueOrDefault("NOK");
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // Rejects a null range or any of the three criteria settings before a command is
            // created.
            if (range == null) { throw new ArgumentNullException(nameof(range)); }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                throw new NotSupportedException($"{nameof(Settings.NoInvoiceMonitoringCriteria)} is not supported");
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                throw new NotSupportedException($"{nameof(Settings.NoDebtorMonitoringCriteria)} is not supported");
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                throw new NotSupportedException($"{nameof(Settings.CashInvoiceCriteria)} is not supported");
            }

            var invoicesCommand = connection.CreateCommand();
            invoicesCommand.Transaction = transaction;

            invoicesCommand.CommandText = GenerateSqlQueryGetInvoices(Settings, range, exportOpenOnly);

            return invoicesCommand;
        }
    }
}
