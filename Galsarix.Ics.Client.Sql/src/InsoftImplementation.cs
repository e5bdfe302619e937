/*
 * Reads invoices from a view that returns one row per invoice line and regroups those rows into
 * whole invoices. FetchWcfInvoices creates a dictionary keyed by formatted invoice number. While
 * the base enumeration runs, GetInvoice adds each row's line to that dictionary, inserting an
 * order-number text line whenever the order changes. Each yielded invoice then takes its gathered
 * lines, totals recalculated from them, and optional text lines before and after.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;

namespace Galsarix.Ics.Client.Sql
{
  public class InsoftImplementation: SqlImplementationBase<InsoftSettings>
  {
    private readonly AddressExtractor _addressExtractor;
    /// <summary>
    /// Holds the lines collected per formatted invoice number. FetchWcfInvoices replaces it on
    /// every call, and GetInvoice indexes into it, so GetInvoice can only run after
    /// FetchWcfInvoices has created it.
    /// </summary>
    private Dictionary<string, List<InvoiceLine>> _invoiceLines;
    
    /// <summary>
    /// Column aliases map the view's columns onto the names the base reader expects. WHERE 1=1 lets
    /// each optional condition begin with AND. The three monitoring and cash criteria are rejected
    /// even though the query text is already built.
    /// </summary>
    public string CreateSelectInvoicesQuery(Range range)
    {
      string query = @"
select Klientnr as CreditorNumber,
    Klientnavn as CreditorName,
    Kundenavn as Name,
    Kundenummer as CustomerNumber,
    Adresse1 as Address1,
    Postnummer as ZipCode,
    Poststed as City,
    epost as Email,
    orgnr as OrganisationNumber,
    Telefon as Phone,
    Fakturatype as VoucherType,
    Fakturanr as InvoiceNumber,
    Fakturadato as InvoiceDate,
    Betalingsbetingelse as PaymentMethod,
    Forfallsdato as DueDate,
    KundensRef as DebtorReference,
    Merking,
    FakturabelopAvrundet as Amount,
    Avrunding as Rounding,
    KID as KID,
    VårReferanse as OurReference,
    Rabatt as DiscountPercentage,
    Dato_Rab_Forfall,
    Landkode as CountryCode,
    Valutakode as CurrencyCode,
    produktid as ProductNumber,
    Produktnavn as ProductCategoryName,
    Antall as Quantity,
    Enhet as UnitCode,
    PrisValutaeksmva as NetUnitPrice,
    Mvapct as VatPercentage,
    BeløpEksMva as NetAmount,
    TekstFør as TextBeforeInvoiceLines,
    TekstEtter as TextAfterInvoiceLines,
    ordrenr as OrderNumber,
    ordredato as OrderDate
from dba.special_v_melvilio_zenmetro_factoring i
where 1=1";
      if (!Settings.SqlFilter.IsNullOrEmpty())
      {
        // Security: SqlFilter can't be entered by users, only our technical staff
        query += $" AND ({Settings.SqlFilter})";
      }
      if (range.From.HasValue)
        query += $" AND i.Fakturanr >= {range.From.Value}";
      if (range.To.HasValue)
        query += $" AND i.Fakturanr <= {range.To.Value}";
      if (Settings.StartDate.HasValue)
        query += $" AND i.Fakturadato >= '{Settings.StartDate.Value.ToString("yyyyMMdd")}'";
      query += " ORDER BY i.Fakturanr";

      if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
        throw new NotSupportedException("NoInvoiceMonitoringCriteria is not supported");
      if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
        throw new NotSupportedException("NoDebtorMonitoringCriteria is not supported");
      if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
        throw new NotSupportedException("CashInvoiceCriteria is not supported");
      return query;
    }

    /// <summary>
    /// Time parts are separated by dots rather than colons, so strings are read in the form
    /// dd.MM.yyyy HH.mm.ss.
    /// </summary>
    protected override string StringDateFormat => "dd.MM.yyyy HH.mm.ss";
    
    public InsoftImplementation(InsoftSettings settings, AddressExtractor addressExtractor) 
      : base(settings)
    {
      _addressExtractor = addressExtractor ?? throw new ArgumentNullException(nameof(addressExtractor));
    }
    
    public InsoftImplementation(InsoftSettings settings)
      : base(settings)
    {
      _addressExtractor = new AddressExtractor();
    }

    /// <summary>
    /// Rounding is cleared instead of taken from the row. The before and after texts are stored
    /// under "Insoft." keys so FetchWcfInvoices can read them back later and turn them into text
    /// lines.
    /// </summary>
    protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
    {
      // Nullable: V1.3-27 Textfile format.rtf
      invoice.Rounding = null;
      
      properties.Add("Dato_Rab_Forfall", reader.ReadString("Dato_Rab_Forfall"));
      properties.Add("Merking", reader.ReadString("Merking"));
      properties.Add("PaymentTerms", reader.ReadString("PaymentMethod"));
      properties.Add("Insoft.TextBeforeInvoiceLines", reader.ReadString("TextBeforeInvoiceLines"));
      properties.Add("Insoft.TextAfterInvoiceLines", reader.ReadString("TextAfterInvoiceLines"));
    }

    protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
    {
      return CreateSelectInvoicesCommandLocal(connection, transaction, exportOpenOnly, range);
    }

    /// <summary>
    /// The VAT percentage column holds a whole percent, so it is divided by 100. For example,
    /// NetAmount 200 at 25 gives VatAmount RoundTotal(0.25 × 200) = 50 and Amount 250. These two
    /// values replace the ones set in GetInvoiceLineLocal.
    /// </summary>
    protected override InvoiceLine GetInvoiceLine(IDataReader reader)
    {
      int factor = 100;
      var invoiceLine = GetInvoiceLineLocal(reader);

      var vatPercentage = reader.ReadDecimal("VatPercentage");
      invoiceLine.VatAmount = RoundTotal((vatPercentage / factor) * invoiceLine.NetAmount);
      invoiceLine.Amount = invoiceLine.NetAmount + invoiceLine.VatAmount;

      return invoiceLine;
    }

    protected override IEnumerable<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly)
    {
      _invoiceLines = new Dictionary<string, List<InvoiceLine>>();
      // Totals come from the gathered lines, not from the row's own amounts, because each row
      // describes just one line. Order-number header lines carry zero amounts, so they leave the
      // sums unchanged.
      foreach (Invoice invoice in base.FetchWcfInvoices(range, exportOpenOnly))
      {
        // Once an invoice number's lines are consumed its entry is removed, so a later invoice
        // with the same number is skipped unless GetInvoice has collected new lines for it in the
        // meantime.
        if (!_invoiceLines.ContainsKey(invoice.NumberFormatted))
          continue;
        invoice.Lines = _invoiceLines[invoice.NumberFormatted].Where(l => l != null).ToArray();
        invoice.Amount = invoice.Lines.Sum(l => l.Amount ?? 0);
        invoice.NetAmount = invoice.Lines.Sum(l => l.NetAmount);
        invoice.VatAmount = invoice.Lines.Sum(l => l.VatAmount);
        // The voucher type is derived after the totals are set, so it is based on the recalculated
        // amounts.
        invoice.VoucherType = GetVoucherType(null, invoice);
        _invoiceLines.Remove(invoice.NumberFormatted);
        // The before and after text lines are added only after the totals are summed and carry
        // zero amounts, so they never affect the invoice totals.
        invoice.Lines = AddTextBeforeAndAfterInvoiceLines(invoice).ToArray();

        yield return invoice;
      }
    }

    /// <summary>
    /// Keeps the existing line order and wraps it with at most one leading and one trailing text
    /// line. A missing or empty property adds nothing.
    /// </summary>
    private static IReadOnlyCollection<InvoiceLine> AddTextBeforeAndAfterInvoiceLines(Invoice invoice)
    {
      var invoiceLines = new List<InvoiceLine>();
      AddTextLineIfNotNullOrEmpty(invoiceLines, invoice.Properties.TryGet("Insoft.TextBeforeInvoiceLines"));
      invoiceLines.AddRange(invoice.Lines);
      AddTextLineIfNotNullOrEmpty(invoiceLines, invoice.Properties.TryGet("Insoft.TextAfterInvoiceLines"));
      return invoiceLines;
    }

    private static void AddTextLineIfNotNullOrEmpty(IList<InvoiceLine> lines, string text)
    {
      if (text.IsNotNullOrEmpty())
        lines.Add(new InvoiceLine { Text = text, Quantity = 0, NetAmount = 0, NetUnitPrice = 0 });
    }

    /// <summary>
    /// Rejects the options this source cannot honour before building any SQL: a null range,
    /// open-only export, and the monitoring and cash criteria.
    /// </summary>
    private IDbCommand CreateSelectInvoicesCommandLocal(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
    {
      if (range == null)
        throw new ArgumentNullException(nameof(range));
      if (exportOpenOnly)
        throw new NotSupportedException("exportOpenOnly is not supported");
      if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
        throw new NotSupportedException("NoDebtorMonitoringCriteria is not supported");
      if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
        throw new NotSupportedException("NoInvoiceMonitoringCriteria is not supported");
      if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
        throw new NotSupportedException("CashInvoiceCriteria is not supported");
      
      string query = CreateSelectInvoicesQuery(range);

      IDbCommand command = connection.CreateCommand();
      command.Transaction = transaction;
      command.CommandText = query;
      return command;
    }
    
    public override IDbConnection CreateDatabaseConnection()
    {
      return new System.Data.Odbc.OdbcConnection(Settings.ConnectionString);
    }
    
    private InvoiceLine GetInvoiceLineLocal(IDataReader reader)
    {
      var invoiceLine = base.GetInvoiceLine(reader);

      var vatPercentage = reader.ReadDecimal("VatPercentage");
      invoiceLine.VatAmount = RoundTotal(vatPercentage * invoiceLine.NetAmount);
      invoiceLine.Amount = invoiceLine.NetAmount + invoiceLine.VatAmount;

      return invoiceLine;
    }

    /// <summary>
    /// Called once per view row. It creates the list for a new invoice number on first sight, and
    /// it adds an "Ordrenr:" header whenever the previous line's OrderNumber differs from this
    /// row's. For example, rows with orders 10, 10, 11 produce header 10, line, line, header 11,
    /// line.
    /// </summary>
    protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
    {
      var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
      if (!_invoiceLines.ContainsKey(invoice.NumberFormatted))
        _invoiceLines[invoice.NumberFormatted] = new List<InvoiceLine>();
      var invoiceLines = _invoiceLines[invoice.NumberFormatted];

      var lastLine = invoiceLines.LastOrDefault();
      if (lastLine == null || lastLine.PropertiesDictionary["OrderNumber"] != invoice.OrderNumber)
        invoiceLines.Add(new InvoiceLine
          {
            Text = "Ordrenr: " + invoice.OrderNumber,
            Quantity = 0,
            NetAmount = 0,
            VatAmount = 0,
            Amount = 0
          });

      invoiceLines.Add(GetInvoiceLine(reader));
      return invoice;
    }
  }
}
