/*
 * Builds the SQL text that reads invoices, invoice lines and payments from customer ledger, order
 * and customer register views, and adjusts the invoices it reads, by overriding hooks of
 * SqlImplementationBase. Every query fills its {0} and {1} placeholders with the connection's
 * database name and Settings.ObjectOwner. GetInvoice reads the PrintedInvoice column, which the
 * invoice query selects only under the same condition that makes GetInvoice read it.
 * FetchWcfInvoices passes the base class's invoices through and fills in net, VAT and rounding
 * totals from their lines where the header lacks them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.Duett;
using Galsarix.Ics.Library;
using Invoice = Galsarix.Ics.ServiceContracts.Invoice;

namespace Galsarix.Ics.Client.Sql
{
	public class DuettImplementation : SqlImplementationBase<DuettSettings>
	{
        public DuettImplementation(DuettSettings settings)
            : base(settings)
		{
		}

        /// <summary>
        /// Runs lazily, one invoice at a time; amounts are derived only for full exports with
        /// invoice lines enabled and lines already attached.
        /// </summary>
        protected override IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly)
        {
            foreach (var invoice in base.FetchWcfInvoices(range, exportOpenOnly))
            {
                if (!exportOpenOnly && Settings.GetInvoiceLines && invoice.Lines != null)
                    SetAmounts(invoice);
                yield return invoice;
            }
        }

        /// <summary>
        /// Only fills totals when the header has no net amount; null line amounts count as 0.
        /// Example: Amount 1250.40, line nets 1000, VAT 250 gives rounding 0.40, so all three are
        /// set; a difference of 1 or more leaves the invoice untouched.
        /// </summary>
        private static void SetAmounts(Invoice invoice)
        {
            if (!invoice.NetAmount.HasValue)
            {
                decimal netAmount = invoice.Lines.Sum(l => l.NetAmount ?? 0);
                decimal vatAmount = invoice.Lines.Sum(l => l.VatAmount ?? 0);
                decimal rounding = invoice.Amount - netAmount - vatAmount;
                if (Math.Abs(rounding) < 1)
                {
                    invoice.NetAmount = netAmount;
                    invoice.VatAmount = vatAmount;
                    invoice.Rounding = rounding;
                }
            }
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // This condition must stay identical to the one that adds PrintedInvoice to the select
            // list, or the column is read when the query does not return it.
            if (!exportOpenOnly && Settings.GetPrintedInvoices)
            {
                var printedInvoiceBytes = reader.ReadBytes("PrintedInvoice");
                // Attaches a PDF named after the invoice only when bytes came back.
                if (printedInvoiceBytes.IsNotNullOrEmpty())
                    invoice.PrintedInvoice = new Attachment
                    {
                        File = printedInvoiceBytes,
                        Name = invoice.GetName() + ".pdf",
                        ContentType = "application/pdf"
                    };
            }
            return invoice;
        }

		protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
		{
            if (range == null) 
                throw new ArgumentNullException("range");

			var command = connection.CreateCommand();
			command.Transaction = transaction;

		    var commandText = "SELECT ";
		    // TOP goes directly after SELECT; e.g. MaximumRows 500 gives "SELECT TOP 500
		    // o.VH_your_reference ...", with the leading space of the next part separating them.
		    if (Settings.MaximumRows != null)
		    {
                commandText += "TOP " + Settings.MaximumRows.Value;
		    }
            commandText += " o.VH_your_reference Reference, \r\n" +
                "o.VH_delivery_date DeliveryDate, \r\n" +
                "r.Art VoucherTypeCode, \r\n" +
                "ISNULL(r.Fritekst, r.ArtNavn) Text, \r\n" +
                "r.Kunde CustomerNumber,\r\n" +
                "k.Kundenavn Name,\r\n" +
                "k.Organisasjonsnr OrganisationNumber, \r\n" +
                "isnull([Adresse1], '') Address1,\r\n" +
                "isnull(char(13) + char(10) + Adresse2, '') + isnull(char(13) + char(10) + Adresse3, '') Address2,\r\n" +
                "[Postnr] ZipCode,\r\n" +
                "[Poststed] City,\r\n" +
                "[Epost] Email,\r\n" +
                "[TlfPrivat] PrivatePhone,\r\n" +
                "[Dato] InvoiceDate,\r\n" +
                "[Forfallsdato] DueDate,\r\n" +
                "[KID],\r\n" +
                "[Bilag] VoucherNumber, \r\n" +
                "[Refnr] InvoiceNumber,\r\n" +
                "[Ansatt] SalesPerson";
            if (exportOpenOnly)
            {
                // Open-only exports always report NOK as currency and take the NOK amount.
                commandText += ", [Restbeløp] Remainder,\r\n" +
                               "'NOK' CurrencyCode, \r\n" +
                               "[Beløp] Amount";
            }
            else
            {
                // Full exports prefer the currency amount and code, falling back to the NOK amount
                // and 'NOK' when the currency columns are NULL.
                commandText += ", ISNULL([Valutabeløp], [Beløp]) Amount,\r\n" +
                               "ISNULL([Valutakode], 'NOK') CurrencyCode";
            }

            if (!exportOpenOnly && Settings.GetPrintedInvoices)
            {
                commandText += ", r.[Bilde] AS PrintedInvoice";
            }

            // WHERE 1=1 lets every following filter begin with "and" whatever combination is
            // appended.
            commandText += " FROM [{0}].[{1}].[vReskontroKunder] r\r\n" +
                 "LEFT JOIN [{0}].[{1}].[vwsOrderHeader] o ON o.VL_refno = r.[Refnr] AND o.VHC_year = r.[RegnÅr]\r\n" +
                 "LEFT join [{0}].[{1}].[vKunderegister] k on r.Kunde = k.Kunde\r\n" +
                 "WHERE 1=1 ";

            if (exportOpenOnly)
		    {
                // Besides open entries, also selects entries whose non-empty reference number
                // matches any open entry, so settled parts belonging to an open invoice come
                // along.
                if (Settings.GetRelatedEntriesForOpenEntries)
                {
                    commandText += " and (Restbeløp <> 0 OR (ISNULL(Refnr,'') <> '' AND Refnr IN (SELECT Refnr FROM [{0}].[{1}].[vReskontroKunder] WHERE Restbeløp <> 0)))";
                }
                else
                {
                    commandText += " and [Restbeløp] <> 0";
                }
		    }
		    else
		    {
				// Full exports are restricted to invoice, cash invoice and interest note type
				// codes, written as a comma-separated list.
				commandText += " and Art in (" + String.Join(",", DuettVoucherTypes.Invoice.Concat(DuettVoucherTypes.CashInvoice).Concat(DuettVoucherTypes.InterestNote)) + ")";
		    }

			if (!string.IsNullOrEmpty(Settings.SqlFilter))
				commandText += " and (" + Settings.SqlFilter + ")";

            // The range applies to the reference number; a null result adds no range clause.
            var rangeFilter = new AlphaNumericSqlRangeFilterBuilder("[Refnr]").Get(range);
            if (rangeFilter != null)
                commandText += " and (" + rangeFilter + ")";

		    if (Settings.StartDate.HasValue)
		    {
                // The start date is written as a literal in yyyy/MM/dd form, independent of the
                // current culture.
                commandText += string.Format(" AND [Dato] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
		    }

		    commandText += " ORDER BY InvoiceNumber";
			// Formatting runs over the complete text, so SqlFilter and range filter text are part
			// of the format string too and any braces in them are treated as format syntax.
			command.CommandText = String.Format(commandText, connection.Database, Settings.ObjectOwner);

			return command;
		}

		protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
		{
            // Cash invoice and cash payment codes set CashInvoice; invoice and cash invoice codes
            // then take the base type, interest note codes map directly, and every other code
            // becomes a credit note.
            var voucherTypeCode = invoice.VoucherTypeCode.ToInt32();
		    if (DuettVoucherTypes.CashInvoice.Concat(DuettVoucherTypes.CashPayment).Contains(voucherTypeCode))
		        invoice.CashInvoice = true;
			if (DuettVoucherTypes.Invoice.Concat(DuettVoucherTypes.CashInvoice).Contains(voucherTypeCode))
                return base.GetVoucherType(reader, invoice);
            if (DuettVoucherTypes.InterestNote.Contains(voucherTypeCode))
                return VoucherType.InterestNote;
            return VoucherType.CreditNote;
		}

        protected override bool RequiresFirstAndLastWithSameDigits
        {
            get { return true; }
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            // A null command means no line query is run when invoice lines are disabled.
            if (!Settings.GetInvoiceLines)
            {
                return null;
            }

            // Only invoices whose voucher type counts as an invoice contribute, joined unquoted;
            // with none, the IN list becomes (NULL), which matches no rows.
            var invoiceNumbers = String.Join(", ", invoices.Where(i => i.VoucherType.IsInvoice()).Select(i => i.InvoiceNumber));

            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // Column aliases are the names the line reader expects; NULL quantities and amounts
            // become 0, and Amount is net plus VAT.
            var commandText = "SELECT o.VL_refno InvoiceNumber, " +
                "ISNULL(l.VL_count_comitted,0) Quantity, " +
                "ISNULL(l.VL_unit_price,0) NetUnitPrice, " +
                "ISNULL(l.VL_calc_amount,0) NetAmount, " +
                "ISNULL(l.VL_vat_amount,0) VatAmount, " +
                "(ISNULL(l.VL_vat_amount,0) + ISNULL(l.VL_calc_amount,0)) Amount, " +
                "l.VL_text Text, " +
                "l.AR_key ProductNumber " +
                "FROM [{0}].[{1}].[vwsOrderLine] l INNER JOIN [{0}].[{1}].[vwsOrderHeader] o ON o.VH_Number = l.VH_Number AND o.VHC_year = l.VHC_year " +
                "WHERE o.VL_refno IN (" + (invoiceNumbers.Length == 0 ? "NULL" : invoiceNumbers) + ") AND (datalength(l.VL_text) > 1 OR l.VL_count_comitted IS NOT NULL OR l.VL_calc_amount IS NOT NULL) " +
                "ORDER BY o.VH_ref, l.VL_line_number";

            command.CommandText = String.Format(commandText, connection.Database, Settings.ObjectOwner);

            return command;
        }

		protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
		{
		    if (range == null)
		        throw new ArgumentNullException("range");

			var command = connection.CreateCommand();
			command.Transaction = transaction;

			// Amount is negated, so a ledger amount of -500 is reported as 500.
			var commandText = "SELECT \r\n" +
            "r.Art VoucherTypeCode, \r\n" +
            "ISNULL(r.Fritekst, r.ArtNavn) Text, \r\n" +
            "r.Kunde CustomerNumber,\r\n" +
            "k.Kundenavn Name,\r\n" +
            "k.Organisasjonsnr OrganisationNumber, \r\n" +
            "isnull([Adresse1], '') Address1,\r\n" +
            "isnull(char(13) + char(10) + Adresse2, '') + isnull(char(13) + char(10) + Adresse3, '') Address2,\r\n" +
            "[Postnr] ZipCode,\r\n" +
            "[Poststed] City,\r\n" +
            "[Epost] Email,\r\n" +
            "[TlfPrivat] PrivatePhone,\r\n" +
            "[Dato] PaymentDate,\r\n" +
            "[KID],\r\n" +
            "[Bilag] PaymentNumber, \r\n" +
            "[Refnr] InvoiceNumber,\r\n" +
            "[Ansatt] SalesPerson, \r\n" +
            "-ISNULL([Valutabeløp], [Beløp]) Amount,\r\n" +
            "ISNULL([Valutakode], 'NOK') CurrencyCode\r\n" +
            "FROM [{0}].[{1}].[vReskontroKunder] r\r\n" +
            "LEFT join [{0}].[{1}].[vKunderegister] k on r.Kunde = k.Kunde\r\n" +
            "WHERE 1=1 ";

			// Here the placeholders are filled before filters are appended, so SqlFilter and range
			// text are not treated as format strings.
			commandText = string.Format(commandText, connection.Database, Settings.ObjectOwner);

			// Payment and cash payment codes are combined with Union, which drops any code present
			// in both lists.
			commandText += " and Art in (" + string.Join(",", DuettVoucherTypes.Payment.Union(DuettVoucherTypes.CashPayment)) + ")";
			
			if (!string.IsNullOrEmpty(Settings.SqlFilter))
				commandText += " and (" + Settings.SqlFilter + ")";

			// Payments are ranged on the voucher number, unlike invoices, which use the reference
			// number.
			var rangeFilter = new AlphaNumericSqlRangeFilterBuilder("[Bilag]").Get(range);
			if (rangeFilter != null)
				commandText += " and (" + rangeFilter + ")";

			if (Settings.StartDate.HasValue)
			{
                commandText += string.Format(" AND [Dato] >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
			}

			commandText += " ORDER BY PaymentNumber";

			command.CommandText = commandText;

			return command;
		}
	}
}
