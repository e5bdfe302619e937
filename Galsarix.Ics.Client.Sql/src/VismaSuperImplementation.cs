/*
 * Reads invoices from FAKTURA joined to KUNDE, and invoice lines from FAKTURALINJE, as an
 * extension of SqlImplementationBase. CreateSelectInvoicesCommand builds the header query.
 * GetInvoice moves Name2 into the address. OnInvoiceRead keeps the invoice fee as a property. When
 * lines are enabled, FetchInvoiceLinesForInvoices reads that property back, adds the fee as an
 * extra line and recomputes the header net and VAT from the lines. GetInvoiceLines governs both
 * the property write and its later read, so the two stay consistent.
 */
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using Galsarix.Ics.Library.Translation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Globalization;

namespace Galsarix.Ics.Client.Sql
{
    public class VismaSuperImplementation : SqlImplementationBase<VismaSuperSettings>
    {
        public VismaSuperImplementation(VismaSuperSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// When Name2 is present and differs from the debtor name, it becomes Address1. The old
        /// Address1 moves to Address2 and overwrites whatever was in Address2.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            var name2 = reader.ReadString("Name2");

            if (!name2.IsNullOrEmpty() && !name2.EqualText(invoice.Debtor.Name)) {
                invoice.Debtor.Address.Address2 = invoice.Debtor.Address.Address1;
                invoice.Debtor.Address.Address1 = name2;
            }

            return invoice;
        }

        /// <summary>
        /// The fee is written with InvariantCulture so that the parse at the fee lookup below reads
        /// the same format back. A null InvoiceFee stores a null value.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            if (Settings.GetInvoiceLines)
                properties.Add("VismaSuper.InvoiceFee", reader.ReadDecimal("InvoiceFee")?.ToString(CultureInfo.InvariantCulture));
        }

        protected override void FetchInvoiceLinesForInvoices(IDbConnection connection, IDbTransaction transaction, IReadOnlyCollection<Invoice> invoices)
        {
            const int feeQuantity = 1;

            // With lines disabled, invoices get no lines, and header NetAmount and VatAmount stay
            // as they were read.
            if (!Settings.GetInvoiceLines)
                return;

            base.FetchInvoiceLinesForInvoices(connection, transaction, invoices);

            foreach (var invoice in invoices)
            {
                // This indexer relies on OnInvoiceRead having added the property for every
                // invoice, which the shared GetInvoiceLines setting ensures.
                var invoiceFee = invoice.PropertiesDictionary["VismaSuper.InvoiceFee"].ToDecimal(CultureInfo.InvariantCulture);

                if (invoiceFee != 0)
                {
                    var fullVatRate = VatRateMapping.GetVatRate(VatClass.Outgoing, invoice.Date, "NO");
                    // The fee is treated as gross including VAT, with the rate as a fraction. A
                    // fee of 125 at a rate of 0.25 gives a net of 100 and VAT of 25.
                    var unitPrice = invoiceFee / (1 + fullVatRate);

                    // AddArray's result is assigned back to Lines, so the fee line is kept.
                    invoice.Lines = invoice.Lines.AddArray(new InvoiceLine
                    {
                        Quantity = feeQuantity,
                        NetAmount = unitPrice,
                        VatAmount = invoiceFee - unitPrice,
                        Amount = invoiceFee,
                        Text = Translations.Fee
                    });
                }

                // Net and VAT are rebuilt from all lines, including the fee line, and replace the
                // values read from the header. Amount is left alone because the query already adds
                // GEBYR to it.
                invoice.NetAmount = invoice.Lines.Sum(l => l.NetAmount);
                invoice.VatAmount = invoice.Lines.Sum(l => l.VatAmount);
            }
        }

        /// <summary>
        /// Each configured criterion becomes a 1/0 flag column. Remainder, and the filter on a
        /// nonzero RESTBELOEP, are added only for open-only exports. WHERE 1=1 lets every later
        /// clause start with AND. The range bounds on FAKTURANR are inclusive.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            var commandText = "SELECT ";

            if (Settings.MaximumRows != null)
                commandText += "TOP " + Settings.MaximumRows.Value + " ";

            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                commandText += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                commandText += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                commandText += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";

            if (exportOpenOnly)
                commandText += "f.RESTBELOEP Remainder, ";

            // Amount is VARETOTAL plus GEBYR. Name2 is the column GetInvoice compares with Name.
            commandText += "f.FAKTURAID SourceEntryId, f.ORDRENR OrderNumber, f.FAKTURANR InvoiceNumber, f.KUNDENR CustomerNumber, f.LEVERINGSDATO DeliveryDate, f.FAKTURADATO InvoiceDate, f.FORFALLSDATO DueDate, f.GEBYR InvoiceFee, (f.VARETOTAL+f.GEBYR) Amount, f.KIDNR Kid, k.KUNDENAVN Name, k.KUNDENAVNPAAFAKTURA Name2, k.GATEADRESSE Address1, k.POSTNR ZipCode, k.POSTADRESSE City, k.TELEFON Phone, k.MOBILTELEFON CellPhone, k.EMAIL Email, k.VEDNAVN Reference, k.ORGANISASJONSNR OrganisationNumber " +
                 "FROM FAKTURA f " +
                 "INNER JOIN KUNDE k ON k.KUNDENR = f.KUNDENR " +
                 "WHERE 1=1";
            if (exportOpenOnly)
                commandText += " AND f.RESTBELOEP <> 0";
            if (range.From.HasValue)
                commandText += " AND f.FAKTURANR >= " + range.From.Value;
            if (range.To.HasValue)
                commandText += " AND f.FAKTURANR <= " + range.To.Value;
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                commandText += " AND (" + Settings.SqlFilter + ") ";
            if (Settings.StartDate != null)
                commandText += string.Format(" AND f.FAKTURADATO >= '{0:yyyy-MM-dd}'", Settings.StartDate.Value);

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// Net is recomputed as quantity × unit price, and VAT is what remains of Amount. For
        /// example, 3 × 40 = 120 net, and an Amount of 150 leaves 30 VAT.
        /// </summary>
        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var line = base.GetInvoiceLine(reader);

            line.NetAmount = line.Quantity * line.NetUnitPrice;
            line.VatAmount = line.Amount - line.NetAmount;

            return line;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            // Returns no command when lines are disabled.
            if (!Settings.GetInvoiceLines)
                return null;

            // Lines are matched by FAKTURAID against each invoice's SourceEntryId. Single quotes
            // inside the IDs are doubled before they are joined into the IN list.
            var commandText =
                "SELECT " +
                "f.FAKTURANR InvoiceNumber, " +
                "l.VARENR ProductNumber, " +
                "l.TEKST Text, " +
                "l.ANTALL Quantity, " +
                "l.PAKNING UnitCode, " +
                "l.BONGPRIS Amount, " +
                "l.ENHETSPRIS NetUnitPrice, " +
                "l.MVAPROSENT VatPercentage " +
                "FROM FAKTURALINJE l INNER JOIN FAKTURA f ON f.FAKTURAID = l.FAKTURAID " +
                "WHERE l.FAKTURAID IN ('" + string.Join("','", invoices.Select(i => i.SourceEntryId?.Replace("'", "''"))) + "')";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;
            return command;
        }
    }
}
