/*
 * Reads invoices and their lines from an ODBC data source reached only through a DSN. The invoice
 * query joins customers and per-site KID settings. GetInvoice then fills an empty address from a
 * secondary address field and, when KID is switched on for the site, builds a KID from the
 * configured length. Line rows are matched back to their invoices through the invoice primary key,
 * returned as InvoiceSourceEntryId.
 */
using System;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
  public class IsPremiumImplementation : SqlImplementationBase<IsPremiumSettings>
  {
    public IsPremiumImplementation(IsPremiumSettings settings) 
      : base(settings)
    {
    }

    public override IDbConnection CreateDatabaseConnection()
    {
      // The prefix check ignores case, so "dsn=" is accepted as well.
      if (Settings.ConnectionString.StartsWith("DSN=", StringComparison.CurrentCultureIgnoreCase))
        return new System.Data.Odbc.OdbcConnection(Settings.ConnectionString);

      throw new NotSupportedException("Only DSN connections are currently supported");
    }

    protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
    {
      var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

      var secondaryAddress = reader.ReadString("SecondaryAddress");
      // The secondary address is used only when both ordinary address lines are empty. Because it
      // must contain non-whitespace text, the split always leaves at least one entry for First().
      if (!string.IsNullOrWhiteSpace(secondaryAddress) && string.IsNullOrEmpty(debtor.Address.Address1) && string.IsNullOrEmpty(debtor.Address.Address2))
      {
        // For example, "Street 1", newline, "Box 5", newline, "Floor 2" gives Address1 "Street 1"
        // and Address2 "Box 5" and "Floor 2" joined by a newline. Empty lines are dropped.
        var splitted = secondaryAddress.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        debtor.Address.Address1 = splitted.First();
        debtor.Address.Address2 = string.Join(Environment.NewLine, splitted.Skip(1));
      }

      int kidActivatedValue = reader.ReadInt("KidActivatedValue");
      if (kidActivatedValue == 1) // Kid är aktiverat
      {
        int kidLengthValue = reader.ReadInt("KidLengthValue");
        string internalCustomerNumber = reader.ReadString("InternalCustomerNumber");
        // The KID pattern depends on the site's KID length setting. A length of 11 includes both
        // the internal customer number and invoice parts, and a length of 6 uses only the invoice
        // part. Any other length stops the read with an exception.
        if (kidLengthValue == 11)
          invoice.Kid = Kid.GenerateStandardKid("{I:5}{C:5}{M10}", internalCustomerNumber, invoice.NumberFormatted, invoice.Date);
        else if (kidLengthValue == 6)
          invoice.Kid = Kid.GenerateStandardKid("{I:5}{M10}", internalCustomerNumber, invoice.NumberFormatted, invoice.Date);
        else
          throw new Exception("KID length " + kidLengthValue + " is not yet supported");
      }

      return invoice;
    }

    /// <summary>
    /// A credit note's own number replaces the invoice number whenever it is nonzero. For example,
    /// KREDITNOTA_NR 700 gives 700, and KREDITNOTA_NR 0 with Fakturanr 1500 gives 1500. The same
    /// expression is used in the range filters, so ranges apply to the number that is exported.
    /// </summary>
    const string InvoiceNumberField = "(CASE WHEN IS_Faktura.KREDITNOTA_NR <> 0 THEN IS_Faktura.KREDITNOTA_NR ELSE IS_Faktura.Fakturanr END)";

    protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
    {
      // Criteria for 'Nøkkel 10 = Bruk kid? = 1', L1-74:L1-79 and L1-31:L1-35
      // Criteria for 'Nøkkel 11 = Kid lengde = 6' or 11 , L1-68:L1-73 and L1-31:L1-35

      if (exportOpenOnly)
        throw new NotSupportedException("exportOpenOnly is not yet supported");

      IDbCommand command = connection.CreateCommand();
      command.Transaction = transaction;
      // The KID settings are joined with LEFT OUTER JOIN on the customer's site, so invoices are
      // still returned when a site lacks those keys.
      command.CommandText = @"SELECT " + InvoiceNumberField + @" AS InvoiceNumber, 
    IS_Faktura.PRIMARYKEY SourceEntryId, 
    IS_Faktura.FakturaDato AS InvoiceDate,    
    IS_Faktura.Forfallsdato AS Duedate,    
    IS_Faktura.Fakturareferanse AS Reference,    
    IS_Faktura.Totalt AS Amount,    
    IS_Faktura.Moms AS VATAmount,    
    IS_Faktura.Netto AS NETAmount,    
    ISNULL(Kunde.Overf_Nr, Kunde.Kundenr) AS CustomerNumber,    
    Kunde.Kundenr AS InternalCustomerNumber, 
    Kunde.Navn AS Name,    
    Kunde.Telefon_Nr AS Phone,    
    Kunde.Epost AS Email,    
    Kunde.ForetaksNr AS OrganisationNumber,    
    Kunde.Adr1 AS Address1,    
    Kunde.Adr2 AS Address2,    
    Kunde.Gate_Adr AS SecondaryAddress, 
    Kunde.Post_Nr AS Zipcode,    
    Kunde.Sted AS CITY,
    kidLength.KeyValue AS KidLengthValue,
    kidActivated.KeyValue AS KidActivatedValue
FROM IS_Faktura 
INNER JOIN Kunde ON Kunde.PRIMARYKEY = IS_Faktura.KundeID 
LEFT OUTER JOIN IS_Syskeys AS kidActivated ON kidActivated.Keyfield = 'BRUK_KID' AND kidActivated.IS_SITEID = Kunde.IS_SITEID
LEFT OUTER JOIN IS_Syskeys AS kidLength ON kidLength.Keyfield = 'KID' AND kidLength.IS_SITEID = Kunde.IS_SITEID
WHERE 1=1 ";
      if (range.From.HasValue)
        command.CommandText += " AND " + InvoiceNumberField + " >= " + range.From.Value;
      if (range.To.HasValue)
        command.CommandText += " AND " + InvoiceNumberField + " <= " + range.To.Value;
      if (!string.IsNullOrEmpty(Settings.SqlFilter))
        command.CommandText += " AND (" + Settings.SqlFilter + ")";
      if (Settings.StartDate.HasValue)
        command.CommandText += " AND IS_Faktura.FakturaDato >= '" + Settings.StartDate.Value.ToString("yyyy-MM-dd") + "'";
      return command;
    }
    
    // In this implementation, the invoice line reader returns the Invoice Source Entry Id directly so there is
    // no need to use the primary key
    protected override Invoice FindInvoiceByLine(IDataReader invoiceLineReader, System.Collections.Generic.IEnumerable<Invoice> invoices)
    {
      // Single throws when no invoice, or more than one, has the line's source entry id.
      return invoices.Single(i => i.SourceEntryId == invoiceLineReader.ReadString("InvoiceSourceEntryId"));
    }

    protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
    {
      IDbCommand command = connection.CreateCommand();
      command.Transaction = transaction;
      // Lines are linked through uBilag to Bilag to IS_Faktura, with Vare supplying the sales
      // account. The IN list holds each invoice's SourceEntryId quoted as text, with single quotes
      // doubled.
      command.CommandText = @"SELECT " + InvoiceNumberField + @" AS InvoiceNumber, 
IS_Faktura.PRIMARYKEY InvoiceSourceEntryId, 
uBilag.VARE_Beskrivelse AS Text,
uBilag.VARE_Enhet AS UnitCode, 
uBilag.Alt_Vnr AS ProductNumber, 
uBilag.Dato AS Date, 
uBilag.Moms AS VatAmount, 
uBilag.SM2 AS NetAmount, 
uBilag.SM3 AS Amount,
uBilag.Antall AS Quantity, 
uBilag.Vare_Pris AS NetUnitPrice,
Vare.Konto SalesAccount

FROM uBilag, Bilag, IS_Faktura, Vare
WHERE Bilag.PRIMARYKEY = uBilag.BilagID AND IS_Faktura.PRIMARYKEY = Bilag.FakturaID AND Vare.PRIMARYKEY = uBilag.VareID AND IS_Faktura.PRIMARYKEY IN ('" + string.Join("','", invoices.Select(i => i.SourceEntryId?.Replace("'", "''"))) + "')";
      return command;
    }

    protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
    {
      throw new NotImplementedException();
    }
  }
}
