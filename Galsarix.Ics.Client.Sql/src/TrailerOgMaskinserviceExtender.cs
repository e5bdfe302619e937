/*
 * Adds machine details to invoice lines and groups them under machine headings. The fetch command
 * is rewritten to join a machine table and return four extra columns, and each line read stores
 * those columns as properties. FilterInvoices then reads those properties to put a zero-amount
 * heading line before each run of lines that share a machine. The filter therefore only works when
 * the rewritten command produced the lines.
 */
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Galsarix.Ics.Client.Sql
{
    public class TrailerOgMaskinserviceExtender : IFetchInvoiceLinesCommandExtender, IGetInvoiceLineExtender, IFilterInvoicesExtender
    {
        /// <summary>
        /// ObjectOwner from these settings is used as the schema of the joined machine table.
        /// </summary>
        protected UniMicroSettings Settings { get; set; }

        public TrailerOgMaskinserviceExtender(UniMicroSettings settings)
        {
            Settings = settings;
        }

        public IDbCommand GetFetchInvoiceLinesCommand(IDbCommand original, Invoice[] invoiceBulk)
        {
            // A missing command or command text is returned unchanged.
            if (original == null || original.CommandText == null)
            {
                return original;
            }

            if (original.Connection == null)
            {
                throw new Exception("Connection was null");
            }

            // String.Replace changes every match, so each " FROM " and " WHERE " in the text gets
            // the extra columns or the join. The join assumes the query aliases the order as o.
            // Dropping " AND l.Kontonr > 0" also keeps lines whose account number is zero or
            // below.
            original.CommandText = original.CommandText
                .Replace(" FROM ", ", maskin.Tekst2 MaskinNavn, maskin.Serienr MaskinSerienummer, maskin.bTekst MaskinTekst, maskin.MaskinID MaskinID \r\nFROM ")
                .Replace(" WHERE ", " \r\nLEFT OUTER JOIN [" + original.Connection.Database + "].[" + Settings.ObjectOwner + "].[Maskiner] maskin ON o.Userdefined_33 = maskin.MaskinID\r\nWHERE ")
                .Replace(" AND l.Kontonr > 0", "");

            return original;
        }

        public bool? GetLinesForVoucher(IVoucher voucher)
        {
            return null;
        }

        public Ics.ServiceContracts.InvoiceLine GetInvoiceLine(Ics.ServiceContracts.InvoiceLine invoiceLine, IDataReader reader)
        {
            // A null line is passed through before the reader is touched.
            if (invoiceLine == null)
            {
                return null;

            }

            // The reader must carry the four columns added by GetFetchInvoiceLinesCommand.
            invoiceLine.Properties = invoiceLine.Properties.AddArray("TrailerOgMaskinservice.MaskinNavn", reader.ReadString("MaskinNavn"))
                .AddArray("TrailerOgMaskinservice.MaskinSerienummer", reader.ReadString("MaskinSerienummer"))
                .AddArray("TrailerOgMaskinservice.MaskinTekst", reader.ReadString("MaskinTekst"))
                .AddArray("TrailerOgMaskinservice.MaskinID", reader.ReadString("MaskinID"));
            
            return invoiceLine;
        }

        /// <summary>
        /// This runs lazily, and each invoice's Lines is replaced just before that invoice is
        /// yielded.
        /// </summary>
        public IEnumerable<Invoice> FilterInvoices(IEnumerable<Invoice> invoices, IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly)
        {
            foreach (Invoice invoice in invoices)
            {
                // This resets for each invoice, so a machine's first line in every invoice gets a
                // heading.
                int? currentMaskinID = null;
                List<Ics.ServiceContracts.InvoiceLine> newInvoiceLines = new List<Ics.ServiceContracts.InvoiceLine>();

                foreach (Ics.ServiceContracts.InvoiceLine invoiceLine in invoice.Lines)
                {
                    int? maskinID = invoiceLine
                        .Properties
                        .TryGet("TrailerOgMaskinservice.MaskinID")
                        .ToInt32Nullable();

                    // Lines whose machine IDs are 5, 5, none, 5, 7 get headings before the first
                    // 5, the second run of 5 and the 7. Lines with a missing or zero ID never get
                    // one.
                    if (maskinID.GetValueOrDefault() != 0 && maskinID != currentMaskinID)
                    {
                        newInvoiceLines.Add(new Ics.ServiceContracts.InvoiceLine
                        {
                            Quantity = 0m,
                            NetAmount = 0.00m,
                            VatAmount = 0.00m,
                            Amount = 0.00m,
                            NetUnitPrice = 0.00m,
                            Text = "Maskin: " + invoiceLine.Properties.TryGet("TrailerOgMaskinservice.MaskinNavn") +
                                ", serienr. " + invoiceLine.Properties.TryGet("TrailerOgMaskinservice.MaskinSerienummer") +
                                "\r\n" + invoiceLine.Properties.TryGet("TrailerOgMaskinservice.MaskinTekst")
                        });
                    }

                    newInvoiceLines.Add(invoiceLine);

                    // This is also set when the ID is missing, so a machine run that follows such
                    // a line starts a new heading.
                    currentMaskinID = maskinID;
                }

                invoice.Lines = newInvoiceLines.ToArray();

                yield return invoice;
            }
        }
    }
}
