/*
 * Reads invoices and invoice lines over ODBC from the Kunde, IS_Faktura, Bilag and uBilag tables.
 * The invoice query joins each invoice to its customer, and the lines query fetches the lines of a
 * given batch of invoices by number. After the base class maps an invoice row, GetInvoice adjusts
 * the debtor's address from the street-address column and rejects rows carrying a credit note
 * number.
 */
using System;
using System.Linq;
using Galsarix.Ics.ServiceContracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.FileFormats;
using System.Data;

namespace Galsarix.Ics.Client.Sql
{
    public class IsPremiumImplementation : SqlImplementationBase<IsPremiumSettings>
    {
        public IsPremiumImplementation(IsPremiumSettings settings) : base(settings)
        {
        }

        protected override IDbConnection CreateConnection()
        {
            // The prefix check ignores case, so "dsn=..." also opens an OdbcConnection; any other
            // connection string throws.
            if (Settings.ConnectionString.StartsWith("DSN=", StringComparison.CurrentCultureIgnoreCase))
            {
                return new System.Data.Odbc.OdbcConnection(Settings.ConnectionString);
            }
            throw new NotSupportedException("Only DSN connections are currently supported");
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, ServiceContracts.Range range)
        {
            // The debtor passed in is the one whose address is rewritten below, after the base
            // mapping has run.
            var result = base.GetInvoice(reader, debtor, range);
            var secondary = ReadString(reader, "SecondaryAddress");
            // Only fills the address when both Address1 and Address2 are empty and the secondary
            // text is not blank. Example: "Storgata 1", newline, "Bygg B", newline, "Inngang 2"
            // gives Address1 "Storgata 1" and Address2 "Bygg B" plus newline plus "Inngang 2".
            // Because the text has a non-blank character, at least one entry survives
            // RemoveEmptyEntries, so First() has something to return.
            if (!string.IsNullOrWhiteSpace(secondary) && string.IsNullOrEmpty(debtor.Address.Address1) && string.IsNullOrEmpty(debtor.Address.Address2))
            {
                var split = secondary.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                debtor.Address.Address1 = split.First();
                debtor.Address.Address2 = string.Join(Environment.NewLine, split.Skip(1));
            }
            // A CreditNoteNumber that IsNullOrDefault does not accept as "0" (compared ordinally)
            // aborts reading with an exception.
            if (!ReadString(reader, "CreditNoteNumber").IsNullOrDefault("0", StringComparison.Ordinal))
            {
                throw new NotImplementedException("Using credit note number is not yet implemented");
            }
            return result;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, ServiceContracts.Range range)
        {
            // Calling with exportOpenOnly true throws before any command is created.
            if (exportOpenOnly)
            {
                throw new NotSupportedException("exportOpenOnly is not yet supported");
            }
            
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // Customers and invoices are joined through the WHERE clause, so every later condition
            // is appended with AND. There is no ORDER BY, so rows come back in whatever order the
            // driver returns them.
            command.CommandText = @"SELECT 
    IS_Faktura.Fakturanr AS InvoiceNumber, 
    IS_Faktura.KREDITNOTA_NR AS CreditNoteNumber,    
    IS_Faktura.FakturaDato AS InvoiceDate,    
    IS_Faktura.Forfallsdato AS Duedate,    
    IS_Faktura.Fakturareferanse AS Reference,    
    IS_Faktura.Totalt AS Amount,    
    IS_Faktura.Moms AS VATAmount,    
    IS_Faktura.Netto AS NETAmount,    
    Kunde.Kundenr AS CustomerNumber,    
    Kunde.Navn AS Name,    
    Kunde.Telefon_Nr AS Phone,    
    Kunde.Epost AS Email,    
    Kunde.ForetaksNr AS OrganisationNumber,    
    Kunde.Adr1 AS Address1,    
    Kunde.Adr2 AS Address2,    
    Kunde.Gate_Adr AS SecondaryAddress, 
    Kunde.Post_Nr AS Zipcode,    
    Kunde.Sted AS CITY
FROM 
    Kunde,    
    IS_Faktura
WHERE Kunde.PRIMARYKEY = IS_Faktura.KundeID ";

            // Range bounds are inclusive and are written into the SQL as numbers compared against
            // Fakturanr.
            if (range.From.HasValue)
                command.CommandText += " AND IS_Faktura.Fakturanr >= " + range.From.Value;
            if (range.To.HasValue)
                command.CommandText += " AND IS_Faktura.Fakturanr <= " + range.To.Value;
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                command.CommandText += " AND (" + Settings.SqlFilter + ")";
            // The start date is written as a quoted yyyy-MM-dd literal and compared directly with
            // FakturaDato.
            if (Settings.StartDate.HasValue)
                command.CommandText += " AND IS_Faktura.FakturaDato >= '" + Settings.StartDate.Value.ToString("yyyy-MM-dd") + "'";

            return command;
        }

        /// <summary>
        /// Lines are joined uBilag to Bilag to IS_Faktura through their PRIMARYKEY columns, and
        /// each line carries its InvoiceNumber. Example: invoices numbered 101 and 102 produce "IN
        /// (101,102)".
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            command.CommandText = @"
SELECT 
IS_Faktura.Fakturanr AS InvoiceNumber, 
uBilag.VARE_Beskrivelse AS Text,
uBilag.VARE_Enhet AS UnitCode, 
uBilag.Alt_Vnr AS ProductNumber, 
uBilag.Dato AS Date, 
uBilag.Moms AS VatAmount, 
uBilag.SM2 AS NetAmount, 
uBilag.SM3 AS Amount,
uBilag.Antall AS Quantity, 
uBilag.Vare_Pris AS NetUnitPrice

FROM uBilag, Bilag, IS_Faktura
WHERE Bilag.PRIMARYKEY = uBilag.BilagID AND IS_Faktura.PRIMARYKEY = Bilag.FakturaID AND IS_Faktura.Fakturanr IN (" + string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()) + ")";
            return command;
        }

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, ServiceContracts.Range range)
        {
            throw new NotImplementedException();
        }
    }
}
