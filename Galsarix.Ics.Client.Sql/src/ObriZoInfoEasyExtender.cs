/*
 * Adds a parent postal number to each fetched invoice row, then turns that number into extra
 * invoice properties. GetFetchInvoiceCommand must rewrite the query first, because GetInvoice
 * reads the OverordnetPnr column that only the added join supplies. The rewrite edits the command
 * object it was given and returns that same object.
 */
using System;

namespace Galsarix.Ics.Client.Sql
{
    using System.Data.SqlClient;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;
    using Galsarix.Ics.ServiceContracts;
    using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
    using log4net;
    using System.Data;
    using System.Linq;

    public class ObriZoInfoEasyExtender : IFetchInvoiceCommandExtender, IGetInvoiceExtender
    {
        /// <summary>
        /// Passed as the format argument when GetInvoice builds the KID from the parent postal
        /// number.
        /// </summary>
        public const string KidFormat = "{I:6}{M10}";

        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range)
        {
            // Øverste PNR legges til i SELECT
            var selectFrom = " " + Environment.NewLine + "FROM";
            if (!original.CommandText.Contains(selectFrom))
            {
                throw new Exception("Could not find '" + selectFrom + "' in the original query");
            }
            if (!original.CommandText.Contains(" WHERE"))
            {
                throw new Exception("Could not find ' WHERE' in the original query");
            }

            // string.Replace changes every occurrence, so each matching FROM and each " WHERE" in
            // the text is rewritten. The join relies on the original query aliasing a table as PR.
            // Only parent numbers below 900000 match, so other rows get a NULL OverordnetPnr.
            original.CommandText =
                original.CommandText.Replace(selectFrom, ", [PMPOverordnet].[OverordnetPnr] " + Environment.NewLine + "FROM")
                    .Replace(" WHERE", @"
LEFT OUTER JOIN [PMPOverordnet] ON [PMPOverordnet].PostNummer = PR.PostNummer AND [PMPOverordnet].ReskontroNummer = PR.KontoNummer AND [PMPOverordnet].F_FIRMA = PR.F_FIRMA AND [PMPOverordnet].OverordnetPnr < 900000
 WHERE");

            return original;
        }


        public Invoice GetInvoice(Invoice invoice, IDataReader reader, Debtor debtor, Range range)
        {
            // https://www.infoeasy.no/oppslag/fakturaservice-faktura-tjenestene/formatkrav-til-besked-og-oppdragslegeme-for-innlogget-kunde/
            // https://www.infoeasy.no/oppslag/om-infoeasy/kunde/formatkrav-overordnet-for-kid-i-innkreving/
            var parentPostNumber = reader.ReadString("OverordnetPnr");
            // A null or empty parent number leaves the invoice and its properties untouched, so
            // rows without a matching parent get no KID.
            if (parentPostNumber.IsNotNullOrEmpty())
            {
                var kid = Kid.GenerateStandardKid(KidFormat, null, parentPostNumber, invoice.Date);
                invoice.Properties = invoice.Properties
                    .AddOrCreate("InfoEasy.OverordnetPostNummer", parentPostNumber)
                    .AddOrCreate("InfoEasy.BetalingsspesifikasjonKID", kid);
            }


            return invoice;
        }
    }
}
