/*
 * Reads invoices and payments from a SQL Server dealer database by building T-SQL text from the
 * settings, then shapes each row read. CreateSelectInvoicesCommand picks between two queries. The
 * customer-transaction query from CreateSelectTransactionsQuery serves open-only exports and
 * UseTransactions. Otherwise a union of the two order-header tables from CreateSelectOrdersCommand
 * is used. OnInvoiceRead gets the reader and invoice for each row, turns car columns into
 * properties and text lines, and normalizes address, payment method, order number and currency.
 * Payments reuse the transaction query with a subquery that supplies the related voucher as
 * InvoiceNumber, and GetPayment flips their sign.
 */
using Galsarix.Ics.Client.Sql;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Every query builder reads the inherited Settings, so row limit, criteria, SQL filter, start
    /// date and object owner apply to both the order and the transaction paths.
    /// </summary>
    public class DracarImplementation : SqlImplementationBase<DracarSettings>
    {
        public DracarImplementation(DracarSettings settings) : base(settings) { }

        /// <summary>
        /// For open-only exports, customers are kept or dropped as a whole. Vouchers are grouped by
        /// debtor number, and a group is yielded only if its remainders (amount when the remainder
        /// is null) sum to nonzero. An invoice of 500 and a credit of -500 for one customer sum to
        /// 0, so both are dropped.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            if (exportOpenOnly)
            {
                // GroupBy reads the whole base sequence before yielding the first group, and a
                // voucher with a null Debtor throws here.
                foreach (var vouchersPerCustomer in base.FetchInvoices(range, true).GroupBy(v => v.Debtor.Number))
                {
                    decimal total = vouchersPerCustomer.Sum(g => g.Remainder ?? g.Amount);
                    if (total != 0)
                    {
                        foreach (var member in vouchersPerCustomer)
                        {
                            yield return member;
                        }
                    }
                }
            }
            else
            {
                // Without the open-only flag, the base sequence passes through unchanged and still
                // lazily.
                foreach (var voucher in base.FetchInvoices(range, false))
                {
                    yield return voucher;
                }
            }
        }

        /// <summary>
        /// Reads columns by the aliases defined in the queries below, so renaming an alias there
        /// breaks the matching read here.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            var invoiceFileName = reader.ReadString("PrintedInvoiceName");
            // An attachment is built only when both a file reference name and a nonempty byte
            // payload are present.
            if (!string.IsNullOrEmpty(invoiceFileName))
            {
                var file = reader.ReadBytes("PrintedInvoiceFile");
                if (!file.IsNullOrEmpty())
                {
                    invoice.PrintedInvoice = new Attachment
                    {
                        File = file,
                        Name = invoiceFileName,
                        ContentType = reader.ReadString("PrintedInvoiceContentType")
                    };
                }
            }

            //Mileage
            var mileage = reader.ReadInt("Mileage");
            // Each block prepends its line to invoice.Text, so the final text runs in reverse
            // block order. Mileage 120000, year 2015, model X, plate AB12345 and empty text give
            // "Regnr. AB12345", "2015 X", "120000 km". Trim drops the trailing newline left by the
            // empty text.
            if (mileage > 0)
            {
                properties.Add("Dracar.CarMileage", mileage.ToString(CultureInfo.InvariantCulture));
                invoice.Text = (mileage + " km" + Environment.NewLine + invoice.Text).Trim();
            }

            //Car model
            var carModel = reader.ReadString("CarModel");
            // Year is added only alongside a model; a missing year leaves a leading space that
            // Trim removes.
            if (!carModel.IsNullOrWhiteSpace())
            {
                var carModelYear = reader.ReadString("CarYear");
                properties.Add("Dracar.CarInitialRegistrationYear", carModelYear);
                properties.Add("Dracar.CarModel", carModel.ToString(CultureInfo.InvariantCulture));
                invoice.Text = (carModelYear + " " + carModel + Environment.NewLine + invoice.Text).Trim();
            }

            //Car license number
            var carRegNo = reader.ReadString("CarRegNo");
            // On the order path, CarRegNo is filled only for ORDER_HEADER rows and is NULL for
            // vehicle orders.
            if (!carRegNo.IsNullOrWhiteSpace())
            {
                properties.Add("Dracar.CarLicenseNumber", carRegNo);
                invoice.Text = ("Regnr. " + carRegNo + Environment.NewLine + invoice.Text).Trim();
            }

            //Copy address2 to address1 if nessecary
            if (invoice.Debtor?.Address != null && string.IsNullOrEmpty(invoice.Debtor.Address.Address1) && !string.IsNullOrEmpty(invoice.Debtor.Address.Address2))
            {
                // Promotes Address2 into an empty Address1 and clears Address2, so the line is
                // neither blank first nor printed twice.
                invoice.Debtor.Address.Address1 = invoice.Debtor.Address.Address2;
                invoice.Debtor.Address.Address2 = null;
            }

            //Cash invoice
            if (invoice.PaymentMethod == "Kontant")
            {
                // Exact literal match on the PAYMENT_TEXT value; any other spelling or casing
                // falls through.
                invoice.CashInvoice = true;
            }

            //Internal invoice
            else if (invoice.PaymentMethod == "Intern faktura")
            {
                // Because this is an else-if, a row matched as cash never gets NoMonitoring set
                // here.
                invoice.NoMonitoring = true;
            }

            //Order number
            if (invoice.OrderNumber == "0")
            {
                // An order number of "0" is treated as no order number.
                invoice.OrderNumber = null;
            }

            //Currency
            if (string.IsNullOrEmpty(invoice.Currency))
            {
                // An empty currency defaults to NOK.
                invoice.Currency = "NOK";
            }
        }


        /// <summary>
        /// Open-only exports always take the transaction path, because only it selects the
        /// Remainder column. Passing null as invoiceNumberSql makes t.VOUCHER_NO the invoice
        /// number.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (exportOpenOnly || Settings.UseTransactions)
            {
                return connection.CreateCommand(transaction, CreateSelectTransactionsQuery(range, exportOpenOnly, null, connection.Database));
            }
            else
            {
                return CreateSelectOrdersCommand(connection, transaction, range);
            }
        }

        /// <summary>
        /// Unions ORDER_HEADER rows prefixed 'o' with VEH_ORDER_HEADER rows prefixed 'v', so
        /// SourceEntryId stays distinct across both tables, then joins CUSTOMER. A null range
        /// throws ArgumentNullException.
        /// </summary>
        protected IDbCommand CreateSelectOrdersCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            var commandText = "SELECT ";
            if (Settings.MaximumRows != null)
            {
                commandText = commandText + " TOP " + Settings.MaximumRows.Value;
            }

            // Each criterion is a raw SQL predicate from settings, turned into a 0/1 flag column.
            // The trailing comma lets the fixed column list follow.
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText = commandText + "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END AS NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText = commandText + "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END AS NoDebtorMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                commandText = commandText + "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END AS CashInvoice, ";
            }

            // IsPrivatePerson inverts COMPANY. The phone columns fall back through the alternates
            // with nested ISNULL.
            commandText +=
@"
c.NAME Name,
c.STREET_ADDR Address1, 
c.ADDR_2 Address2, 
c.ZIPCODE ZipCode, 
c.MAIL_ADDR City,
CASE WHEN c.COMPANY = 1 THEN 0 ELSE 1 END IsPrivatePerson, 
c.E_MAIL_ADDRESS Email, 
ISNULL(ISNULL(c.MOBILE_PHONE, c.MOBILE_PHONE_2), c.MOBILE_PHONE_3) CellPhone, 
ISNULL(c.PHONE_1, c.PHONE_2) Phone, 
c.CUSTOMER_GROUP CustomerGroup, 
o.*"
;
            if (Settings.GetPrintedInvoices)
            {
                commandText +=
@",  pci.FileReference PrintedInvoiceName,
                              pcf.PrintFile PrintedInvoiceFile";
            }
            // {0} and {1} are placeholders for the database and object owner, filled by
            // string.Format at the end. NetAmount is gross minus tax minus rounding, e.g. 1250 -
            // 250 - 0.40 = 999.60.
            commandText += @" FROM (SELECT
        'o' + CAST(UNIQUE_IDENT as nvarchar) SourceEntryId, 
        ORDER_NUMBER OrderNumber, 
        INVOICE_NUMBER InvoiceNumber, 
        REGISTER_NUMBER CarRegNo, 
        DEBIT_ACCOUNT CustomerNumber, 
        DEPARTMENT DepartmentCode, 
        SALESMAN SalesPerson,
        INVOICE_DATE InvoiceDate, 
        DUEDATE_1 DueDate, 
        PAYMENT_TEXT PaymentMethod, 
        (ORDERS_GROSSVALUE - TAX_SHARE - INVOICE_ROUNDED) NetAmount, 
        TAX_SHARE VatAmount,
        ORDERS_GROSSVALUE Amount,
        INVOICE_ROUNDED Rounding,
        MILEAGE, 
        MODEL_TEXT CarModel, 
        YEAR_MODEL CarYear,
        REFERENCE_DATE,
        REFERENCE_NUMBER
        FROM [{0}].[{1}].[ORDER_HEADER] ";

            // The INVOICE_CODE filter applies only to order headers. Vehicle orders have no net,
            // VAT, rounding or car columns, so those are NULL. UNION also removes duplicate rows.
            commandText +=
@"
        WHERE INVOICE_CODE <> '1'

        UNION SELECT 
        'v' + CAST(UNIQUE_IDENT as nvarchar) SourceEntryId, 
        ORDER_NUMBER OrderNumber, 
        INVOICE_NUMBER InvoiceNumber, 
        NULL CarRegNo, 
        DEBIT_ACCOUNT CustomerNumber, 
        DEPARTMENT DepartmentCode, 
        SALESMAN SalesPerson,
        INVOICE_DATE InvoiceDate, 
        DUEDATE_1 DueDate, 
        PAYMENT_TEXT PaymentMethod, 
        NULL NetAmount, 
        NULL VatAmount,
        ORDER_SUM_VO Amount,
        NULL Rounding,
        NULL MILEAGE, 
        NULL CarModel, 
        NULL CarYear,
        NULL REFERENCE_NUMBER,
        NULL REFERENCE_DATE
        FROM [{0}].[{1}].[VEH_ORDER_HEADER]) o
LEFT OUTER JOIN [{0}].[{1}].[CUSTOMER] c ON c.CUSTOMER_NUMBER = o.CustomerNumber ";

            if (Settings.GetPrintedInvoices)
            {
                // A print copy matches on the invoice number zero-padded to seven digits, an
                // underscore, and the invoice date as yyyymmdd (style 112). Invoice 4521 gives
                // 0004521_ followed by the eight date digits.
                commandText +=
                    @"
LEFT JOIN PRINT_COPY_INFORMATION pci ON FORMAT(InvoiceNumber, '0000000') + '_' + CONVERT(VARCHAR(10), InvoiceDate, 112) = pci.DocumentIdentifier 
LEFT JOIN PRINT_COPY_FILE pcf ON pcf.PrintID = pci.PrintID ";
            }

            // InvoiceNumber > 0 keeps only invoiced orders; the range bounds below are inclusive.
            commandText +=
@"WHERE o.InvoiceNumber > 0";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText = commandText + " AND (" + Settings.SqlFilter + ") ";
            }

            if (range.From != null)
            {
                commandText = commandText + " AND o.InvoiceNumber >= " + range.From;
            }

            if (range.To != null)
            {
                commandText = commandText + " AND o.InvoiceNumber <= " + range.To;
            }

            if (Settings.StartDate != null)
            {
                // StartDate is written as yyyy/MM/dd in invariant culture, independent of the
                // machine's locale.
                commandText += $" AND o.InvoiceDate >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";
            }

            commandText += " ORDER BY o.InvoiceNumber";
            // Fills {0} with the connection's database name and {1} with ObjectOwner.
            commandText = string.Format(commandText, command.Connection.Database, Settings.ObjectOwner);
            command.CommandText = string.Format(commandText, command.Connection.Database, Settings.ObjectOwner);
            return command;
        }

        /// <summary>
        /// Returns query text only; callers wrap it in a command. A given invoiceNumberSql replaces
        /// t.VOUCHER_NO as the InvoiceNumber expression and in the print-copy join. VoucherNumber,
        /// the range filter and the ordering still use t.VOUCHER_NO.
        /// </summary>
        public string CreateSelectTransactionsQuery(Range range, bool exportOpenOnly, string invoiceNumberSql, string database)
        {
            // A DOCUMENT_DATE not after 1900/01/01 counts as unset, and BOOKKEEP_DATE is used
            // instead. The same expression feeds both the select and the StartDate filter.
            var invoiceDateSelect = "CASE WHEN t.DOCUMENT_DATE > '1900/01/01' THEN t.DOCUMENT_DATE ELSE t.BOOKKEEP_DATE END";

            var commandText = "SELECT ";
            if (Settings.MaximumRows != null)
            {
                commandText = commandText + " TOP " + Settings.MaximumRows.Value;
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText = commandText + "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END AS NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText = commandText + "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END AS NoDebtorMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                commandText = commandText + "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END AS CashInvoice, ";
            }

            if (exportOpenOnly)
            {
                // Remainder is SUM_C_U + PAID_C_U, so 1000 billed with -400 paid leaves 600.
                commandText += "(t.SUM_C_U + t.PAID_C_U) Remainder, ";
            }

            var invoiceNumberSelect = invoiceNumberSql.GetValueOrDefault("t.VOUCHER_NO");
            commandText = commandText + " " + invoiceNumberSelect + @" AS InvoiceNumber, 
t.VOUCHER_NO AS VoucherNumber, 
t.UNIQUE_IDENT SourceEntryId, 
t.DOCUMENT_NO OrderNumber, 
o.REGISTER_NUMBER CarRegNo, 
t.CUSTOMER_NUMBER CustomerNumber, 
t.DEPARTMENT DepartmentCode, 
ISNULL(o.SALESMAN, v.SALESMAN) SalesPerson,
" + invoiceDateSelect + @" InvoiceDate, 
t.DUE_DATE DueDate, 
ISNULL(o.PAYMENT_TEXT, v.PAYMENT_TEXT) PaymentMethod, 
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
c.E_MAIL_ADDRESS Email, 
ISNULL(ISNULL(c.MOBILE_PHONE, c.MOBILE_PHONE_2), c.MOBILE_PHONE_3) CellPhone, 
ISNULL(c.PHONE_1, c.PHONE_2) Phone, 
c.CUSTOMER_GROUP CustomerGroup,  
o.MILEAGE, 
o.MODEL_TEXT CarModel, 
o.YEAR_MODEL CarYear";

            if (Settings.GetPrintedInvoices)
            {
                commandText +=
                    @",  pci.FileReference PrintedInvoiceName,
                              pcf.PrintFile PrintedInvoiceFile";
            }

            // CUSTOMER is inner-joined, so a transaction without a matching customer row is
            // excluded. Both order tables are left-joined on invoice number, and ISNULL above
            // prefers ORDER_HEADER over VEH_ORDER_HEADER.
            commandText = commandText + @"

FROM [" + database + "].[" + Settings.ObjectOwner + @"].[CUSTOMER_TRANSACT] t 
INNER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].[CUSTOMER] c ON c.CUSTOMER_NUMBER = t.CUSTOMER_NUMBER
LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].[ORDER_HEADER] o ON o.INVOICE_NUMBER = t.VOUCHER_NO
LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].[VEH_ORDER_HEADER] v ON v.INVOICE_NUMBER = t.VOUCHER_NO
";

            if (Settings.GetPrintedInvoices)
            {
                commandText +=
                    @"
LEFT JOIN PRINT_COPY_INFORMATION pci ON (FORMAT(" + invoiceNumberSelect + ", '0000000') + '_' + CONVERT(VARCHAR(10), t.DOCUMENT_DATE, 112)) = pci.DocumentIdentifier\r\nLEFT JOIN PRINT_COPY_FILE pcf ON pcf.PrintID = pci.PrintID ";
            }

            if (exportOpenOnly)
            {
                // Same expression as Remainder, so only rows with a nonzero remainder are
                // returned.
                commandText += "WHERE (t.SUM_C_U + t.PAID_C_U) <> 0 ";
            }
            else
            {
                // WHERE 1 = 1 lets every following condition start with AND.
                commandText += "WHERE 1 = 1 ";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText = commandText + " AND (" + Settings.SqlFilter + ") ";
            }

            if (range.From != null)
            {
                commandText = commandText + " AND t.VOUCHER_NO >= " + range.From;
            }

            if (range.To != null)
            {
                commandText = commandText + " AND t.VOUCHER_NO <= " + range.To;
            }

            if (Settings.StartDate != null)
            {
                commandText = commandText + " AND " + invoiceDateSelect + " >= '" + Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "'";
            }

            commandText += " ORDER BY t.VOUCHER_NO";
            return commandText;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            // Payments use the transaction query, not the order union, whatever UseTransactions
            // says.
            return CreatePaymentsCommand(connection, transaction, range);
        }

        protected override DateTime GetPaymentDate(IDataReader reader)
        {
            // The date comes from the InvoiceDate alias of the transaction query; a row without a
            // date throws.
            return (ReadDate(reader, "InvoiceDate") ?? throw new Exception("Failed to get payment date"));
        }

        protected override string GetPaymentNumber(IDataRecord reader)
        {
            // VoucherNumber is the transaction's own voucher; in the payment query, InvoiceNumber
            // holds the related voucher instead.
            return reader.ReadString("VoucherNumber");
        }

        protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
        {
            var p = base.GetPayment(reader, debtor);
            // Flips the sign of the amount the base read, e.g. -400 becomes 400.
            p.Amount = -p.Amount;

            if (string.IsNullOrEmpty(p.Currency))
            {
                // An empty currency defaults to NOK, as for invoices.
                p.Currency = "NOK";
            }

            return p;
        }

        /// <summary>
        /// Public access to the order-header query builder.
        /// </summary>
        public IDbCommand CreateOrdersCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            return CreateSelectOrdersCommand(connection, transaction, range);
        }

        public IDbCommand CreatePaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            // The subquery takes another transaction sharing INT_VOUCHER_NO and reports its
            // voucher as InvoiceNumber. TOP 1 without ORDER BY returns any one of several matches,
            // and NULL when none exists.
            return connection.CreateCommand(transaction, CreateSelectTransactionsQuery(range, false, "(SELECT top 1 VOUCHER_NO FROM CUSTOMER_TRANSACT ct WHERE ct.INT_VOUCHER_NO = t.INT_VOUCHER_NO AND ct.VOUCHER_NO <> t.VOUCHER_NO)", connection.Database));
        }
    }
}
