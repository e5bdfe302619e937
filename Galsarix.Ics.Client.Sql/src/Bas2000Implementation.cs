/*
 * Reads order lines from the BASDATA tables over ODBC and groups them into invoices, with one
 * query row per order line. While the base fetch runs, GetInvoice and GetInvoiceLine collect lines
 * per invoice number in two dictionaries. Each invoice gets a heading line per order, an optional
 * discount line and one summed insurance line. FetchWcfInvoices then attaches the collected lines,
 * recomputes the totals from them and yields each invoice. Open-only export and the debtor,
 * invoice and cash criteria settings are rejected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using static System.Decimal;
namespace Galsarix.Ics.Client.Sql
{
    public class Bas2000Implementation : SqlImplementationBase<Bas2000Settings>
    {
        private readonly AddressExtractor _addressExtractor;
        /// <summary>
        /// Order lines collected per formatted invoice number. FetchWcfInvoices creates this map
        /// anew, and GetInvoice and GetInvoiceLine depend on it having done so first.
        /// </summary>
        private Dictionary<string, List<InvoiceLine>> _invoiceLines;
        /// <summary>
        /// One accumulated insurance line per invoice number, keyed by the InvoiceNumber column as
        /// a string. That key must match NumberFormatted for FetchWcfInvoices to find it.
        /// </summary>
        private Dictionary<string, InvoiceLine> _insuranceLines;

        public Bas2000Implementation(Bas2000Settings settings, AddressExtractor addressExtractor) : base(settings)
        {
            _addressExtractor = addressExtractor ?? throw new ArgumentNullException(nameof(addressExtractor));            
        }

        public override IDbConnection CreateDatabaseConnection()
        {
            return new OdbcConnection(Settings.ConnectionString);
        }

        protected override IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly)
        {
            // Both maps are reset so lines from a previous fetch never carry over.
            _invoiceLines = new Dictionary<string, List<InvoiceLine>>();
            _insuranceLines = new Dictionary<string, InvoiceLine>();
            foreach (var invoice in base.FetchWcfInvoices(range, exportOpenOnly))
            {                
                // An invoice is yielded only while its number still has collected lines. Removing
                // the entry afterwards keeps the same number from being yielded again unless new
                // lines are collected for it.
                if (_invoiceLines.ContainsKey(invoice.NumberFormatted))
                {
                    // The insurance line, if any, comes after the order lines, and nulls are
                    // filtered out. The totals below then replace the amounts the base class read,
                    // with a null line Amount counted as zero.
                    invoice.Lines = _invoiceLines[invoice.NumberFormatted].Concat(_insuranceLines.TryGet(invoice.NumberFormatted)).Where(l => l != null).ToArray();
                    invoice.Amount = invoice.Lines.Sum(l => l.Amount ?? Zero);
                    invoice.NetAmount = invoice.Lines.Sum(l => l.NetAmount);
                    invoice.VatAmount = invoice.Lines.Sum(l => l.VatAmount);
                    // The voucher type is set after the totals, so it is given the recomputed
                    // amounts.
                    invoice.VoucherType = GetVoucherType(null, invoice);
                    _invoiceLines.Remove(invoice.NumberFormatted);
                    yield return invoice;
                }
            }
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            const decimal quantity = 1;
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // The three address columns are joined with line breaks into one block for the
            // extractor. The result replaces the debtor's address.
            invoice.Debtor.Address = _addressExtractor.Extract(
                reader.ReadString("Address1") + Environment.NewLine +
                reader.ReadString("Address2") + Environment.NewLine +
                reader.ReadString("ZipAndCity"), false).AsWcfAddress();            
            // The line list for this invoice number is created on first use.
            var lines = _invoiceLines.ContainsKey(invoice.NumberFormatted) ?
                _invoiceLines[invoice.NumberFormatted] :
                _invoiceLines[invoice.NumberFormatted] = new List<InvoiceLine>();
            
            var lastLine = lines.LastOrDefault();
            // A new heading is started when the list is empty or when the last line's OrderNumber
            // property differs from this row's order number. This keeps several orders billed on
            // one invoice separated.
            if(lastLine == null || lastLine.PropertiesDictionary["OrderNumber"] != invoice.OrderNumber)
            {
                // The heading carries the order and purchase-order numbers as text, with every
                // amount zero, so it leaves the totals unchanged.
                lines.Add(new InvoiceLine
                {
                    Text = "Ordrenr: " + invoice.OrderNumber + ", best.nr: " + reader.ReadString("PurchaseOrderNumber"),
                    Quantity = 0,
                    NetAmount = 0,
                    VatAmount = 0,
                    Amount = 0
                });
                // OrderDiscount is the negated OHBRAB column, and its VAT uses this row's
                // VatPercentage directly as a factor. For example, a factor of 0.25 and a discount
                // of -100 give VatAmount -25 and Amount -125 after RoundTotal.
                var orderDiscount = reader.ReadDecimal("OrderDiscount");
                if(orderDiscount.GetValueOrDefault(Zero) != Zero)
                {
                    var vat = reader.ReadDecimal("VatPercentage");
                    var vatAmount = RoundTotal(vat*orderDiscount);
                    lines.Add(new InvoiceLine
                    {
                        Text = "Rabatt",
                        Quantity = quantity,
                        NetAmount = orderDiscount,
                        VatAmount = vatAmount,
                        Amount = orderDiscount + vatAmount
                    });
                }
            }

            // The row's own order line always follows any heading and discount lines added above.
            lines.Add(GetInvoiceLine(reader));

            return invoice;
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var invoiceLine = base.GetInvoiceLine(reader);                        
            // The base line's amounts are overwritten here: VAT is recomputed from NetAmount,
            // which the query gives as OLBBEL minus the line discount OL3RBL.
            invoiceLine.Text = reader.ReadString("Text1").Append(reader.ReadString("Text2"), null, true);
            var vat = reader.ReadDecimal("VatPercentage");
            invoiceLine.VatAmount = RoundTotal(vat * invoiceLine.NetAmount);
            invoiceLine.Amount = invoiceLine.NetAmount + invoiceLine.VatAmount;

            // Insurance is added only for a positive code and a non-zero amount; the amount is the
            // negated OLKVBL column.
            var insuranceCode = reader.ReadInt("InsuranceCode");
            var insuranceAmount = reader.ReadDecimal("InsuranceAmount");
            if (insuranceCode > 0 && insuranceAmount != Zero)
            {
                var invoiceNumber = reader.ReadString("InvoiceNumber");                                
                var insuranceLine = _insuranceLines.ContainsKey(invoiceNumber) ? _insuranceLines[invoiceNumber] : _insuranceLines[invoiceNumber] =
                    new InvoiceLine
                    {
                        Text = "Assuranse",
                        Quantity = 1,
                        NetAmount = 0
                    };
                // Amounts accumulate across all rows of the invoice, and VAT is recomputed on the
                // running total so rounding applies to the sum. For example, rows of 40 and 60
                // with a factor of 0.25 end as NetAmount 100, VatAmount 25 and Amount 125.
                insuranceLine.NetAmount += insuranceAmount;
                insuranceLine.VatAmount = RoundTotal(vat*insuranceLine.NetAmount);
                insuranceLine.Amount = insuranceLine.NetAmount + insuranceLine.VatAmount;
            }            

            return invoiceLine;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");
            // The query has no clause for these options, so each one throws NotSupportedException
            // rather than being dropped.
            if (exportOpenOnly) throw new NotSupportedException("exportOpenOnly is not supported");
            if (!String.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria)) throw new NotSupportedException("NoDebtorMonitoringCriteria is not supported");
            if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria)) throw new NotSupportedException("NoInvoiceMonitoringCriteria is not supported");
            if (!String.IsNullOrEmpty(Settings.CashInvoiceCriteria)) throw new NotSupportedException("CashInvoiceCriteria is not supported");

            var sql = CreateSelectInvoicesQuery(range);
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Order lines are inner-joined to their order header on order number and client. Customer
        /// and extra customer data are left-joined, so lines without a customer record still
        /// appear, with null customer columns.
        /// </summary>
        public virtual string CreateSelectInvoicesQuery(Range range)
        {
            var sql = "SELECT o.OHONR OrderNumber, o.OHFKNR CustomerNumber, o.OHVLKD CurrencyCode, o.OHFFDT DueDate,"
                + "o.OHFADT InvoiceDate, o.OHFANR InvoiceNumber, o.OHKBES PurchaseOrderNumber, -o.OHBRAB OrderDiscount, o.OHBETB PaymentMethodCode, "
                + "l.OLTXT1 Text1, l.OLTXT2 Text2, l.OLALEV Quantity, l.OLBPRS NetUnitPrice, l.OLBBEL-l.OL3RBL NetAmount, l.OLPMVA VatPercentage, l.OL3RBL DiscountAmount, l.OL3R01 DiscountPercentage, "
                + "l.OLKTHV InsuranceCode, -l.OLKVBL InsuranceAmount, "
                + "k.RNAVN Name, k.RADR1 Address1, k.RADR2 Address2, k.RNRSTD ZipAndCity, k.RTLFNR Phone, x.REPOST Email, x.RMREG OrganisationNumber "
                + "FROM BASDATA.ORDERIC l INNER JOIN BASDATA.OFORDHA o ON o.OHONR = l.OLONR AND o.OHKLI = l.OLKLI "
                + "LEFT OUTER JOIN BASDATA.RERESK k ON k.RNR = o.OHFKNR AND k.RKLI = o.OHKLI "
                + "LEFT OUTER JOIN BASDATA.RERESX x ON x.RNR = k.RNR AND x.RKLI = o.OHKLI WHERE 1=1";
            // Client number, the inclusive invoice-number bounds, SqlFilter in parentheses and
            // StartDate are optional AND conditions appended after WHERE 1=1.
            if (Settings.ClientNumber != null) sql += " AND o.OHKLI = " + Settings.ClientNumber.Value;
            if (range.From != null) sql += String.Format(" AND o.OHFANR >= {0}", range.From.Value);
            if (range.To != null) sql += String.Format(" AND o.OHFANR <= {0}", range.To.Value);
            if (!String.IsNullOrEmpty(Settings.SqlFilter)) sql += " AND (" + Settings.SqlFilter + ") ";                        
            // StartDate is written unquoted in yyyyMMdd form, so OHFADT is compared as an
            // eight-digit year-month-day number.
            if (Settings.StartDate != null) sql += " AND o.OHFADT >= " + Settings.StartDate.Value.ToString(StringDateFormat);
            // Ordering by invoice number keeps the rows of one invoice together. FETCH FIRST
            // counts order-line rows, not invoices.
            sql += " ORDER BY o.OHFANR";
            if (Settings.MaximumRows != null) sql += " FETCH FIRST " + Settings.MaximumRows.Value + " ROWS ONLY";
            return sql;
        }

        protected override string StringDateFormat
        {
            get { return "yyyyMMdd"; }
        }
    }
}
