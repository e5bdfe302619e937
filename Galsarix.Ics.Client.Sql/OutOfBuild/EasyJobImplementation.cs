namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using Galsarix.Ics.Client.Files;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;

    /// <summary>
    /// Adapts the shared SQL invoice export to a schema with Invoice, Address, InvoiceType and
    /// InvoiceItem tables. It builds both select statements, maps type captions to voucher types,
    /// sign-flips credits, recomputes totals from the lines and merges the address columns.
    /// </summary>
    public class EasyJobImplementation
        : SqlImplementationBase<EasyJobSettings>
    {
        public EasyJobImplementation(EasyJobSettings settings)
            : base(settings)
        { }

        /// <summary>
        /// Builds on the base invoice and then adds checks and the voucher type from the columns
        /// that the invoice query selects.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, ServiceContracts.Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            var targetCurrency = ReadInt(reader, "IdCurrencyTarget");
            var baseCurrency = ReadInt(reader, "IdCurrencyBase");
            // Both currency ids must equal 1. Any other pair stops the read with an exception
            // before the invoice type is looked at.
            if (targetCurrency != 1 || baseCurrency != 1) { throw new NotImplementedException("Have to implement currency handling in order to read " + invoice); }
            
            // The caption comes from the InvoiceType join. Only the exact texts "Invoice" and
            // "Credit" map to a voucher type, and any other caption throws.
            var invoiceType = ReadString(reader, "InvoiceType");
            if (invoiceType == "Invoice")
            { invoice.VoucherType = Galsarix.Ics.Library.VoucherType.Invoice; }
            else if (invoiceType == "Credit")
            { invoice.VoucherType = Galsarix.Ics.Library.VoucherType.Credit; }
            else if (invoiceType != "Invoice")
            { throw new NotImplementedException("Invoice type '" + invoiceType + " is unknown for " + invoice); }

            return invoice;
        }

        /// <summary>
        /// Runs after the base fetch, which has already attached the lines. Totals are then derived
        /// from the lines rather than trusted from the header.
        /// </summary>
        protected override Invoice[] FetchWcfInvoices(ServiceContracts.Range range, bool exportOpenOnly, IDbConnection connection, IDbTransaction transaction)
        {
            var invoices = base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);
            foreach (var invoice in invoices)
            {
                // Invoices without lines are rejected, because the sums below need them.
                if (invoice.Lines == null)
                { throw new Exception("Lines are required to do calculations. They were missing for " + invoice); }
                
                // Credits are negated here, before the sums, so header and line amounts keep the
                // same sign. For example, a header of 100 becomes -100.
                if (invoice.VoucherType == VoucherType.Credit)
                {
                    invoice.NetAmount = -invoice.NetAmount;
                    foreach (var line in invoice.Lines)
                    {
                        line.Quantity = -line.Quantity;
                        line.NetAmount = -line.NetAmount;
                        line.VatAmount = -line.VatAmount;
                        line.Amount = -line.Amount;
                    }
                }

                // Lines with a null net amount count as zero. With line nets of -60 and -39.50 the
                // sum is -99.50.
                var calculatedNetAmount = invoice.Lines.Sum(l => l.NetAmount ?? 0);
                // Rounding is the header net minus the summed line net. Continuing the example,
                // -100 - (-99.50) gives -0.50.
                var calculatedRounding = (invoice.NetAmount ?? 0) - calculatedNetAmount;
                // A magnitude of exactly 1 is still accepted. A magnitude of 1.01 throws.
                if (Math.Abs(calculatedRounding) > 1m) { throw new Exception("Invalid calculated rounding " + calculatedRounding + " for " + invoice); }
                
                invoice.Rounding = calculatedRounding;
                invoice.VatAmount = invoice.Lines.Sum(l => l.VatAmount);
                // The gross amount is the sum of the line amounts plus the rounding, so it stays
                // consistent with the header net amount.
                invoice.Amount = invoice.Lines.Sum(l => l.Amount ?? 0) + calculatedRounding;
            }
            return invoices;
        }

        /// <summary>
        /// Printed documents are only attached for full exports with a path format set. In that
        /// case the base fetch runs with open-only forced to false.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<ServiceContracts.Range> ranges, bool exportOpenOnly)
        {
            if (!exportOpenOnly && !String.IsNullOrEmpty(this.Settings.PrintedDocumentPathFormat))
            { return FileInvoiceReader.GetPrintedDocuments(base.FetchInvoiceRanges(ranges, false), this.Settings.PrintedDocumentPathFormat); }
            
            return base.FetchInvoiceRanges(ranges, exportOpenOnly);
        }

        /// <summary>
        /// Folds up to four address columns into the two address fields of the base address.
        /// </summary>
        protected override ServiceContracts.Address GetAddress(IDataReader reader)
        {
            var address = base.GetAddress(reader);
            
            // Blank columns are dropped first, so no empty lines are left between the ones that
            // remain.
            var addressLines = new[] { 
                ReadString(reader, "Name2"),
                ReadString(reader, "Street"),
                ReadString(reader, "Street2"),
                ReadString(reader, "Street3")
            }.Where(l => !l.IsNullOrEmpty()).ToList();
            // Is null when all four columns are empty.
            address.Address1 = addressLines.FirstOrDefault();
            // With Street "A" and Street2 "B", Address1 is "A" and Address2 is "B". When one line
            // or none remains, Address2 is an empty string.
            address.Address2 = String.Join(Environment.NewLine, addressLines.Skip(1));
            
            return address;
        }

        /// <summary>
        /// Builds the invoice select as a single SQL string. The column aliases are the names that
        /// GetInvoice and GetAddress read.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, ServiceContracts.Range range)
        {
            var invoiceCommand = connection.CreateCommand();
            invoiceCommand.Transaction = transaction;
            // The database name for the {0} placeholder is taken from the transaction's
            // connection, so the transaction must not be null.
            var transactionConnection = transaction.Connection;
            
            var partialSql = "SELECT ";

            // Handle MaximumRows which is useful for debugging purposes
            if (this.Settings.MaximumRows.HasValue) { partialSql += "TOP " + this.Settings.MaximumRows.Value + " "; }

            // Each optional criterion becomes a 1/0 flag column. The trailing comma is needed
            // because the fixed column list follows.
            if (!String.IsNullOrEmpty(this.Settings.NoInvoiceMonitoringCriteria))
            { partialSql += "CASE WHEN (" + this.Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, "; }
            if (!String.IsNullOrEmpty(this.Settings.NoDebtorMonitoringCriteria))
            { partialSql += "CASE WHEN (" + this.Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, "; }
            if (!String.IsNullOrEmpty(this.Settings.CashInvoiceCriteria))
            { partialSql += " CASE WHEN (" + this.Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, "; }

            // Use Vat ID for Org Number if existing in dedicated location, otherwise use from above
            partialSql += @"
                i.IdInvoice SourceEntryId, 
                i.CustomNumber InvoiceNumber,
                i.InvoiceDate,
                i.PayDate DueDate,
                i.InvoiceSum NetAmount,
                i.Name1 Name,
                i.Name2,
                i.Street,
                i.Street2,
                i.Street3,
                i.ZipCode,
                i.City,
                i.Country,
                ISNULL(i.VatId, a.VatId) OrganisationNumber,
                ISNULL(i.CustomerCustomNumber, a.CustomNumber) CustomerNumber,
                i.IdCurrencyTarget, i.IdCurrencyBase,
                i.Caption Text,
                ISNULL(ia.Email, a.Email) Email,
                t.Caption InvoiceType ";
            
            
            // {0} and {1} are placeholders for the database and the owner, filled in by the format
            // call at the end.
            partialSql += @"
                FROM [{0}].[{1}].[Invoice] i
                INNER JOIN [{0}].[{1}].[Address] a
                  ON a.IdAddress = i.IdAddress
                INNER JOIN [{0}].[{1}].[InvoiceType] t
                  ON t.IdInvoiceType = i.IdInvoiceType 
                LEFT OUTER JOIN [{0}].[{1}].[Address] ia
                  ON ia.IdAddress = a.IdInvoiceAddress ";
            // WHERE
            partialSql += "WHERE i.Closed = 1 AND i.CustomNumber IS NOT NULL";
            // The filter is wrapped in parentheses, so an OR inside it cannot escape the fixed
            // Closed and CustomNumber conditions.
            if (!String.IsNullOrEmpty(this.Settings.SqlFilter)) { partialSql += " AND (" + this.Settings.SqlFilter + ")"; }
            // The date is written with the invariant culture in yyyy/MM/dd form, so it does not
            // depend on the machine's locale.
            if (this.Settings.StartDate.HasValue) { partialSql += String.Format(" AND i.InvoiceDate >= '{0}'", this.Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)); }

            // Sorts by invoice number, the same key the line query sorts on first.
            partialSql += " ORDER BY i.CustomNumber";

            // Formats the whole statement at once, so every {0} and {1} in the table names is
            // replaced.
            partialSql = String.Format(partialSql, transactionConnection.Database, this.Settings.ObjectOwner);
            invoiceCommand.CommandText = partialSql;

            return invoiceCommand;
        }

        /// <summary>
        /// Links a line row to its invoice by invoice number together with customer number, since
        /// the invoice number alone is not used as the key.
        /// </summary>
        protected override Invoice FindInvoiceByLine(IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
        {
            var invoiceNumber = invoiceLineReader.ReadString("InvoiceNumber");
            var customerNumber = invoiceLineReader.ReadString("CustomerNumber");
            var matchingInvoices = invoices.Where(i => i.NumberFormatted == invoiceNumber && i.Debtor.Number == customerNumber).ToCollection();
            // More than one match throws. With no match, SingleOrDefault returns null.
            if (matchingInvoices.Count > 1) { throw new Exception("Found " + matchingInvoices.Count + " matches for invoice " + invoiceNumber + ", customer number " + customerNumber); }
            return matchingInvoices.SingleOrDefault();
        }

        /// <summary>
        /// Fetches the lines for all given invoices in one query, keyed by the same invoice number
        /// and customer number that FindInvoiceByLine matches on.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            var linesCommand = connection.CreateCommand();
            linesCommand.Transaction = transaction;
            var transactionConnection = transaction.Connection;
            // Amounts are computed in SQL. With Price 10, Factor 2, CommitmentDays 3,
            // AllowanceFactor 0.9 and TaxFactor 0.25, the query gives Quantity 6,
            // DiscountPercentage 10, NetAmount 54, VatAmount 13.5 and Amount 67.5. In the IN list,
            // quotes are doubled, so O'Neil becomes 'O''Neil', and a null number becomes an empty
            // string.
            var partialSql = @"SELECT 
                i.CustomNumber AS InvoiceNumber, 
                ISNULL(i.CustomerCustomNumber, a.CustomNumber) CustomerNumber,
                l.Caption AS Text,
                l.Price AS NetUnitPrice,
                Factor*CommitmentDays AS Quantity,
                Price AS NetUnitPrice,
                (1-AllowanceFactor)*100 AS DiscountPercentage,
                (Price*Factor*CommitmentDays*AllowanceFactor) AS NetAmount,
                (Price*Factor*CommitmentDays*AllowanceFactor*TaxFactor) AS VatAmount,
                (Price*Factor*CommitmentDays*AllowanceFactor*(1+TaxFactor)) AS Amount
                FROM [{0}].[{1}].[InvoiceItem] l
                INNER JOIN [{0}].[{1}].[Invoice] i
                    ON i.IdInvoice = l.IdInvoice
                INNER JOIN [{0}].[{1}].[Address] a
                  ON a.IdAddress = i.IdAddress
                WHERE i.CustomNumber IN ('" + String.Join("','", invoices.Select(i => (i.NumberFormatted ?? String.Empty).Replace("'", "''"))) + "') " +
                "ORDER BY i.CustomNumber, l.SortOrder";

            // This format call fills in the {0} database and {1} owner placeholders of the table
            // names, as the invoice query does.
            partialSql = String.Format(partialSql, transactionConnection.Database, this.Settings.ObjectOwner);
            // The lines come back ordered by invoice number and then SortOrder, so each invoice's
            // lines keep their stored order.
            linesCommand.CommandText = partialSql;

            return linesCommand;
        }
    }
}
