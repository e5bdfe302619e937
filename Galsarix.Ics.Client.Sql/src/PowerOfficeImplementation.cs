/*
 * Exports invoices and paid invoices from one client's order tables. GetInvoicesAndPaymentsQuery
 * builds the SQL text for both cases, and the two command factories differ only in the getPayments
 * flag they pass. GetInvoice and GetDebtor adjust each row the base reader maps: invoices get
 * split totals and, when one is found on disk, the printed PDF, and debtors fall back to a second
 * e-mail column. FetchPaymentRanges then renumbers the payment vouchers per calendar day. The
 * database name in the query comes from the transaction's connection, so both commands require a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using TotalLine = Galsarix.Ics.ServiceContracts.TotalLine;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
    public class PowerOfficeImplementation : SqlImplementationBase<PowerOfficeSettings>
    {
        public PowerOfficeImplementation(PowerOfficeSettings settings)
            : base(settings)
        {
        }

        protected override Invoice GetInvoice(
            IDataReader reader,
            Debtor debtor,
            Range range,
            bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            // The two sums come from the MVAPLIKTIG and IKKEMVAPLIKTIG columns, which the query
            // selects without aliases. The first total line carries the invoice's whole VAT and
            // the second carries none. Lines for which HasAmounts is false are removed, so an
            // invoice can end up with two, one or no total lines.
            var amountWithVat = reader.ReadDecimal("MVAPLIKTIG");
            var amountWithoutVat = reader.ReadDecimal("IKKEMVAPLIKTIG");
            invoice.Totals = new[]
                {
                    new TotalLine
                    {
                        VatAmount = invoice.VatAmount,
                        NetAmount = amountWithVat
                    },
                    new TotalLine
                    {
                        VatAmount = 0,
                        NetAmount = amountWithoutVat
                    }
                }
                .Where(l => l.HasAmounts()).ToArray();

            // The printed PDF is looked up only for full exports; open-item exports skip the disk
            // search.
            if(!exportOpenOnly)
            {
                invoice.PrintedInvoice = GetPrintedInvoice(invoice);
            }

            return invoice;
        }

        protected override Debtor GetDebtor(
            IDataReader reader,
            bool includeAddress,
            bool allowEmptyNumber)
        {
            var debtor = base.GetDebtor(reader, includeAddress, allowEmptyNumber);
            // When the primary e-mail is null or empty, the row's Email2 column is used instead,
            // and it may itself be empty.
            if(debtor != null && string.IsNullOrEmpty(debtor.Email))
            {
                debtor.Email = reader.ReadString("Email2");
            }

            return debtor;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(
            [NotNull] IDbConnection connection,
            [NotNull] IDbTransaction transaction,
            bool exportOpenOnly,
            [NotNull] Range range)
        {
            if(connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            if(transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
            if(range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // In invoice mode getPayments is false, so the query returns InvoiceDate and DueDate,
            // plus CreditInvoiceNumber unless exportOpenOnly is set.
            var query = GetInvoicesAndPaymentsQuery(Settings, range, transaction.Connection.Database, exportOpenOnly, false);
            command.CommandText = query;
            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if(connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            if(transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
            if(range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // Payment mode always passes exportOpenOnly as false, because the query builder
            // rejects the two flags together.
            var query = GetInvoicesAndPaymentsQuery(Settings, range, transaction.Connection.Database, false, true);
            command.CommandText = query;
            return command;
        }

        public override IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            // Base payments are turned into vouchers and grouped by calendar day. Within each day
            // they are sorted by their current NumberFormatted text and renumbered as the day's
            // yyMMdd followed by a counter padded to three digits, so the third voucher of a day
            // ends in 003. PadLeft does not truncate, so a day's thousandth voucher gets a
            // four-digit counter. The counter belongs to each day's lambda, and numbers are
            // written into the voucher objects while the result is enumerated.
            return base.FetchPaymentRanges(ranges)
                .AsVouchers(
                    updatePaymentNumber: true, payments: true, considerDates: true, filterMarketingChannel: true,
                    filterCinema: true)
                .GroupBy(p => new { p.Date.Date })
                .SelectMany(dateGroup =>
                {
                    var paymentNumberBase = dateGroup.Key.Date.ToString("yyMMdd");
                    var intervalNumber = 0;
                    return dateGroup
                        .OrderBy(v => v.NumberFormatted)
                        .Select(
                            v =>
                            {
                                v.NumberFormatted = paymentNumberBase + (++intervalNumber)
                                    .ToInvariantCultureString().PadLeft(3, '0');
                                return v;
                            });
                });
        }

        public static string GetInvoicesAndPaymentsQuery(
            [NotNull] PowerOfficeSettings settings,
            [NotNull] Range range,
            [NotNull] string database,
            bool exportOpenOnly,
            bool getPayments)
        {
            // The flag clash is checked before the null checks, so it is reported even when other
            // arguments are also invalid.
            if(getPayments & exportOpenOnly)
                throw new NotSupportedException("getPayments cannot be used together with exportOpenOnly");
            if(settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if(range == null)
            {
                throw new ArgumentNullException("range");
            }
            if(string.IsNullOrEmpty(database))
            {
                throw new ArgumentException("Value cannot be null or empty.", "database");
            }

            // Both modes share the order, debtor, postal and country joins. getPayments adds
            // PaymentNumber and PaymentDate in place of InvoiceDate and DueDate, and
            // exportOpenOnly adds Remainder. Only plain invoice mode joins the order table to
            // itself on KREDITERTORDRENR to fetch CreditInvoiceNumber. With
            // UseExternalAccountNumber set, CustomerNumber is the external number unless that is
            // NULL or 0, in which case KUNDENR is used. Each table name is qualified with the
            // bracketed database and ObjectOwner.
            var query =
                "select " +
                (getPayments ? "o.FAKTURANR PaymentNumber, " : "") +
                "o.FAKTURANR InvoiceNumber, " +
                (settings.UseExternalAccountNumber
                    ?
                    "CASE WHEN d.EKSTERNTRESKONTRONR IS NULL OR d.EKSTERNTRESKONTRONR = 0 THEN d.KUNDENR ELSE d.EKSTERNTRESKONTRONR END"
                    : "d.KUNDENR") +
                " CustomerNumber, " +
                "RTRIM(d.Navn) Name, " +
                "RTRIM(d.POSTADRESSE) Address1, " +
                "d.POSTNR ZipCode, " +
                "p.POSTSTED City, " +
                "l.LAND Country, " +
                "l.LANDKODE CountryCode, " +
                "RTRIM(d.MOBILTELEFON) CellPhone, " +
                "RTRIM(d.TELEFON) Phone, " +
                "RTRIM(d.PDFFAKTURAEPOSTADRESSE) Email, " +
                "RTRIM(d.EPOST) Email2, " +
                "RTRIM(d.FORETAKSNR) OrganisationNumber, " +
                (getPayments ? "dbo.po_Date(o.BETALINGSDATO) PaymentDate, " : "dbo.po_Date(o.FAKTURADATO) InvoiceDate, ")+
                (getPayments ? "" : "dbo.po_Date(o.FORFALLSDATO) DueDate, ") +
                "o.SUMINKLMVA Amount, " +
                "o.SUMEKSMVA NetAmount, " +
                "o.MVA VatAmount, " +
                "o.ORDRENR OrderNumber, " +
                "o.MVAPLIKTIG, " +
                "o.IKKEMVAPLIKTIG, " +
                "RTRIM(o.FRITEKST) Text, " +
                (exportOpenOnly ? "o.RESTBELOP Remainder, " : "") +
                (exportOpenOnly | getPayments ? "" : "kreditert.FAKTURANR CreditInvoiceNumber, ") +
                "RTRIM(o.KID) KID " +
                " from " +
                "[" + database + "]." +
                "[" + settings.ObjectOwner + "].Ordreh o " +
                "left outer join " +
                "[" + database + "]." +
                "[" + settings.ObjectOwner + "].Debitor d on d.KUNDENR = o.KUNDENR " +
                "left outer join " +
                "[" + database + "]." +
                "[" + settings.ObjectOwner + "].Poststed p on d.POSTNR = p.POSTNR " +
                "left outer join " +
                "[" + database + "]." +
                "[" + settings.ObjectOwner + "].Land l on l.LANDNR = d.LANDNR " +
                (exportOpenOnly | getPayments
                    ? ""
                    : " left outer join " +
                    "[" + database + "]." +
                    "[" + settings.ObjectOwner + "].Ordreh kreditert on kreditert.ORDRENR = o.KREDITERTORDRENR") +
                $" where o.FAKTURANR <> 0 and o.KLIENTNR = {settings.ClientNumber}";
            if(!string.IsNullOrEmpty(settings.SqlFilter))
            {
                query += " and (" + settings.SqlFilter + ")";
            }
            if(exportOpenOnly)
            {
                // Open items are orders with a nonzero RESTBELOP; payments are the opposite case,
                // fully settled and carrying a payment date.
                query += " and o.RESTBELOP <> 0";
            }
            if (getPayments)
            {
                query += " and o.RESTBELOP = 0 and o.BETALINGSDATO is not null";
            }
            if (range.From.HasValue)
            {
                query += " and o.FAKTURANR >= " + range.From.Value;
            }
            if (range.To.HasValue)
            {
                query += " and o.FAKTURANR <= " + range.To.Value;
            }
            if (getPayments)
            {
                // Payments dated today are left out, because the comparison is strictly before
                // today's date, written as an invariant yyyy/MM/dd string.
                query += " and dbo.po_Date(o.BETALINGSDATO) < '" + DateTime.Today.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "'";
            }
            if(settings.StartDate.HasValue)
            {
                // The start date filters the payment date in payment mode and the invoice date
                // otherwise.
                query += " AND dbo.po_Date(" + (getPayments ? "o.BETALINGSDATO" : "o.FAKTURADATO") + ") >= '" +
                    settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "'";
            }

            // Both modes order their results by FAKTURANR.
            query += " order by o.FAKTURANR";
            return query;
        }

        private Attachment GetPrintedInvoice(IVoucher invoice)
        {
            // Returns null when no invoice path is set, the folder does not exist, or no file
            // matches. The file name combines the client number and the formatted invoice number,
            // so client 5 and invoice 1234 give "Faktura 5-1234.pdf". Each "{Y}" in the path
            // becomes the invoice year, and the search covers all subfolders and takes the first
            // match.
            if(!string.IsNullOrEmpty(Settings.InvoicePath))
            {
                var pdfFileName = string.Format("Faktura {0}-{1}.pdf", Settings.ClientNumber, invoice.NumberFormatted);
                var pdfFolder = Settings.InvoicePath.Replace("{Y}", invoice.Date.Year.ToString());
                var pdfFile = Directory.Exists(pdfFolder) ? Directory.EnumerateFiles(pdfFolder, pdfFileName, SearchOption.AllDirectories).FirstOrDefault() : null;
                if(!string.IsNullOrEmpty(pdfFile))
                {
                    return new Attachment
                    {
                        ContentType = "application/pdf",
                        Name = pdfFileName,
                        File = File.ReadAllBytes(pdfFile)
                    };
                }
            }
            return null;
        }
    }
}
