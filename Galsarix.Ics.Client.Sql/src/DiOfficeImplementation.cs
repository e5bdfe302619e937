/*
 * Reads invoices from a DI Office SQL Server schema, building the select from settings and leaving
 * row mapping to the base class. GetInvoice patches the debtor address after the base mapping.
 * FetchInvoiceRanges attaches printed documents when all invoices are exported, not only open
 * ones, and a document path format is set. Payments are not supported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;

namespace Galsarix.Ics.Client.Sql
{
  public class DiOfficeImplementation : SqlImplementationBase<DiOfficeSettings>
  {
    readonly AddressExtractor _addressExtractor;


    public DiOfficeImplementation(DiOfficeSettings settings, AddressExtractor addressExtractor)
      : base(settings)
    {
      _addressExtractor = addressExtractor;
    }

    protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
    {
      // When documents are attached, the base fetch is called with exportOpenOnly set to false,
      // which is the only case this branch is reached.
      if (!exportOpenOnly && !string.IsNullOrEmpty(Settings.PrintedDocumentPathFormat))
        return FileInvoiceReader.GetPrintedDocuments(base.FetchInvoiceRanges(ranges, false), Settings.PrintedDocumentPathFormat);

      return base.FetchInvoiceRanges(ranges, exportOpenOnly);
    }

    protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
    {
      var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

      // The combined PostalAddress column is only split by the extractor when both the zip code
      // and the city are empty. If either one is filled in, both are left as they are.
      if (string.IsNullOrEmpty(invoice.Debtor.Address.ZipCode) && string.IsNullOrEmpty(invoice.Debtor.Address.City))
      {
        var zipString = ReadString(reader, "PostalAddress");
        if (!string.IsNullOrEmpty(zipString))
        {
          var address = _addressExtractor.Extract(zipString);
          invoice.Debtor.Address.ZipCode = address.ZipCode;
          invoice.Debtor.Address.City = address.City;
        }
      }

      // Address2 is cleared when EqualText reports it matches Address1, so that line does not
      // appear twice.
      if (invoice.Debtor.Address.Address1.EqualText(invoice.Debtor.Address.Address2))
        invoice.Debtor.Address.Address2 = null;

      return invoice;
    }

    protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
    {
      if (range == null)
        throw new ArgumentNullException("range");

      // The placeholders {0} and {1} are filled with the connection's database name and
      // ObjectOwner, and only after every filter has been appended.
      const string COMMAND = "SELECT i.OBJECTID SourceEntryId, i.FPayer_ID CustomerNumber, d.FNumber InvoiceNumber, d.FYourReference Reference, " +
      "i.PayerID CustomerNumber, i.FPayerName Name, i.FPayerAddress1 Address1, i.FPayerAddress2 Address2, i.FPayerAddress3 Address3, i.FPayerPostalCode ZipCode, i.FPayerPostalName City, i.FPayerPostalAddress PostalAddress, i.FPayerCountryCode CountryCode, " +
      "i.FPayerCountry Country, i.FInvoiceDate InvoiceDate, i.FPaymentDue DueDate, d.FLocalCurrencyCode CurrencyCode, d.FLocalCurrencyNetTotal NetAmount, d.FLocalCurrencyVAT VatAmount, " +
      "d.FLocalCurrencyTotal Amount, i.FDIBusinessKID KID " +
      "FROM [{0}].[{1}].Invoice i " +
      "INNER JOIN [{0}].[{1}].CustomOrderBody d ON d.OBJECTID = i.OBJECTID ";

      // This join is added only when a client number is set. The Klientnr filter below uses this
      // alias and is added under the same condition.
      const string CLIENT_NUMBER_COMMAND = "LEFT OUTER JOIN [{0}].[{1}].Klient client ON client.InvoicingHandlerID = ISNULL(i.FInvoicingHandlerID, i.InvoicingHandlerID) ";
      // The 1=1 condition lets every later filter start with AND.
      const string WHERE_COMMAND = "WHERE 1=1 ";

      var command = connection.CreateCommand();
      command.Transaction = transaction;

      var commandText = COMMAND;
      if (Settings.ClientNumber.HasValue)
        commandText += CLIENT_NUMBER_COMMAND;
      commandText += WHERE_COMMAND;
      if (!string.IsNullOrEmpty(Settings.SqlFilter))
        commandText += " AND (" + Settings.SqlFilter + ") ";

      if (range.From.HasValue)
        commandText += " AND d.FNumber >= " + range.From.Value;
      if (range.To.HasValue)
        commandText += " AND d.FNumber <= " + range.To.Value;

      if (exportOpenOnly)
        commandText += " AND i.FSettled = 0";

      if (Settings.ClientNumber.HasValue)
        commandText += " AND client.Klientnr = " + Settings.ClientNumber.Value;

      // Invariant culture keeps the year/month/day order and the slash separators whatever the
      // thread culture is.
      if (Settings.StartDate.HasValue)
        commandText += string.Format(" AND i.FInvoiceDate >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));

      // The results come back ordered by invoice number.
      commandText += " ORDER BY d.FNumber";

      commandText = string.Format(commandText, command.Connection.Database, Settings.ObjectOwner);
      command.CommandText = commandText;

      return command;
    }


    protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
    {
      // No payment query exists for this source, so this always throws.
      throw new NotSupportedException();
    }


  }
}
