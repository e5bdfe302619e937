/*
 * Selects invoices, partial invoices and credit notes from order tables as one aggregated SQL
 * query, one row per invoice. Amount is summed over the order lines. The query text holds {0} and
 * {1} placeholders, and only the final String.Format fills them with the connection's database and
 * ObjectOwner. When exportOpenOnly is set, only unpaid invoices with a non-zero summed amount are
 * kept.
 */
using Galsarix.Ics.ServiceContracts;
using System;
using System.Data;
using System.Globalization;

namespace Galsarix.Ics.Client.Sql
{
    public class ProdsysImplementation : SqlImplementationBase<ServiceContracts.ProdsysSettings>
    {
        public ProdsysImplementation(ServiceContracts.ProdsysSettings settings) : base(settings)
        {
            // Rejects null settings with ArgumentNullException.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
        }           

        /// <summary>
        /// Creates a command to select all open invoices.
        /// </summary>
        /// <param name="connection">
        /// An opened database connection.
        /// </param>
        /// <param name="transaction">
        /// An active database transaction.
        /// </param>
        /// <param name="exportOpenOnly">
        /// Flag indication whether to export open invoices only.
        /// </param>
        /// <returns>
        /// The created IDbCommand.
        /// </returns>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // Unlike exportOpenOnly, which is supported here, a null range is rejected.
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }
          
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            var sql = @"SELECT ";

            // Caps the row count. For example, MaximumRows 100 produces "SELECT TOP 100 ".
            if (Settings.MaximumRows != null)
            {
                sql += String.Format("TOP {0} ", Settings.MaximumRows.Value);
            }

            // Each line contributes price × (1 − Rabatt) × (1 + VAT rate) × quantity × (1 −
            // Prosent). For example, 100 × 0.9 × 1.25 × 2 × 1 = 225. DueDate is the invoice date
            // plus the payment-term days. Currency is reached through the order lines, and the
            // address through the order's invoice address.
            sql += @"[{0}].[{1}].Ordre.KategoriNr_Ord AS InvoiceNumber, 
[{0}].[{1}].Ordre.FakturaDato_Ord AS InvoiceDate, 
[{0}].[{1}].Ordre.FakturaDato_Ord + [{0}].[{1}].Betalingsbetingelse.Dager_BeBe AS DueDate, 
[{0}].[{1}].Valuta.Kode_Va AS CurrencyCode, 
SUM((([{0}].[{1}].Ordre_Linjer.Pris_OrLi * (1 - [{0}].[{1}].Ordre_Linjer.Rabatt_OrLi)) * (1 + [{0}].[{1}].Mva.Verdi_Mva) * [{0}].[{1}].Ordre_Linjer.Antall_OrLi) 
                        * (1 - [{0}].[{1}].Ordre_Linjer.Prosent_OrLi)) AS Amount, 
[{0}].[{1}].Ordre.Kid_Ord AS KID, UPPER([{0}].[{1}].Sprak.ID_Spr) AS LanguageCode, 
[{0}].[{1}].Kontakt.KundeNr_Kon AS CustomerNumber, 
[{0}].[{1}].Kontakt.Navn_Kon AS Name, 
[{0}].[{1}].Kontakt_Adresse.Adresse_KA AS Address1, 
[{0}].[{1}].Kontakt_Adresse.Postboks_KA AS Address2, 
[{0}].[{1}].Kontakt_Adresse.Postnr_KA AS ZipCode, 
[{0}].[{1}].Kontakt_Adresse.Poststed_KA AS City, 
UPPER([{0}].[{1}].Land.Kode_Lan) AS CountryCode, 
[{0}].[{1}].Kontakt.Telefon1_Kon AS Phone, 
[{0}].[{1}].Kontakt.Telefon2_Kon AS PrivatePhone, 
[{0}].[{1}].Kontakt.Mobil1_Kon AS CellPhone, 
Kontakt_1.EPost_Kon AS Email, 
[{0}].[{1}].Kontakt.OrgNr_Kon AS OrganisationNumber
FROM [{0}].[{1}].Land 
RIGHT OUTER JOIN [{0}].[{1}].Kontakt_Adresse ON [{0}].[{1}].Land.ID_LA = [{0}].[{1}].Kontakt_Adresse.Land_KA 
RIGHT OUTER JOIN [{0}].[{1}].Valuta 
RIGHT OUTER JOIN [{0}].[{1}].Ordre 
INNER JOIN [{0}].[{1}].Kontakt ON [{0}].[{1}].Ordre.Kunde_Ord = [{0}].[{1}].Kontakt.ID_Kon 
INNER JOIN [{0}].[{1}].Betalingsbetingelse ON [{0}].[{1}].Ordre.BetalingsBet_Ord = [{0}].[{1}].Betalingsbetingelse.ID_BeBe 
LEFT OUTER JOIN [{0}].[{1}].Ordre_Linjer ON [{0}].[{1}].Ordre.ID_Ord = [{0}].[{1}].Ordre_Linjer.IDOrd_OrLi ON [{0}].[{1}].Valuta.ID_Va = [{0}].[{1}].Ordre_Linjer.Valuta_OrLi 
LEFT OUTER JOIN [{0}].[{1}].Kontakt AS Kontakt_1 ON [{0}].[{1}].Ordre.DeresRef_Ord = Kontakt_1.ID_Kon 
LEFT OUTER JOIN [{0}].[{1}].Mva ON [{0}].[{1}].Ordre_Linjer.Mva_OrLi = [{0}].[{1}].Mva.ID_Mva 
LEFT OUTER JOIN [{0}].[{1}].Sprak ON [{0}].[{1}].Kontakt.Sprak_Kon = [{0}].[{1}].Sprak.ID_Spr ON [{0}].[{1}].Kontakt_Adresse.ID_KA = [{0}].[{1}].Ordre.FakturaAdr_Ord
WHERE      (Ordre.Kategori_Ord IN ('Faktura', 'Delfaktura', 'Kreditnota')) AND (Ordre.FakturaDato_Ord IS NOT NULL)
";

            // Treats an invoice with no paid date as open.
            if (exportOpenOnly)
            {
                sql += " AND Ordre.BetaltDato_Ord IS NULL";
            }

            // Both bounds are inclusive on the category number, which is selected as
            // InvoiceNumber.
            if (range.From != null)
            {
                sql += " AND Ordre.KategoriNr_Ord >= " + range.From.Value;
            }

            if (range.To != null)
            {
                sql += " AND Ordre.KategoriNr_Ord <= " + range.To.Value;
            }

            if (this.Settings.StartDate.HasValue)
            {
                // The invariant culture keeps the date separators independent of the machine's
                // locale.
                sql += string.Format(" AND Ordre.FakturaDato_Ord >= '{0}'", this.Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            }

            // Because the whole text passes through String.Format afterwards, {0} and {1} in the
            // filter resolve to database and owner, and any other braces in it would be read as
            // format items.
            if (!String.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " AND (" + Settings.SqlFilter + ")";
            }


            // The GROUP BY repeats every non-aggregated select expression and must come before the
            // optional HAVING.
            sql += @" GROUP BY [{0}].[{1}].Ordre.KategoriNr_Ord, [{0}].[{1}].Ordre.FakturaDato_Ord, [{0}].[{1}].Ordre.FakturaDato_Ord + [{0}].[{1}].Betalingsbetingelse.Dager_BeBe, [{0}].[{1}].Valuta.Kode_Va, [{0}].[{1}].Ordre.Kid_Ord, [{0}].[{1}].Sprak.ID_Spr, 
                        [{0}].[{1}].Kontakt.KundeNr_Kon, [{0}].[{1}].Kontakt.Navn_Kon, [{0}].[{1}].Kontakt_Adresse.Adresse_KA, [{0}].[{1}].Kontakt_Adresse.Postboks_KA, [{0}].[{1}].Kontakt_Adresse.Postnr_KA, [{0}].[{1}].Kontakt_Adresse.Poststed_KA, 
                        [{0}].[{1}].Kontakt.Telefon1_Kon, [{0}].[{1}].Kontakt.Telefon2_Kon, [{0}].[{1}].Kontakt.Mobil1_Kon, Kontakt_1.EPost_Kon, [{0}].[{1}].Kontakt.OrgNr_Kon, [{0}].[{1}].Land.Kode_Lan, [{0}].[{1}].Ordre.Kategori_Ord
";

            if (exportOpenOnly)
            {
                // Repeats the Amount expression so that open invoices whose lines sum to zero are
                // left out.
                sql += @" HAVING SUM((([{0}].[{1}].Ordre_Linjer.Pris_OrLi * (1 - [{0}].[{1}].Ordre_Linjer.Rabatt_OrLi)) * (1 + [{0}].[{1}].Mva.Verdi_Mva) * [{0}].[{1}].Ordre_Linjer.Antall_OrLi) 
                        * (1 - [{0}].[{1}].Ordre_Linjer.Prosent_OrLi)) <> 0";
            }
        

            // Resolves every {0} to the connection's database and every {1} to ObjectOwner.
            command.CommandText = String.Format(sql, connection.Database, Settings.ObjectOwner);
            return command;
        }
    }
}
