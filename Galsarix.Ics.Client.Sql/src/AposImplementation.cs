/*
 * Builds the invoice query over the Salg table with customer and postal-code joins, naming the
 * connection's database and the object owner in each table reference. Range, filter, start date
 * and row cap come from settings, and HTML tags are stripped from the first address line the base
 * reads.
 */
namespace Galsarix.Ics.Client.Sql
{
  using System.Data;
  using Library;
  using ServiceContracts;

  public class AposImplementation : SqlImplementationBase<AposSettings>
  {
    public AposImplementation(AposSettings settings) : base(settings) {
    }

    protected override Address GetAddress(IDataReader reader) {
      var address = base.GetAddress(reader);
      if (address != null) {
        address.Address1 = address.Address1.RemoveHtmlTags();
      }
      return address;
    }

    protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range) {
      if (range == null)
      {
        throw new System.ArgumentNullException(nameof(range));
      }
      if (exportOpenOnly)
      {
        throw new System.NotSupportedException("exportOpenOnly is not yet supported");
      }
      IDbCommand command = connection.CreateCommand();
      command.Transaction = transaction;
      
      var query = "SELECT ";
      if (Settings.MaximumRows.HasValue) {
        // MaximumRows caps the result with TOP n; without a value every matching row is returned.
        query += "TOP " + Settings.MaximumRows.Value + " ";
      }

      // An empty or '0' credit reference becomes NULL, so only real references count as
      // CreditInvoiceNumber; the phone falls back to KundeTlfNr2 when KundeTlfNr is NULL.
      query += @"
i.FakturaNr InvoiceNumber, 
i.Dato InvoiceDate, 
i.KundeNr CustomerNumber, 
i.KundeNavn Name, 
i.KundeAdresse Address1,
i.KundePostNr ZipCode, 
zip.Poststed City, 
ISNULL(i.KundeTlfNr,i.KundeTlfNr2) Phone, 
ForfallDato DueDate,
(CASE WHEN i.KreditertMot <> '' and i.KreditertMot <> '0' THEN i.KreditertMot ELSE NULL END) CreditInvoiceNumber, 
i.SalgSum Amount, 
i.KID Kid, 
i.AvdelingNr DepartmentCode, 
i.EpostFakturaAdresse Email,
c.OrgNr OrganisationNumber
FROM [{0}].[{1}].[Salg] i
LEFT OUTER JOIN [{0}].[{1}].[Kunder] c ON i.KundeNr = c.KundeNr
LEFT OUTER JOIN [{0}].[{1}].[PostNr] zip ON zip.PostNr = i.KundePostNr
WHERE i.FakturaNr IS NOT NULL AND i.KundeNr IS NOT NULL";

      // Fills {0} and {1} with the database and the owner. The filter is appended after this step,
      // so braces in it are not read as format placeholders.
      query = string.Format(query, connection.Database, Settings.ObjectOwner);
      if (!string.IsNullOrEmpty(Settings.SqlFilter)) {
        query += " and (" + Settings.SqlFilter + ")";
      }

      // Both range bounds are inclusive.
      if (range.From.HasValue) {
        query += " and i.FakturaNr > = " + range.From.Value;
      }

      if (range.To.HasValue) {
        query += " and i.FakturaNr <= " + range.To.Value;
      }

      if (Settings.StartDate.HasValue)
      {
        // The start date is written with the invariant culture as yyyy-MM-dd.
        query += $" AND i.Dato >= '{Settings.StartDate.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}'";
      }

      query += " ORDER BY FakturaNr";
      command.CommandText = query;
      return command;
    }
  }
}
