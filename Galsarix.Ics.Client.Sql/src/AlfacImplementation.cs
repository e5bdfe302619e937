/*
 * Reads invoices, debtors, addresses and invoice lines from an order header and position schema
 * through SQL built as plain strings, on top of SqlImplementationBase. FetchWcfInvoices drives the
 * flow: it resets the shared _invoiceLines dictionary, consumes the base invoice sequence, folds
 * rows with the same invoice number into one invoice and attaches the lines that GetInvoiceLine
 * stored in that dictionary. GetInvoiceLine does not hand lines back directly; it files them per
 * invoice number, merges material rows and inserts zero-amount order and reference lines. Three
 * address columns become two address lines, and one-letter country codes are widened to two
 * letters.
 */
namespace Galsarix.Ics.Client.Sql
{
  using System.Collections.Generic;
  using System.Data;
  using System.Data.Odbc;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using Contracts;
  using FileFormats;
  using Library;
  using ServiceContracts;
  using Address = Galsarix.Ics.ServiceContracts.Address;
  using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
  using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

  public class AlfacImplementation : SqlImplementationBase<AlfacSettings>
  {
    /// <summary>
    /// Turns the language name read from the invoice row into a two-letter code in GetInvoice.
    /// </summary>
    private readonly LanguageCodes _languageCodes;

    public AlfacImplementation(AlfacSettings settings, LanguageCodes languageCodes) : base(settings) {
      _languageCodes = languageCodes;
    }

    public override IDbConnection CreateDatabaseConnection() {
      // A connection string beginning with "DSN=" names an ODBC data source, so an OdbcConnection
      // is created for it; every other string goes to the base connection type.
      if (Settings.ConnectionString.StartsWith("DSN=")) {
        return new OdbcConnection(Settings.ConnectionString);
      }
      return base.CreateDatabaseConnection();
    }

    /// <summary>
    /// Invoice lines keyed by invoice number text, filled by GetInvoiceLine and read by
    /// FetchWcfInvoices; each FetchWcfInvoices run replaces it with an empty dictionary.
    /// </summary>
    private Dictionary<string, List<InvoiceLine>> _invoiceLines;
    protected override IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly) {
      // This is an iterator method, so the reset runs on the first MoveNext and not when the
      // method is called.
      _invoiceLines = new Dictionary<string, List<InvoiceLine>>();
      // GroupBy reads the whole base sequence before it yields its first group, so whatever
      // GetInvoiceLine adds to _invoiceLines during that read is present by the lookup below.
      foreach (var voucherGrouped in base.FetchWcfInvoices(range, exportOpenOnly).GroupBy(v => v.InvoiceNumber)) {
        // The first row supplies every field that is not summed; the three amounts are totals over
        // all rows of the group.
        var v = voucherGrouped.First();
        v.Amount = voucherGrouped.Sum(x => x.Amount);
        v.VatAmount = voucherGrouped.Sum(x => x.VatAmount);
        v.NetAmount = voucherGrouped.Sum(x => x.NetAmount);
        // Lines are looked up by the formatted number; with no entry, Lines stays null and the VAT
        // spread below is skipped.
        v.Lines = _invoiceLines.TryGet(v.NumberFormatted)?.ToArray();
        if (v.NetAmount.GetValueOrDefault() != 0 && v.Lines != null) {
          // The lines query selects no VAT, so VAT is spread by the header rate. Example: net 200
          // and VAT 50 give 0.25, so a line with net 40 gets VAT 10 and amount 50, and zero-amount
          // label lines stay at 0. A zero net skips this step, so there is no division by zero.
          var vatRate = v.VatAmount.GetValueOrDefault() / v.NetAmount.GetValueOrDefault();
          foreach (var line in v.Lines) {
            line.VatAmount = line.NetAmount * vatRate;
            line.Amount = line.VatAmount + line.NetAmount;
          }
        }
        yield return v;
      }
    }

    protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range) {
      if (range == null) {
        throw new System.ArgumentNullException(nameof(range));
      }
      // Each of these options would need a clause that CreateSelectInvoicesQuery does not build,
      // so a set value throws instead of being dropped.
      if (exportOpenOnly) {
        throw new System.NotSupportedException("exportOpenOnly is not supported");
      }
      if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria)) {
        throw new System.NotSupportedException("NoDebtorMonitoringCriteria is not supported");
      }
      if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria)) {
        throw new System.NotSupportedException("NoInvoiceMonitoringCriteria is not supported");
      }
      if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria)) {
        throw new System.NotSupportedException("CashInvoiceCriteria is not supported");
      }

      var query = CreateSelectInvoicesQuery(range);
      IDbCommand command = connection.CreateCommand();
      command.Transaction = transaction;
      command.CommandText = query;
      return command;
    }

    protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly) {
      var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
      // LanguageName comes from the KA_SPRACHEN join in CreateSelectInvoicesQuery and is mapped to
      // a two-letter code by name.
      invoice.LanguageCode = _languageCodes.TryGetTwoLetterLanguageCodeByName(reader.ReadString("LanguageName"));
      return invoice;
    }

    protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber) {
      var debtor = base.GetDebtor(reader, includeAddress, allowEmptyNumber);
      // When the invoice recipient (AR_ columns) is a different customer from the ordering one
      // (AH_ columns), name, address and phone come from the recipient columns, while the number
      // stays as the base set it.
      if (!reader.ReadString("InvoiceCustomerNumber").EqualText(debtor.Number)) {
        debtor.Name = reader.ReadString("InvoiceCustomerName");
        // A new Address object replaces the base one, so no other field of the base address is
        // kept.
        debtor.Address = new Address {
          ZipCode = reader.ReadString("InvoiceZipCode"),
          City = reader.ReadString("InvoiceCity"),
          CountryCode = reader.ReadString("InvoiceCountryCode"),
        };
        SetAddressLineFields(debtor.Address, reader, "Invoice");
        FixCountryCode(debtor.Address);
        debtor.Phone = reader.ReadString("InvoicePhone");
      }
      return debtor;
    }

    /// <summary>
    /// Merges the three address columns under the prefix into two lines. Example: "Hall B", "Dept
    /// X" and "Main St 1" give Address1 "Hall B" and an Address2 of "Dept X" and "Main St 1" joined
    /// by a newline. A null prefix reads the plain Address1 to Address3 columns.
    /// </summary>
    private void SetAddressLineFields([NotNull] Address address, [NotNull] IDataReader reader, string columnNamePrefix)
    {
      if (address == null) {
        throw new System.ArgumentNullException(nameof(address));
      }
      if (reader == null) {
        throw new System.ArgumentNullException(nameof(reader));
      }
      // The ?? "" gives Split an empty string when the joined text is null, so both address lines
      // then become empty strings.
      string[] lines = (reader.ReadString(columnNamePrefix + "Address1").Append(reader.ReadString(columnNamePrefix + "Address2"), System.Environment.NewLine, true)!.Append(reader.ReadString(columnNamePrefix + "Address3"), System.Environment.NewLine, true) ?? "").Split(System.Environment.NewLine);
      address.Address1 = lines.FirstOrDefault();
      address.Address2 = string.Join(System.Environment.NewLine, lines.Skip(1));
    }

    private void FixCountryCode(Address address)
    {
      // Only one-letter codes are converted; null, two-letter and longer codes pass through
      // unchanged.
      if (address.CountryCode?.Length == 1) {
        address.CountryCode = CountryCodes.OneLetterToTwoLetters(address.CountryCode);
      }
    }

    protected override Address GetAddress(IDataReader reader) {
      // A null base address throws here, because the line and country fix-ups below need an object
      // to write to.
      var address = (base.GetAddress(reader) ?? throw new System.Exception("Address was null"));
      SetAddressLineFields(address, reader, null);
      FixCountryCode(address);
      return address;
    }

    protected override Address GetDeliveryAddress(IDataReader reader) {
      var address = (base.GetDeliveryAddress(reader) ?? throw new System.Exception("DeliveryAddress was null"));
      // Same steps as GetAddress, but it reads the Delivery-prefixed address columns.
      SetAddressLineFields(address, reader, "Delivery");
      FixCountryCode(address);
      return address;
    }

    public string CreateSelectInvoicesQuery(Range range) {
      // Aliases must match the names read by the base reader and by the overrides in this class,
      // such as InvoiceCustomerNumber, LanguageName and StatusCode. Only rows with an invoice
      // number above zero for the configured client are selected.
      var query =
        "SELECT i.ID AS SourceEntryId, " +
        "CAST (i.NR_RECHNUNG AS int) AS InvoiceNumber, " +
        "i.STATUS AS StatusCode, " +
        "s.BEZ AS StatusDescription, " +
        "i.DATUM_ANLIEFERUNG AS DeliveryDate, " +
        "i.DATUM_RECHNUNG AS InvoiceDate, " +
        "i.DATUM_FAELLIGK AS DueDate, " +
        "i.AH_IDENT AS CustomerNumber, " +
        "i.AH_NAME1 AS Name, " +
        "i.AH_NAME2 AS Address1, " +
        "i.AH_NAME3 AS Address2, " +
        "i.AH_STRASSE AS Address3, " +
        "i.AH_PLZ AS ZipCode, " +
        "i.AH_ORT AS City, " +
        "i.AH_LAND AS CountryCode," +
        "i.AH_TELEFON AS Phone, " +
        "i.AH_MAIL AS Email, " +
        "i.AR_IDENT AS InvoiceCustomerNumber, " +
        "i.AR_NAME1 AS InvoiceCustomerName, " +
        "i.AR_NAME2 AS InvoiceAddress1, " +
        "i.AR_NAME3 AS InvoiceAddress2, " +
        "i.AR_STRASSE AS InvoiceAddress3, " +
        "i.AR_PLZ AS InvoiceZipCode, " +
        "i.AR_ORT AS InvoiceCity, " +
        "i.AR_LAND AS InvoiceCountryCode," +
        "i.AR_TELEFON AS InvoicePhone, " +
        "i.AL_NAME1 AS DeliveryName, " +
        "i.AL_NAME2 AS DeliveryAddress1, " +
        "i.AL_NAME3 AS DeliveryAddress2, " +
        "i.AL_STRASSE AS DeliveryAddress3, " +
        "i.AL_PLZ AS DeliveryZipCode, " +
        "i.AL_ORT AS DeliveryCity, " +
        "i.AL_LAND AS DeliveryCountryCode, " +
        "l.BEZ AS LanguageName, " +
        "i.OR_GRUPPE AS CustomerGroup, " +
        "i.FI_ZAHLBED AS PaymentMethod, " +
        "i.FI_WAEHRUNG AS CurrencyCode, " +
        "i.FI_UST_ID AS OrganisationNumber, " +
        "i.FI_BETR_NETTO_FW AS NetAmount, " +
        "i.FI_BETR_BRUTTO_FW AS Amount, " +
        "i.FI_BETR_MWST1_FW + i.FI_BETR_MWST2_FW + i.FI_BETR_MWST3_FW + i.FI_BETR_MWST4_FW + i.FI_BETR_MWST5_FW AS VatAmount " +
        $"FROM [{Settings.ObjectOwner}].[BW_AUFTR_KOPF] i " +
        $"LEFT OUTER JOIN [{Settings.ObjectOwner}].[KA_STATUS] s ON s.ID = i.STATUS " +
        $"LEFT OUTER JOIN [{Settings.ObjectOwner}].[KA_SPRACHEN] l ON l.ID = i.OR_SPRACH_ID " +
        $"WHERE i.NR_RECHNUNG > 0 AND i.OR_MANDANT = {Settings.ClientId}";
      // Both bounds are inclusive: From 100 and To 200 add " AND i.NR_RECHNUNG >= 100 AND
      // i.NR_RECHNUNG <= 200".
      if (range.From.HasValue) {
        query += $" AND i.NR_RECHNUNG >= {range.From.Value}";
      }
      if (range.To.HasValue) {
        query += $" AND i.NR_RECHNUNG <= {range.To.Value}";
      }
      if (!string.IsNullOrEmpty(Settings.SqlFilter)) {
        // The parentheses keep an OR inside the filter from widening the client and range
        // conditions.
        query += " AND (" + Settings.SqlFilter + ") ";
      }

      if (Settings.StartDate.HasValue)
      {
        // Keeps only invoices dated on or after the start date, written as a yyyy-MM-dd literal.
        query += $" AND i.DATUM_RECHNUNG >= '{Settings.StartDate.Value.ToString("yyyy-MM-dd")}'";
      }

      query += " ORDER BY i.NR_RECHNUNG";
      return query;
    }

    protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range) {
      // Status code and description are stored as invoice properties under the "Alfac." prefix.
      properties.Add("Alfac.StatusCode", reader.ReadString("StatusCode"));
      properties.Add("Alfac.StatusDescription", reader.ReadString("StatusDescription"));
    }

    protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices) {
      var command = connection.CreateCommand();
      command.Transaction = transaction;
      // Invoice numbers are converted to integers to build the IN list of
      // CreateSelectInvoiceLinesQuery.
      command.CommandText = CreateSelectInvoiceLinesQuery(invoices.Select(i => i.InvoiceNumber.ToInt32()));
      return command;
    }

    /// <summary>
    /// Files each line row into _invoiceLines under its invoice number and returns null, so lines
    /// reach invoices only through FetchWcfInvoices. Rows must arrive sorted by invoice, order and
    /// position, as the lines query orders them, because each row is compared only with the last
    /// stored line.
    /// </summary>
    protected override InvoiceLine GetInvoiceLine(IDataReader reader) {
      var line = base.GetInvoiceLine(reader);
      var invoiceNumber = reader.ReadString("InvoiceNumber");
      var orderNumber = reader.ReadString("OrderNumber");
      var lineNumber = reader.ReadString("LineNumber");
      var debtorReference = reader.ReadString("DebtorReference");
      var materialDescription = reader.ReadString("MaterialDescription");

      // A material description, when present, replaces the product text.
      if (!materialDescription.IsNullOrEmpty()) {
        line.Text = materialDescription;
      }

      line.Properties = line.Properties.AddOrCreate("OrderNumber", orderNumber).AddOrCreate("LineNumber", lineNumber).AddOrCreate("DebtorReference", debtorReference);
      // Every list ends with a real line, because label lines are always added before it, so the
      // PropertiesDictionary lookups on lastLine find their keys.
      var lines = _invoiceLines.TryGet(invoiceNumber) ?? (_invoiceLines[invoiceNumber] = new List<InvoiceLine>());
      var lastLine = lines.LastOrDefault();
      // The same order and position means another material row from the left join for one
      // position, so its description is appended, e.g. "Frame / Glass".
      if (lastLine != null && lastLine.PropertiesDictionary["OrderNumber"] == orderNumber && lastLine.PropertiesDictionary["LineNumber"] == lineNumber) {
        lastLine.Text = lastLine.Text + " / " + materialDescription;
      }
      else {
        // A new order, or the first line, gets a zero-amount label line with the order number.
        // Example: rows (order 5, ref A), (5, A), (6, B) give label 5, A, line, line, label 6, B,
        // line.
        if (lastLine == null || lastLine.PropertiesDictionary["OrderNumber"] != orderNumber) {
          lines.Add(new InvoiceLine {
            Text = Library.Translation.Translations.OrderNumber + ": " + orderNumber,
            NetAmount = 0,
            VatAmount = 0,
            Amount = 0
          });
        }
        // A zero-amount line holding the debtor reference is added whenever the reference differs
        // from the last line's, and also before the first line.
        if (lastLine == null || lastLine.PropertiesDictionary["DebtorReference"] != debtorReference) {
          lines.Add(new InvoiceLine {
            Text = debtorReference,
            NetAmount = 0,
            VatAmount = 0,
            Amount = 0
          });
        }
        lines.Add(line);
      }
      return null;
    }

    /// <summary>
    /// Returns one row per position, plus one more row for each further matching material row of
    /// that position. Material types come from settings and default to "0". GetInvoiceLine's
    /// merging relies on the ORDER BY.
    /// </summary>
    public string CreateSelectInvoiceLinesQuery(IEnumerable<int> invoiceNumbers) {
      return
        "SELECT i.ID AS OrderNumber, " +
        "CAST (i.NR_RECHNUNG AS int) AS InvoiceNumber, " +
        "l.POS_NR AS LineNumber, " +
        "l.POS_KOMMISSION AS DebtorReference, " +
        "l.PROD_BEZ1 AS Text, " +
        "stkl.STL_BEZ AS MaterialDescription, " +
        "l.PROD_ID AS ProductNumber, " +
        "l.PP_MENGE AS Quantity, " +
        "l.FI_POS_STK_FW AS NetUnitPrice, " +
        "l.FI_POS_GES_FW AS NetAmount," +
        "l.FI_RABATT1 AS DiscountPercentage " +
        $"    FROM [{Settings.ObjectOwner}].BW_AUFTR_POS l " +
        $"INNER JOIN [{Settings.ObjectOwner}].[BW_AUFTR_KOPF] i ON i.ID = l.ID " +
        $"LEFT OUTER JOIN [{Settings.ObjectOwner}].[BW_AUFTR_STKL] stkl ON stkl.ID = l.ID AND stkl.POS_NR = l.POS_NR AND stkl.STL_PRODART IN ({Settings.MaterialTypesToSpecifyOnInvoiceLines.GetValueOrDefault("0")}) " +
        $"WHERE i.NR_RECHNUNG IN ({string.Join(", ", invoiceNumbers)}) " +
        $"AND i.OR_MANDANT = {Settings.ClientId} " +
        "ORDER BY i.NR_RECHNUNG, l.ID, l.POS_NR";
    }
  }
}
