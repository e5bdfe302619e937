/*
 * Turns the invoice fetch into a fetch of Visma Business product structures.
 * GetFetchInvoiceCommand replaces the text of the command it is handed with a SELECT over Struct
 * joined to Prod, aliasing the columns to invoice fields. GetInvoice then copies that query's
 * MainProductNumber and Revision columns into each invoice's properties. Each row's creation date
 * and time, joined into one string, serves as the voucher number, range key, cut-off and sort
 * order.
 */
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;
using System;
using System.ComponentModel;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    [Description("VismaBusiness: Get articles structures")]
    public class VismaBusinessFetchArticleStructureExtender : IFetchInvoiceCommandExtender, IGetInvoiceExtender
    {
        public VismaBusinessSettings Settings { get; }
        public VismaBusinessFetchArticleStructureExtender(VismaBusinessSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Rejects order-module settings and exportOpenOnly. range.NumberFormat must be empty,
        /// because the range bounds are compared with the date-time string.
        /// </summary>
        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand command, bool exportOpenOnly, Range range)
        {
            if(connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if(command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if(Settings.UseOrderModule)
            {
                throw new NotSupportedException("Getting invoices from order module is not supported");
            }

            if(exportOpenOnly)
            {
                throw new NotSupportedException("Export open only is not supported");
            }
            // CreDt followed by CreTm left-padded to four digits, so CreTm 930 adds "0930". This
            // matches the yyyyMMddHHmm cut-off below when CreDt holds yyyyMMdd digits.
            string dateTime = "(cast(s.CreDt as varchar) + RIGHT('0000' + cast(s.CreTm as varchar),4))";
            // Text falls back to the product's description when the structure's own description is
            // empty. VoucherType is the constant 15 for every row.
            command.CommandText = $@"
SELECT {(Settings.MaximumRows != null ? $"TOP {Settings.MaximumRows}" : "")} 
    s.CreDt InvoiceDate, 
    {dateTime} VoucherNumber, 
    s.SubProd FormattedNumber,
    CASE WHEN ISNULL(s.Descr,'') <> '' THEN s.Descr ELSE p.Descr END Text,
    s.ProdNo MainProductNumber, 
    s.Inf Revision, 
    {15} VoucherType";

            // DepartmentDimension names both a Struct column and a table whose Nm gives the
            // department. Both are inserted into the SQL as given.
            if (!String.IsNullOrEmpty(Settings.DepartmentDimension))
            {
                command.CommandText = command.CommandText + ", s." + Settings.DepartmentDimension + " DepartmentCode, dep.Nm Department";
            }

            command.CommandText = command.CommandText + " FROM [" + connection.Database + "].[" + Settings.ObjectOwner + "].Struct s INNER JOIN [" + connection.Database + "].[" + Settings.ObjectOwner + "].Prod p ON p.ProdNo = s.ProdNo";
            if (!String.IsNullOrEmpty(Settings.DepartmentDimension))
            {
                command.CommandText = command.CommandText + " left join [" + connection.Database + "].[" + Settings.ObjectOwner + "].[" + Settings.DepartmentDimension + "] Dep on Dep.RNo = s." + Settings.DepartmentDimension;
            }
            // Rows created in the current minute or later are left out.
            command.CommandText = command.CommandText + " WHERE " + dateTime + $" < '{DateTime.Now.ToString("yyyyMMddHHmm")}'";
            if(range.NumberFormat.IsNotNullOrEmpty())
            {
                throw new Exception("NumberFormat should not be used");
            }
            // Bounds are inclusive and compared as strings, so they must use the same twelve-digit
            // layout to order correctly.
            if(range.From.HasValue)
            {
                command.CommandText = command.CommandText +  " and " + dateTime + " >= '" + range.From.Value.ToString() + "'";
            }
            if(range.To.HasValue)
            {
                command.CommandText = command.CommandText +  " and " + dateTime + " <= '" + range.To.Value.ToString() + "'";
            }
            if (Settings.SqlFilter.IsNotNullOrEmpty())
            {
                command.CommandText = command.CommandText + " and (" + Settings.SqlFilter + ")";
            }
            command.CommandText = command.CommandText + " ORDER BY " + dateTime;
            return command;
        }

        #region IGetInvoiceExtender
        /// <summary>
        /// Reads the MainProductNumber and Revision columns, so the reader must come from the
        /// command built above. A null invoice is passed on as null.
        /// </summary>
        public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
        {
            if(invoice == null)
            {
                return null;
            }
            invoice.Properties = invoice.Properties.AddOrCreate("MainProductNumber", reader.ReadString("MainProductNumber"));
            invoice.Properties = invoice.Properties.AddOrCreate("Revision", reader.ReadString("Revision"));
            return invoice;
        }
        #endregion IGetInvoiceExtender
    }
}
