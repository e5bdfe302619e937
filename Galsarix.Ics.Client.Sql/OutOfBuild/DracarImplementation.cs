/*
 * Reads invoices for export from a SQL Server database and adjusts each row after the base
 * mapping. CreateSelectInvoicesCommand chooses between a customer-transaction query and an
 * order-header query. GetInvoice then prepends vehicle details to the invoice text and normalises
 * the address, payment-method flags and order number. In open-only mode, FetchInvoices drops
 * debtors whose open amounts cancel out. Both queries share the optional TOP, flag columns,
 * filter, inclusive invoice-number range and start date from Settings.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;

    public class DracarImplementation : SqlImplementationBase<DracarSettings>
    {
        public DracarImplementation(DracarSettings settings) : base(settings) {}

        /// <summary>
        /// In open-only mode, filtering is per debtor, not per invoice. A debtor's vouchers are all
        /// kept when their remainders sum to nonzero, using Amount where Remainder is null, and all
        /// are dropped otherwise. Example: an invoice with remainder 500 and a credit note with
        /// remainder -500 for the same debtor sum to 0, so neither is returned.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            if (exportOpenOnly)
            {
                // GroupBy reads the whole base sequence before yielding anything. Output comes
                // grouped by debtor, in order of each debtor's first appearance.
                foreach (var invoice in base.FetchInvoices(range, true).GroupBy(v => v.Debtor.Number).Where(g => g.Sum(v => v.Remainder ?? v.Amount) != 0))
                {
                    foreach (var item in invoice)
                    {
                        yield return item;
                    }
                }
            }
            else
            {
                foreach (var item in base.FetchInvoices(range, false))
                {
                    yield return item;
                }
            }
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);
            
            // Each prepend puts its line before the text built so far, so the final order is
            // registration number, year and model, mileage, then the original text. Trim drops the
            // trailing newline when the text was empty, e.g. mileage 45000 and no text give "45000
            // km".
            var mileage = ReadInt(reader, "Mileage");
            if (mileage > 0)
            {
                invoice.Text = (mileage + " km" + Environment.NewLine + invoice.Text).Trim();
            }

            var carModel = ReadString(reader, "CarModel");            
            if (!carModel.IsNullOrWhiteSpace())
            {
                var carYear = ReadString(reader, "CarYear");
                // A null year only leaves a leading space, which the Trim on this line removes.
                invoice.Text = (carYear + " " + carModel + Environment.NewLine + invoice.Text).Trim();
            }

            var carRegNo = ReadString(reader, "CarRegNo");
            if (!carRegNo.IsNullOrWhiteSpace())
            {
                invoice.Text = ("Regnr. " + carRegNo + Environment.NewLine + invoice.Text).Trim();
            }

            // When the first address line is empty and the second is not, the second moves up.
            // Rows without a debtor or address pass untouched.
            if (invoice.Debtor != null && invoice.Debtor.Address != null && string.IsNullOrEmpty(invoice.Debtor.Address.Address1) && !string.IsNullOrEmpty(invoice.Debtor.Address.Address2))
            {
                invoice.Debtor.Address.Address1 = invoice.Debtor.Address.Address2;
                invoice.Debtor.Address.Address2 = null;
            }

            // Exact, case-sensitive comparison; any other payment text leaves both flags as the
            // base set them.
            if (invoice.PaymentMethod == "Kontant")
            {
                invoice.CashInvoice = true;
            }
            else if (invoice.PaymentMethod == "Intern faktura")
            {
                invoice.NoMonitoring = true;
            }

            // An order number of "0" is treated as no order number.
            if (invoice.OrderNumber == "0")
            {
                invoice.OrderNumber = null;
            }

            return invoice;
        }

        /// <summary>
        /// Only the transaction query selects Remainder, so open-only exports always use it
        /// regardless of UseTransactions.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            return exportOpenOnly || Settings.UseTransactions ?
                this.CreateSelectTransactionsCommand(connection, transaction, range, exportOpenOnly) : 
                this.CreateSelectOrdersCommand(connection, transaction, range);
        }

        /// <summary>
        /// Reads invoiced order headers with their customer, so no payment state is available;
        /// throws when range is null.
        /// </summary>
        protected IDbCommand CreateSelectOrdersCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            var commandText = "SELECT ";

            if (Settings.MaximumRows.HasValue)
            {
                commandText += " TOP " + Settings.MaximumRows.Value;
            }

            // Each configured criterion becomes a 0/1 column; an empty criterion adds no column.
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria +") THEN 1 ELSE 0 END AS NoMonitoring, ";
            }
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END AS NoDebtorMonitoring, ";
            }
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                commandText += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END AS CashInvoice, ";
            }

            // NetAmount is gross minus VAT minus rounding, e.g. 1250 - 250 - 0.40 = 999.60. The
            // outer join keeps orders whose debit account matches no customer, with null name and
            // address. {0} and {1} receive the database name and ObjectOwner.
            commandText += @"
o.UNIQUE_IDENT SourceEntryId, 
o.ORDER_NUMBER OrderNumber, 
o.INVOICE_NUMBER InvoiceNumber, 
o.REGISTER_NUMBER CarRegNo, 
o.DEBIT_ACCOUNT CustomerNumber, 
o.DEPARTMENT DepartmentCode, 
o.SALESMAN SalesPerson,
o.INVOICE_DATE InvoiceDate, 
o.DUEDATE_1 DueDate, 
o.PAYMENT_TEXT PaymentMethod, 
(o.ORDERS_GROSSVALUE - o.TAX_SHARE - o.INVOICE_ROUNDED) NetAmount, 
o.TAX_SHARE VatAmount,
o.ORDERS_GROSSVALUE Amount,
o.INVOICE_ROUNDED Rounding,
c.NAME Name,
c.STREET_ADDR Address1, 
c.ADDR_2 Address2, 
c.ZIPCODE ZipCode, 
c.MAIL_ADDR City, 
o.MILEAGE, 
o.MODEL_TEXT CarModel, 
o.YEAR_MODEL CarYear
FROM [{0}].[{1}].[ORDER_HEADER] o 
LEFT OUTER JOIN [{0}].[{1}].[CUSTOMER] c ON c.CUSTOMER_NUMBER = o.DEBIT_ACCOUNT ";

            commandText +=  "WHERE o.INVOICE_NUMBER > 0 ";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " AND (" + Settings.SqlFilter + ") ";
            }

            // Both bounds are optional and inclusive, e.g. From 1000 alone selects invoice numbers
            // 1000 and up.
            if (range.From != null)
            {
                commandText += " AND o.INVOICE_NUMBER >= " + range.From.Value;
            }

            if (range.To != null)
            {
                commandText += " AND o.INVOICE_NUMBER <= " + range.To.Value;
            }

            if (Settings.StartDate.HasValue)
            {
                // Invariant culture keeps '/' separators whatever the thread culture.
                commandText += string.Format(" AND o.INVOICE_DATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
            }

            commandText += " ORDER BY o.INVOICE_NUMBER";

            commandText = string.Format(commandText, command.Connection.Database, Settings.ObjectOwner);

            command.CommandText = string.Format(commandText, command.Connection.Database, Settings.ObjectOwner);

            return command;
        }

        /// <summary>
        /// Reads ledger transactions with order-header data matched on voucher number as invoice
        /// number; throws when range is null.
        /// </summary>
        protected IDbCommand CreateSelectTransactionsCommand(IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly)
        {
            if (range == null) throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            var commandText = "SELECT ";

            if (Settings.MaximumRows.HasValue)
            {
                commandText += " TOP " + Settings.MaximumRows.Value;
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END AS NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END AS NoDebtorMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                commandText += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END AS CashInvoice, ";
            }
            
            // Remainder is sum plus paid, e.g. SUM_C_U 1000 and PAID_C_U -400 give 600; the same
            // expression drops settled rows below.
            if (exportOpenOnly)
            {
                commandText += "(t.SUM_C_U + t.PAID_C_U) Remainder, ";
            }

            // The inner join drops transactions without a customer. The outer join keeps those
            // without an order header, leaving CarRegNo, PaymentMethod, NetAmount, VatAmount,
            // Rounding and vehicle columns null.
            commandText += @"
t.UNIQUE_IDENT SourceEntryId, 
t.DOCUMENT_NO OrderNumber, 
t.VOUCHER_NO InvoiceNumber, 
o.REGISTER_NUMBER CarRegNo, 
t.CUSTOMER_NUMBER CustomerNumber, 
t.DEPARTMENT DepartmentCode, 
o.SALESMAN SalesPerson,
t.DOCUMENT_DATE InvoiceDate, 
t.DUE_DATE DueDate, 
o.PAYMENT_TEXT PaymentMethod, 
(o.ORDERS_GROSSVALUE - o.TAX_SHARE - o.INVOICE_ROUNDED) NetAmount, 
o.TAX_SHARE VatAmount,
t.SUM_C_U Amount,
t.COMMENT_CU Text, 
o.INVOICE_ROUNDED Rounding,
c.NAME Name,
c.STREET_ADDR Address1, 
c.ADDR_2 Address2, 
c.ZIPCODE ZipCode, 
c.MAIL_ADDR City, 
o.MILEAGE, 
o.MODEL_TEXT CarModel, 
o.YEAR_MODEL CarYear

FROM [{0}].[{1}].[CUSTOMER_TRANSACT] t 
INNER JOIN [{0}].[{1}].[CUSTOMER] c ON c.CUSTOMER_NUMBER = t.CUSTOMER_NUMBER
LEFT OUTER JOIN [{0}].[{1}].[ORDER_HEADER] o ON o.INVOICE_NUMBER = t.VOUCHER_NO
";

            if (exportOpenOnly)
            {
                commandText += "WHERE (t.SUM_C_U + t.PAID_C_U) <> 0 ";
            }
            else
            {
                // Gives every later filter a WHERE to follow with AND.
                commandText += "WHERE 1 = 1 ";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " AND (" + Settings.SqlFilter + ") ";
            }

            if (range.From.HasValue)
            {
                commandText += " AND t.VOUCHER_NO >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                commandText += " AND t.VOUCHER_NO <= " + range.To.Value;
            }

            if (Settings.StartDate.HasValue)
            {
                commandText += string.Format(" AND t.DOCUMENT_DATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
            }

            commandText += " ORDER BY t.VOUCHER_NO";

            commandText = string.Format(commandText, command.Connection.Database, Settings.ObjectOwner);

            command.CommandText = string.Format(commandText, command.Connection.Database, Settings.ObjectOwner);

            return command;
        }
    }
}
