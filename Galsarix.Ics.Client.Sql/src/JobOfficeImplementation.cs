namespace Galsarix.Ics.Client.Sql
{
    using Galsarix.Ics.Client.Files;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;
    using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
    using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;

    public class JobOfficeImplementation : SqlImplementationBase<JobOfficeSettings>
    {
        private readonly AddressExtractor _addressExtractor;
        private HashSet<string> _invoiceNumbers;

        public JobOfficeImplementation(JobOfficeSettings settings, AddressExtractor addressExtractor)
            : base(settings)
        {
            _addressExtractor = addressExtractor ?? throw new System.ArgumentNullException(nameof(addressExtractor));
        }

        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            // The set of seen invoice numbers is reset on every fetch, so duplicates are only
            // detected within one run.
            _invoiceNumbers = new HashSet<string>();

            // Printed documents are attached only when exporting all invoices and a path format is
            // set; open-only exports skip them.
            if (exportOpenOnly || string.IsNullOrEmpty(this.Settings.PrintedDocumentPathFormat))
                return base.FetchInvoices(range, exportOpenOnly);
            else
                return FileInvoiceReader.GetPrintedDocuments(base.FetchInvoices(range, false), this.Settings.PrintedDocumentPathFormat);
        }

        protected override IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly)
        {
            foreach (var invoice in base.FetchWcfInvoices(range, exportOpenOnly))
            {
                // The invoice text goes on its own zero-amount line placed first, so it shows at
                // the top without changing totals. Open-only exports and invoices without lines
                // are left as they are.
                if (!exportOpenOnly && invoice.Lines != null)
                {
                    //Legg til fakturatekst på egen linje, tom tekstlinje som skal være toppen:
                    invoice.Lines = new[]
                    {
                        new InvoiceLine
                        {
                            Text = invoice.Text,
                            Quantity = 0,
                            NetAmount = 0,
                            VatAmount = 0,
                            Amount = 0
                        }
                    }.AddArray(invoice.Lines);
                }

                yield return invoice;
            }
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            //kan komme varsko flere rader for samme faktura med skiftende GInvoicePageID (underliggende PK), sjekk om faktura allerede finnes eksportert
            if (_invoiceNumbers.Contains(invoice.NumberFormatted)) return null;
            _invoiceNumbers.Add(invoice.NumberFormatted);

            // When the second address line repeats the first, it is dropped so the address is not
            // printed twice.
            if (invoice.Debtor.Address.Address1.EqualText(invoice.Debtor.Address.Address2))
                invoice.Debtor.Address.Address2 = null;

            var projectAddress = reader.ReadString("ProjectAddress");
            if(!projectAddress.IsNullOrEmpty())
                invoice.DeliveryAddress = _addressExtractor.Extract(projectAddress.Trim(' ', ',').Replace(", ", Environment.NewLine), false).AsWcfAddress();

            return invoice;
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var invoiceLine = base.GetInvoiceLine(reader);

            // The line description (Text2) is added to the item name so both end up in one text.
            invoiceLine.Text = invoiceLine.Text.Append(reader.ReadString("Text2"), null, true);

            return invoiceLine;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // The query builder reads range.From and range.To, so a null range is refused here.
            if (range == null)
                throw new System.ArgumentNullException(nameof(range));

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            var query = CreateSelectInvoicesQuery(exportOpenOnly, range, connection.Database);
            command.CommandText = query;

            return command;
        }


        public string CreateSelectInvoicesQuery(
            bool exportOpenOnly,
            Range range,
            string databaseName
            )
        {
            var qry = "SELECT ";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                qry += $"CASE WHEN ({Settings.CashInvoiceCriteria}) THEN 1 ELSE 0 END CashInvoice, ";
            }
            if (exportOpenOnly)
                qry += "i.RemainingAmount Remainder, ";
            // VAT is worked out as the gross amount minus net and rounding, e.g. 1250 - 1000 - 0.5
            // = 249.5.
            qry += "i.InvoiceNo InvoiceNumber, i.GInvoiceID SourceEntryId, i.CustomerRef Reference, i.CustomerRefNo DebtorReference, i.CustomerOrderNo OrderNumber, i.Description Text, i.InvoiceDate, i.InvoiceDueDate DueDate, i.NetAmount, (i.Amount - i.NetAmount - i.RoundingValue) AS VatAmount, i.Amount, i.KidNo KID, i.RoundingValue Rounding, i.ProjectAddress, " +
                        "c.Name Name, c.ContactNo CustomerNumber, c.OrgNo OrganisationNumber, " +
                        "a.Address1, a.Address2, a.PostalCode ZipCode, a.PostalSite City, a.Country, " +
                        "a.PhoneNo Phone, ph.Number CellPhone, em.Address1 Email, " +
                        "proj.ProjectNo ProjectCode, proj.Name Project, " +
                        "(CASE WHEN ourRefUser.FullName IS NULL OR ourRefUser.FullName = '' THEN ourRefUser.Username ELSE ourRefUser.FullName END) OurReference " +
                        "FROM [{0}].[{1}].Invoice i " +
                          "INNER JOIN [{0}].[{1}].Contact c ON c.GContactID = i.GCustomerID " +
                          "INNER JOIN [{0}].[{1}].ContactAddress a ON a.GAddressID = i.GInvoiceAddressID " +
                          "LEFT OUTER JOIN [{0}].[{1}].ContactAddress em on em.AddressTypeID = 40 AND em.GContactID = i.GCustomerID " +
                          "LEFT OUTER JOIN [{0}].[{1}].ContactPhone ph on ph.PhoneTypeID IN (SELECT PhoneTypeID FROM [{0}].[{1}].[PhoneType] WHERE Name = 'Mobile') AND ph.GContactID = i.GCustomerID " +
                            "LEFT OUTER JOIN [{0}].[{1}].ProjectObject po on po.GProjectObjectID = i.GProjectObjectID " +
                            "LEFT OUTER JOIN [{0}].[{1}].Project proj on proj.GProjectID = po.GProjectID " +
                            "LEFT OUTER JOIN [{0}].[{1}].Employee ourRefEmployee on ourRefEmployee.GContactID = i.GOurRef " +
                            "LEFT OUTER JOIN [{0}].[{1}].Sec_User ourRefUser on ourRefUser.UserID = ourRefEmployee.UserID " +
                        "WHERE i.InvoiceNo <> '0' " +
                        ""; //Filtering invoice number 0 created erroneously during synchronizing.
            if (!string.IsNullOrEmpty(this.Settings.SqlFilter))
                qry += " AND (" + this.Settings.SqlFilter + ") ";
            // The range bounds are inserted as bare numbers, so the comparison is numeric against
            // InvoiceNo.
            if (range.From.HasValue)
                qry += " AND i.InvoiceNo >= " + range.From.Value;
            if (range.To.HasValue)
                qry += " AND i.InvoiceNo <= " + range.To.Value;
            if (exportOpenOnly)
                qry += " AND i.RemainingAmount <> 0";
            if (Settings.StartDate != null)
                qry += $" AND i.InvoiceDate >= '{Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)}'";
            // Ordering by invoice number keeps the rows for one invoice together, and the first
            // row read is the one that is kept.
            qry += " ORDER BY i.InvoiceNo, i.InvoiceDate";
            // The query uses {0} for the database and {1} for the object owner, filled in last so
            // every joined table gets the same prefix.
            qry = string.Format(qry, databaseName, Settings.ObjectOwner);
            return qry;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(
            IDbConnection connection,
            IDbTransaction transaction,
            Invoice[] invoices)
        {
            // Returning null means no invoice lines are fetched when line export is turned off.
            if (!Settings.GetInvoiceLines)
                return null;
            return connection.CreateCommand(
                transaction,
                CreateSelectInvoiceLinesQuery(invoices.Select(i => i.SourceEntryId))
                );
        }

        public string CreateSelectInvoiceLinesQuery([NotNull]IEnumerable<string> sourceEntryIds)
        {
            if (sourceEntryIds == null) throw new ArgumentNullException(nameof(sourceEntryIds));

            // Single quotes are doubled so each id can sit inside a quoted SQL literal; null ids
            // are passed through as null.
            var escapedIds = sourceEntryIds.Select(id => id?.Replace("'", "''"));

            // Child lines (ParentItemID set) keep their text but get zero quantity and amounts, so
            // only top-level lines add to the invoice totals.
            return @"
SELECT 
       i.InvoiceNo InvoiceNumber, 
       l.ItemNo ProductNumber, 
       l.Name Text, 
       l.Description Text2, 
       CASE WHEN l.ParentItemID IS NULL THEN l.Quantity ELSE 0 END Quantity, 
       CASE WHEN l.ParentItemID IS NULL THEN l.SumEndPrice ELSE 0 END NetAmount, 
       CASE WHEN l.ParentItemID IS NULL THEN l.Tax ELSE 0 END VatPercentage, 
       CASE WHEN l.ParentItemID IS NULL THEN (l.SumGrossPrice-l.SumEndPrice) ELSE 0 END VatAmount, 
       CASE WHEN l.ParentItemID IS NULL THEN l.SumGrossPrice ELSE 0 END Amount, 
       u.Name UnitCode, 
       (CASE WHEN g.AccountNo <> 0 THEN g.AccountNo ELSE NULL END) AS SalesAccount 
FROM [" + Settings.ObjectOwner + @"].ShoppingCartItem l 
    INNER JOIN [" + Settings.ObjectOwner + @"].Invoice i ON i.CartId = l.ShoppingCartId 
    LEFT OUTER JOIN [" + Settings.ObjectOwner + @"].ProductUnit u ON u.ID = l.UnitID 
    LEFT OUTER JOIN [" + Settings.ObjectOwner + @"].AccountGroup g ON g.GAccountGroupID = l.AccountGroupID 
WHERE i.GInvoiceID IN ('" + escapedIds.Implode("','") + @"') 
ORDER BY l.SortIndex";
        }
    }
}
