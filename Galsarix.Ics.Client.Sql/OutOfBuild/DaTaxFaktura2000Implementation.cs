/*
 * Reads invoices for one client group from the FAKTU972 table and plugs them into the shared
 * Topspeed export pipeline. CreateSelectInvoicesCommand builds the query. GetDebtor reads column 0
 * and GetInvoice reads columns 1 to 7, so the select list order must match those indexes. Debtors
 * get only a number here; the debtor-info extender added in the constructor fills in their names
 * and addresses later. Invoice lines are not read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.ServiceContracts;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public class DaTaxFaktura2000Implementation : TopspeedImplementationBase<DaTaxFaktura2000Settings>
    {
        public DaTaxFaktura2000Implementation(DaTaxFaktura2000Settings settings)
            : base(settings)
        {
            // Appends the debtor-info extender and keeps any extenders already set. Union drops
            // duplicate references.
            this.Extenders = (Extenders ?? new object[] { }).Union(new object[] { new DaTaxFaktura2000DebtorInfoExtender(settings) }).ToArray();
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            return new Invoice
            {
                Debtor = debtor,
                Number = ReadInt(reader, 1),
                Date = ReadClarionDate(reader, 2) ?? DateTime.Today,
                DateDue = ReadClarionDate(reader, 3),
                NetAmount = ReadDecimal(reader, 4),
                VatAmount = ReadDecimal(reader, 5),
                Amount = ReadDecimal(reader, 6).GetValueOrDefault(),
                Kid = ReadString(reader, 7)
            };
        }

        protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            Debtor debtor = new Debtor
            {
                Number = ReadString(reader, 0)
            };
            // Returns null for an empty number unless the caller allows empty numbers.
            if (!allowEmptyNumber && string.IsNullOrEmpty(debtor.Number)) { return null; }
            return debtor;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) { throw new ArgumentNullException("range"); }
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                // Cash invoice filtering is not available for this source, so any configured
                // criteria make the export fail.
                throw new NotSupportedException();
            }
            var command = connection.CreateCommand();
            string query = "select ";
            // Only printed invoices (SKREVETUT = 1) with a nonzero number in the configured client
            // group are selected.
            query = query + @" f.KUNDENR CustomerNumber, f.FAKTURANR InvoiceNumber, f.FAKTURADATO ClarionInvoiceDate, f.FORFALLSDATO ClarionDueDate, f.FAKTURATOTAL NetAmount, f.FAKTURAMVA VatAmount, f.FAKTURATOTALMVA Amount, f.KID KID from FAKTU972 f where f.SKREVETUT = 1 AND f.FAKTURANR <> 0 AND f.GRUPPEID = " + Settings.ClientNumber ;

            if (exportOpenOnly)
            {
                // BETALT = 0 limits the export to unpaid invoices.
                query += " and f.BETALT = 0";
            }
            if (!string.IsNullOrEmpty(this.Settings.SqlFilter))
            {
                query += " and (" + this.Settings.SqlFilter + ") ";
            }
            if (this.Settings.StartDate != null)
            {
                // The start date is turned into a Clarion date value so it can be compared with
                // FAKTURADATO.
                query += " and f.FAKTURADATO >= " + GetClarionDate(this.Settings.StartDate.Value);
            }
            // Both range bounds are inclusive. With From 100 and To 200, invoices 100 through 200
            // are selected.
            if (range.From != null)
            {
                query += " and f.FAKTURANR >= " + range.From.Value;
            }
            if (range.To != null)
            {
                query += " and f.FAKTURANR <= " + range.To.Value;
            }
            command.CommandText = query;
            return command;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            // Returns null, so no invoice-line query is supplied.
            return null;
        }
    }
}
