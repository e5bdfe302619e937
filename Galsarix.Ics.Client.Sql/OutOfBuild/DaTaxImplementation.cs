/*
 * Reads invoices, their debtors, addresses and lines from the MDSFAHOD and MDSFALIN tables. It
 * builds SQL text from the settings and maps reader columns by position. FetchInvoices may run the
 * base fetch twice and toggles a per-thread flag. CreateSelectInvoicesCommand uses that flag to
 * exclude or include rows matching the cash-invoice criteria, and GetInvoice copies it onto each
 * invoice. The column indexes in GetInvoice, GetAddress and GetDeliveryAddress follow the select
 * order, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Galsarix.Ics.ServiceContracts;
using System.Data.SqlClient;
using Galsarix.Ics.Library;
using Galsarix.Ics.Client.Api;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Client.Core;

namespace Galsarix.Ics.Client.Sql
{
  public class DaTaxImplementation : TopspeedImplementationBase<DaTaxSettings>
  {
    /// <summary>
    /// When false, the query keeps rows that do not match CashInvoiceCriteria; when true, it keeps
    /// the matching rows. Because the flag is [ThreadStatic], it only affects calls on the thread
    /// that set it.
    /// </summary>
    [ThreadStatic]
    private static bool _cashInvoiceMode;

    public DaTaxImplementation(DaTaxSettings settings)
      : base(settings)
    {
      if (settings == null)
        throw new ArgumentNullException("settings");

      // Outside compatibility mode, a DaTaxDebtorInfoExtender is appended to the existing
      // extenders, and a null list counts as empty.
      if (!settings.CompatibilityMode)
        Extenders = (Extenders ?? new object[0]).Union(new object[] { new DaTaxDebtorInfoExtender(settings) }).ToArray();
    }

    protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
    {
      var invoices = new List<IVoucher>();
      // The flag is reset first because a previous fetch on this thread ends with it set to true
      // whenever criteria are configured.
      _cashInvoiceMode = false;
      invoices.AddRange(base.FetchInvoices(range, exportOpenOnly));

      // With criteria configured, a second pass collects the cash invoices, so the non-cash
      // invoices come first in the result.
      if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
      {
        _cashInvoiceMode = true;
        invoices.AddRange(base.FetchInvoices(range, exportOpenOnly));
      }
      return invoices;
    }

    protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
    {
      // The indexes follow the select order: 1 is the number, 9 the reference, 10 and 11 the
      // Clarion dates, 12 to 14 the net, VAT and total amounts, and 15 the KID. A missing invoice
      // date becomes DateTime.MinValue, while a missing due date stays null. The two text columns
      // are joined by a newline and trimmed.
      var invoice = new Invoice
      {
        Debtor = debtor,
        Number = Convert.ToInt32(reader[1]),
        NumberFormatted = ReadString(reader, 1),
        Date = ReadClarionDate(reader, 10) ?? default(DateTime),
        DateDue = ReadClarionDate(reader, 11),
        DebtorReference = reader[9].ToString(),
        Amount = Convert.ToDecimal(reader[14]),
        VatAmount = Convert.ToDecimal(reader[13]),
        NetAmount = Convert.ToDecimal(reader[12]),
        Kid = reader[15].ToString(),
        Text = (reader[16] + Environment.NewLine + reader[17]).Trim()
      };

      // CashInvoice is only set while the criteria split is active, and it takes the mode of the
      // pass that produced this row.
      if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
        invoice.CashInvoice = _cashInvoiceMode;

      return invoice;
    }

    protected override Debtor GetDebtor(IDataReader reader, bool includeAddress, bool allowEmptyNumber)
    {
      var debtor = new Debtor
      {
        Name = reader[2].ToString(),
        Number = reader[0].ToString()
      };

      // A row with an empty customer number yields null unless the caller allows empty numbers.
      if (!allowEmptyNumber && string.IsNullOrEmpty(debtor.Number))
        return null;

      if (includeAddress)
        debtor.Address = GetAddress(reader);

      return debtor;
    }

    protected override Address GetAddress(IDataReader reader)
    {
      var address = new Address();
      address.Address1 = reader[3].ToString();
      // In compatibility mode only column 4 is used, because columns 5 and 6 then repeat ADRESSE.
      // Otherwise the lines are joined and trailing separators are stripped: "A", "", "" gives "A,
      // , " and then "A".
      address.Address2 = Settings.CompatibilityMode ? (reader[4] ?? "").ToString() : (reader[4] + ", " + reader[5] + ", " + reader[6]).TrimEnd(',', ' ');
      address.ZipCode = reader[7].ToString();
      address.City = reader[8].ToString();
      return address;
    }

    protected override Address GetDeliveryAddress(IDataReader reader)
    {
      var deliveryAddress = new Address();
      deliveryAddress.Address1 = reader[18].ToString();
      deliveryAddress.Address2 = Settings.CompatibilityMode ? (reader[19] ?? "").ToString() : (reader[19] + ", " + reader[20] + ", " + reader[21]).TrimEnd(',', ' ');
      deliveryAddress.ZipCode = reader[22].ToString();
      deliveryAddress.City = reader[23].ToString();
      return deliveryAddress;
    }

    protected override IDbCommand CreateSelectInvoicesCommand(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, bool exportOpenOnly, Range range)
    {
      if (range == null)
        throw new ArgumentNullException("range");

      var command = connection.CreateCommand();
      var commandText = "select ";

      // There are 24 columns, indexed 0 to 23. Compatibility mode keeps that count by selecting
      // ADRESSE and Leveringsadresse again in place of the third and fourth lines. Rows with
      // invoice number 0 are excluded.
      commandText += " f.KUNDENR CustomerNumber, f.FAKTURANR InvoiceNumber, f.KUNDENAVN Name, f.ADRESSE Address1, f.ADRESSE2, " + (Settings.CompatibilityMode ? "f.ADRESSE, " : "f.ADRESSE3 Adresse3, ") + (Settings.CompatibilityMode ? "f.ADRESSE, " : "f.ADRESSE4 Adresse4, ") + "f.POSTNR ZipCode, f.POSTSTED City, f.KONTAKT Reference, f.FAKTURADATO ClarionInvoiceDate, f.FORFALLSDATO ClarionDueDate, f.FAKTURATOTAL NetAmount, f.FAKTURAMVA VatAmount, f.FAKTURATOTALMVA Amount, f.KID KID, f.Betingelser Text, f.BetInfo Text2, f.Leveringsadresse DeliveryAddress1, f.Leveringsadresse2 DeliveryAddress2, " + (Settings.CompatibilityMode ? "f.Leveringsadresse, " : "f.Leveringsadresse3 DeliveryAddress3, ") + (Settings.CompatibilityMode ? "f.Leveringsadresse, " : "f.Leveringsadresse4 DeliveryAddress4, ") + "f.LeveringsPostNr DeliveryZipCode, f.LeveringsPoststed DeliveryCity " + "from MDSFAHOD f " + "where f.FAKTURANR <> 0 and f.GRUPPEID = " + Settings.ClientNumber;

      if (exportOpenOnly)
        commandText += " and f.BETALT = 0";

      if (!string.IsNullOrEmpty(Settings.SqlFilter))
        commandText += " and (" + Settings.SqlFilter + ") ";

      // GetClarionDate converts StartDate so it can be compared with the stored Clarion date
      // values.
      if (Settings.StartDate.HasValue)
        commandText += " and f.FAKTURADATO >= " + GetClarionDate(Settings.StartDate.Value);

      if (range.From.HasValue)
        commandText += " and f.FAKTURANR >= " + range.From.Value;

      if (range.To.HasValue)
        commandText += " and f.FAKTURANR <= " + range.To.Value;

      // The first pass negates the criteria and the second keeps them as they are, so the two
      // passes split the rows between them.
      if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
      {
        commandText += " and";
        if (!_cashInvoiceMode)
          commandText += " not";

        commandText += " (" + Settings.CashInvoiceCriteria + ")";
      }

      command.CommandText = commandText;
      return command;
    }

    protected override InvoiceLine GetInvoiceLine(IDataReader reader)
    {
      var line = new InvoiceLine();
      line.ProductNumber = ReadString(reader, 0);
      line.Text = ReadString(reader, 1);
      line.Quantity = ReadDecimal(reader, 2);
      line.NetAmount = ReadDecimal(reader, 3);
      line.VatAmount = ReadDecimal(reader, 4);
      // A missing total becomes zero.
      line.Amount = ReadDecimal(reader, 5) ?? 0m;
      return line;
    }

    protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
    {
      string sqlText = "SELECT VARENR ProductNumber, BESKRIVELSE Text, ANTALL Quantity, SUBTOTAL NetAmount, MVA VatAmount, TOTAL Amount, FAKTURANR InvoiceNumber " +
                "FROM {1}, {2} " +
                "WHERE {1}.ORDERID = {2}.ORDERID " +
                "AND {1}.GRUPPEID = {2}.GRUPPEID " +
                "AND {1}.GRUPPEID = {0}" +
                " AND {2}.FAKTURANR IN ({3})";

      // The invoice numbers form the IN list; for example, 101 and 102 give "101,102". Column 6 is
      // FAKTURANR, which FindInvoiceByLine reads to attach each line to its invoice.
      var invoiceList = string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray());
      var cmd = connection.CreateCommand();
      cmd.CommandText = string.Format(sqlText, Settings.ClientNumber, "MDSFALIN", "MDSFAHOD", invoiceList);
      return cmd;
    }

    protected override Invoice FindInvoiceByLine(IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
    {
      var invoiceNumber = ReadString(invoiceLineReader, 6);

      // A line without a readable invoice number throws instead of being skipped.
      if (string.IsNullOrEmpty(invoiceNumber))
        throw new Exception("Invoice number could not be read");

      return FindInvoiceByNumber(invoiceNumber, invoices);
    }
  }
}
