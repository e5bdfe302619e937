/*
 * Turns the invoice fetch into a fetch of Visma Business products. GetFetchInvoiceCommand replaces
 * a given command's text with a SELECT over the Prod table, aliasing product columns to invoice
 * fields. Rows are keyed, limited and sorted by their creation date and time, joined into one
 * string.
 */
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;
using System;
using System.ComponentModel;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    [Description("VismaBusiness: Get articles instead of invoices")]
    public class VismaBusinessFetchArticlesExtender : IFetchInvoiceCommandExtender
    {
        public VismaBusinessSettings Settings { get; }
        public VismaBusinessFetchArticlesExtender(VismaBusinessSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Rejects order-module settings, exportOpenOnly and a non-empty range.NumberFormat. Only
        /// the command text changes, and the same command is returned.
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
            // CreDt followed by CreTm padded to four digits, so CreTm 45 gives "0045". The result
            // serves as VoucherNumber and as the range key.
            string dateTime = "(cast(p.CreDt as varchar) + RIGHT('0000' + cast(p.CreTm as varchar),4))";
            command.CommandText = $@"
SELECT {(Settings.MaximumRows != null ? $"TOP {Settings.MaximumRows}" : "")} 
    p.CreDt InvoiceDate, 
    {dateTime} VoucherNumber, 
    p.ProdNo FormattedNumber,
    p.Descr Text,
    {15} VoucherType";
            // Adds an optional department code and name from the table named by
            // DepartmentDimension, joined on its RNo.
            if (!String.IsNullOrEmpty(Settings.DepartmentDimension))
            {
                command.CommandText = command.CommandText + ", p." + Settings.DepartmentDimension +" DepartmentCode, dep.Nm Department";
            }
            command.CommandText = command.CommandText + " FROM [" + connection.Database + "].[" + Settings.ObjectOwner + "].Prod p";
            if (!String.IsNullOrEmpty(Settings.DepartmentDimension))
            {
                command.CommandText = command.CommandText + " left join [" + connection.Database + "].[" + Settings.ObjectOwner + "].[" + Settings.DepartmentDimension + "] Dep on Dep.RNo = p." + Settings.DepartmentDimension;
            }
            // Only products whose RepProd is empty and that were created before the current minute
            // are selected.
            command.CommandText = command.CommandText + " WHERE p.RepProd = '' AND " + dateTime + $" < '{DateTime.Now.ToString("yyyyMMddHHmm")}'";
            if(range.NumberFormat.IsNotNullOrEmpty())
            {
                throw new Exception("NumberFormat should not be used");
            }
            // Bounds are inclusive and compared as strings against the date-time text.
            if(range.From.HasValue)
            {
                command.CommandText = command.CommandText +  " and " + dateTime + " >= '" + range.From.Value.ToString() + "'";
            }
            if(range.To.HasValue)
            {
                command.CommandText = command.CommandText +  " and " + dateTime + " <= '" + range.To.Value.ToString() + "'";
            }
            // SqlFilter is appended as raw SQL inside parentheses.
            if (Settings.SqlFilter.IsNotNullOrEmpty())
            {
                command.CommandText = command.CommandText + " and (" + Settings.SqlFilter + ")";
            }
            command.CommandText = command.CommandText + " ORDER BY " + dateTime;
            return command;
        }
    }
}
