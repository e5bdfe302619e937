/*
 * Reads invoices from an order database whose tables are qualified as [database].[ObjectOwner].
 * CreateSelectInvoicesCommand builds the query, restricted to one client number and narrowed by
 * range, start date and an optional filter. Each row is mapped by GetDebtor and GetInvoice, and
 * each first calls the base mapping. GetInvoice splits the totals into VAT-liable and VAT-free
 * lines and attaches a PDF found on disk through GetPrintedInvoice.
 */
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.ServiceContracts;
using System;
using System.Data;
using Galsarix.Ics.FileFormats;
using System.Linq;
using System.IO;
using System.Globalization;
using Galsarix.Ics.Contracts;


namespace Galsarix.Ics.Client.Sql
{
    public class PowerOfficeImplementation : SqlImplementationBase<ServiceContracts.PowerOfficeSettings>
    {
        public PowerOfficeImplementation(ServiceContracts.PowerOfficeSettings settings) : base(settings) { }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);
            // These columns are selected under their own names by the invoice query, so the names
            // must stay in step with it.
            var mvaPliktig = ReadDecimal(reader, "MVAPLIKTIG");
            var ikkeMvaPliktig = ReadDecimal(reader, "IKKEMVAPLIKTIG");

            // The first line pairs the invoice's VAT with the VAT-liable net amount, and the
            // second has zero VAT for the exempt net amount. Lines whose HasAmounts returns false
            // are dropped, so an invoice with no exempt amount ends up with a single total line.
            invoice.Totals = new[] {                 
                new TotalLine
                {
                    VatAmount = invoice.VatAmount, 
                    NetAmount = mvaPliktig
                }, 
                new TotalLine
                {
                    VatAmount = 0, // IKKEMVAPLIKTIG eksluderes
                    NetAmount = ikkeMvaPliktig
                }
            }.Where(l => l.HasAmounts()).ToArray();

            invoice.PrintedInvoice = GetPrintedInvoice(invoice);

            return invoice;
        }

        protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
        {
            var debtor = base.GetDebtor(reader, includeAddress, allowEmptyNumber);
            // The query aliases the PDF-invoice address as Email and the general address as
            // Email2, so the general address is used only when the PDF address is empty.
            if (debtor != null && String.IsNullOrEmpty(debtor.Email)) {
                debtor.Email = this.ReadString(reader, "Email2");
            }
            return debtor;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) {
                throw new ArgumentNullException("range");
            }

            if (exportOpenOnly) {
                throw new NotSupportedException(GetType().FullName + " does only support ExportOpenOnly=false");
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // The database name for the table prefix comes from the transaction's connection, so a
            // transaction must be supplied.
            var currentConnection = transaction.Connection;

            // With UseExternalAccountNumber set, the external ledger number is used unless it is
            // null or 0. For example, 0 falls back to KUNDENR. The self-join on KREDITERTORDRENR
            // yields the invoice number of the credited order as CreditInvoiceNumber.
            var sql = @"select o.FAKTURANR InvoiceNumber, " + (this.Settings.UseExternalAccountNumber ? @"CASE WHEN d.EKSTERNTRESKONTRONR IS NULL OR d.EKSTERNTRESKONTRONR = 0 THEN d.KUNDENR ELSE d.EKSTERNTRESKONTRONR END" : "d.KUNDENR") +  @" CustomerNumber, RTRIM(d.Navn) Name, RTRIM(d.POSTADRESSE) Address1, d.POSTNR ZipCode, p.POSTSTED City, RTRIM(d.MOBILTELEFON) CellPhone, RTRIM(d.TELEFON) Phone, RTRIM(d.PDFFAKTURAEPOSTADRESSE) Email, RTRIM(d.EPOST) Email2, RTRIM(d.FORETAKSNR) OrganisationNumber, dbo.po_Date(o.FAKTURADATO) InvoiceDate, dbo.po_Date(o.FORFALLSDATO) DueDate, o.SUMINKLMVA Amount, o.SUMEKSMVA NetAmount, o.MVA VatAmount, o.MVAPLIKTIG, o.IKKEMVAPLIKTIG, RTRIM(o.FRITEKST) Text, RTRIM(o.KID) KID, kreditert.FAKTURANR CreditInvoiceNumber "
+ String.Format(@" from [{0}].[{1}].Ordreh o left outer join [{0}].[{1}].Debitor d on d.KUNDENR = o.KUNDENR left outer join [{0}].[{1}].Poststed p on d.POSTNR = p.POSTNR left outer join [{0}].[{1}].Ordreh kreditert on kreditert.ORDRENR = o.KREDITERTORDRENR where o.FAKTURANR <> 0 and o.KLIENTNR = {2}", currentConnection.Database, this.Settings.ObjectOwner, this.Settings.ClientNumber);

            // The filter is wrapped in parentheses so an OR inside it cannot escape the preceding
            // AND conditions.
            if (!String.IsNullOrEmpty(this.Settings.SqlFilter)) {
                sql += " and (" + this.Settings.SqlFilter + ")";
            }

            // Both range bounds are inclusive and compare the invoice number.
            if (range.From != null) {                
                sql += " and o.FAKTURANR >= " + range.From.Value;
            }

            if (range.To != null) {
                sql += " and o.FAKTURANR <= " + range.To.Value;
            }

            if (this.Settings.StartDate.HasValue) {
                // The date uses the invariant culture so the separators do not depend on the
                // machine's locale.
                sql += string.Format(" AND dbo.po_Date(o.FAKTURADATO) >= '{0}'", this.Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            sql += " order by o.FAKTURANR";

            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// The file name is "Faktura {ClientNumber}-{NumberFormatted}.pdf", searched recursively
        /// under InvoicePath with {Y} replaced by the invoice year. The first match is read fully
        /// into memory. Null is returned when the path is empty, the folder is missing or no file
        /// matches.
        /// </summary>
        public ServiceContracts.Attachment GetPrintedInvoice(IVoucher invoice)
        {
            if (!String.IsNullOrEmpty(this.Settings.InvoicePath)) {
                var fileName = String.Format("Faktura {0}-{1}.pdf", this.Settings.ClientNumber, invoice.NumberFormatted);
                var folder = this.Settings.InvoicePath.Replace("{Y}", invoice.Date.Year.ToString());
                var file = Directory.Exists(folder) ? Directory.GetFiles(folder, fileName, SearchOption.AllDirectories).FirstOrDefault() : null;
                if (!String.IsNullOrEmpty(file)) {
                    return new ServiceContracts.Attachment() { ContentType = "application/pdf", Name = fileName, File = File.ReadAllBytes(file) };
                }
            }
            return null;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            throw new NotSupportedException();
        }
    }
}
