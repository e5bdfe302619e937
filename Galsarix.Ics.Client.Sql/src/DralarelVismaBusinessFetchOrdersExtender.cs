/*
 * Marks Visma Business order lines as handled in the OrdLn table once they have been fetched, and
 * keeps those lines out of later fetches. GetInvoiceLine copies each line's LnNo column into the
 * line's properties. FilterInvoices reads that value back and builds one batched UPDATE that sets
 * TransGr4 to 1 for the order's lines. The overridden line filter leaves out lines whose TransGr4
 * is already 1. ExecuteSqlCommand runs the batch on the caller's connection, inside the caller's
 * transaction when one is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Sql
{ 
    public class DralarelVismaBusinessFetchOrdersExtender : VismaBusinessFetchOrdersExtender, IFilterInvoicesExtender,
        IGetInvoiceLineExtender
    {
        public DralarelVismaBusinessFetchOrdersExtender(VismaBusinessSettings settings) : base(settings)
        {

        }


        /// <summary>
        /// SQL condition text for order lines, so lines that FilterInvoices has already marked with
        /// TransGr4 = 1 are left out.
        /// </summary>
        protected override string GetOrdersLinesSqlFilter => "l.TransGr4 <> 1";

        /// <summary>
        /// Returns the same orders it was given, after trimming their lines and marking those lines
        /// in the database. Nothing is trimmed or marked unless range.From is set and there is at
        /// least one order. exportOpenOnly is not read here.
        /// </summary>
        public IEnumerable<Invoice> FilterInvoices([NotNull] IEnumerable<Invoice> orders,
            [NotNull] IDbConnection connection, IDbTransaction transaction, [NotNull] Range range, bool exportOpenOnly)
        {
            if(orders == null)
            {
                throw new ArgumentNullException(nameof(orders));
            }

            if(connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if(range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            if(Settings == null)
            {
                throw new Exception($"{nameof(Settings)} must be set");
            }

            var sqlBuilder = new StringBuilder();

            // Materialised once, so the Any check, the loop and the return all see the same
            // sequence.
            var allOrders = orders.ToReadOnlyCollection();

            if(range.From != null && allOrders.Any())
            {
                // Null orders are skipped here but still appear in the returned collection.
                foreach(var order in allOrders.Where(o => o != null))
                {
                    try
                    {
                        if(order.Lines == null)
                        {
                            throw new Exception("Lines was null on order " + order);
                        }

                        // Drops lines without a product number before the UPDATE is built, and the
                        // caller gets the trimmed array back on the order.
                        order.Lines = order.Lines.Where(l => l.ProductNumber.IsNotNullOrEmpty()).ToArray();

                        if(order.Lines.Any())
                        {
                            // Example: order 1001 whose kept lines carry LnNo 1 and 3 adds "UPDATE
                            // [db].[owner].[OrdLn] SET TransGr4=1 WHERE OrdNo=1001 AND LnNo IN
                            // (1,3);" to the batch. Each LnNo is the property that GetInvoiceLine
                            // stored.
                            sqlBuilder.AppendLine($@"UPDATE [{connection.Database}].[{Settings.ObjectOwner}].[OrdLn] 
                                        SET TransGr4=1 
                                        WHERE OrdNo={order.Number} AND LnNo IN ({string.Join<long>(",", order.Lines.Select(l => l.PropertiesDictionary.TryGet("VismaBusiness.OrdLn.LnNo").ToInt64()))});");
                        }
                    }
                    catch(Exception ex)
                    {
                        // Wraps any failure with the order serialised to JSON, skipping nulls and
                        // default values, so the failing data appears in the message.
                        throw new Exception("Failed to handle order " + order + Environment.NewLine + JsonConvert.SerializeObject(order, new JsonSerializerSettings
                        {
                            DefaultValueHandling = DefaultValueHandling.Ignore,
                            NullValueHandling = NullValueHandling.Ignore
                        }), ex);
                    }
                }

                //Execute sql

                var sql = sqlBuilder.ToString();
                // The statements for all orders run as a single command. The text is empty when no
                // order had lines left, and then nothing is executed.
                if(sql.IsNotNullOrEmpty())
                {
                    ExecuteSqlCommand(connection, transaction, sql);
                }
            }
            return allOrders;
        }

        /// <summary>
        /// Runs a non-query on the given connection, attached to the caller's transaction, which
        /// may be null. CommandTimeout is set only when it is configured; otherwise the provider
        /// default stays. Failures are rethrown with the full SQL text.
        /// </summary>
        private void ExecuteSqlCommand([NotNull] IDbConnection connection, IDbTransaction transaction, [NotNull] string query)
        {
            if(connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if(string.IsNullOrEmpty(query))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(query));
            }
            var sqlCommand = connection.CreateCommand();
            sqlCommand.Transaction = transaction;

            if (Settings.CommandTimeout != null)
            {
                sqlCommand.CommandTimeout = Settings.CommandTimeout.Value;
            }
            sqlCommand.CommandText = query;

            try
            {
                sqlCommand.ExecuteNonQuery();
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to execute the following SQL command" + Environment.NewLine + query, ex);
            }
        }

        #region IGetInvoiceLineExtender
        /// <summary>
        /// Stores the current row's LnNo column on the line under the key that FilterInvoices
        /// reads. An empty value throws, since the line could not be marked later.
        /// </summary>
        public InvoiceLine GetInvoiceLine([NotNull] InvoiceLine invoiceLine, IDataReader reader)
        {
            if(invoiceLine == null)
            {
                throw new ArgumentNullException(nameof(invoiceLine));
            }

            // OrdLn.LnNo
            var lnNo = reader.ReadString("LnNo");
            if (lnNo.IsNullOrEmpty())
            {
                throw new Exception("Failed to read LnNo (was empty)");
            }
            invoiceLine.Properties = invoiceLine.Properties.AddOrCreate("VismaBusiness.OrdLn.LnNo", lnNo);
            return invoiceLine;
        }
        #endregion IGetInvoiceLineExtender
    }
}
