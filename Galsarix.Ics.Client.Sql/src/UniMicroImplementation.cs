/*
 * Reads invoices, open entries, invoice lines and payments from a SQL Server accounting database
 * with Norwegian table and column names, and maps them into the library's invoice and voucher
 * types by overriding hooks of SqlImplementationBase. SQL text is built by string concatenation:
 * optional clauses come from settings, and when a year is set the queries also join tables in a
 * per-year database named database_year. Mutable fields carry state between calls.
 * FetchWcfInvoices and FetchPaymentRanges loop over the distinct transyear values of PostPost,
 * setting _currentYear and the department and project dimension ids before each base fetch, and
 * the query builders read those fields. Read rows are post-processed: the currency defaults to
 * NOK, foreign-currency amounts replace NOK ones, amounts are rounded to two decimals, and invoice
 * lines are reconciled against the invoice totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Client.Sql;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using static System.Environment;

namespace Galsarix.Ics.Client.Sql
{
    public class UniMicroImplementation : SqlImplementationBase<UniMicroSettings>
    {
        /// <summary>
        /// Converts a NOK remainder into the invoice currency at the invoice date in GetInvoice.
        /// </summary>
        private readonly ICurrencyRateProvider _currencyRates;
        /// <summary>
        /// Year whose per-year database the queries join and whose rows they filter on. While null,
        /// the queries add no year filter and no dimension joins.
        /// </summary>
        private int? _currentYear;
        /// <summary>
        /// Id of the dimension type named "Avdeling" in the current year's Dimensjonstype table. It
        /// is used as a column suffix, so an id of 3 makes the queries read i.dim3 and c.dim3.
        /// </summary>
        private int? _departmentDimensionId;
        /// <summary>
        /// Id of the dimension type named "Prosjekt", used as a column suffix in the same way as
        /// the department id.
        /// </summary>
        private int? _projectDimensionId;
        /// <summary>
        /// Set by CreateSelectInvoicesCommand. GetVoucherType classifies fee and payment texts only
        /// while it is true.
        /// </summary>
        private bool _exportOpenOnly;
        /// <summary>
        /// Home currency. It is the default when a row has no currency and the source currency when
        /// a remainder is converted.
        /// </summary>
        private const string UniMicroCurrency = "NOK";

        public UniMicroImplementation(UniMicroSettings settings, ICurrencyRateProvider currencyRates) : base(settings)
        {
            _currencyRates = currencyRates;
        }

        /// <summary>
        /// Chooses one of three modes. Open-only export matches remainders within groups, a plain
        /// export returns the base result, and a configured printed-document path format attaches
        /// printed documents through FileInvoiceReader.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            if (exportOpenOnly)
            {
                // The list is materialized so that the groups and the returned sequence hold the
                // same voucher objects that the matching callback updates.
                var vouchers = base.FetchInvoiceRanges(ranges, exportOpenOnly: true).AsVouchers().ToList();

                // Vouchers that share invoice number, debtor number and currency form one group.
                // For example, an invoice row and a payment row both for invoice 1001 of debtor 20
                // in NOK are matched together.
                IEnumerable<ICollection<Voucher>> matchingGroups = vouchers
                    .GroupBy(v => new {v.InvoiceNumber, v.Debtor.Number, v.Currency})
                    .Select(g => g.ToCollection());
                // The callback writes each computed remainder into its voucher, and the final
                // predicate accepts every candidate.
                CustomerLedgerMatchingUtility.MatchVouchersWithinMatchingGroup(vouchers, matchingGroups, (v, r) => v.Remainder = r, _ => true);

                return vouchers;
            }
            else if (string.IsNullOrEmpty(Settings.PrintedDocumentPathFormat))
            {
                return base.FetchInvoiceRanges(ranges, exportOpenOnly: false);
            }
            else
            {
                return FileInvoiceReader.GetPrintedDocuments(
                    base.FetchInvoiceRanges(ranges, exportOpenOnly: false),
                    Settings.PrintedDocumentPathFormat
                );
            }
        }

        /// <summary>
        /// With GetDimensions set, the base fetch runs once per transaction year, so the result
        /// concatenates the invoices of all years. Otherwise it runs once with no year scope.
        /// </summary>
        protected override IReadOnlyCollection<Invoice> FetchWcfInvoices(Range range, bool exportOpenOnly, IDbConnection connection, IDbTransaction transaction)
        {
            if (Settings.GetDimensions)
            {
                var invoices = new List<Invoice>();

                // ToList drains the year reader before the loop runs, because GetTransactionYears
                // keeps its reader open while yielding and other commands on the same connection
                // would run while it is still open.
                foreach (var year in GetTransactionYears(connection, transaction).ToList())
                {
                    // The ids are reset so that a year without a matching dimension type does not
                    // reuse the previous year's id.
                    _departmentDimensionId = null;
                    _projectDimensionId = null;
                    _currentYear = year;

                    var commandDimensions = connection.CreateCommand();
                    commandDimensions.Transaction = transaction;
                    // Reads the dimension types of that year's database. For example, database
                    // Firma and year 2021 give [Firma_2021].[owner].[Dimensjonstype].
                    commandDimensions.CommandText = $"SELECT Navn, ID FROM [{connection.Database}_{year}].[{Settings.ObjectOwner}].[Dimensjonstype]";

                    try
                    {
                        using (var reader = commandDimensions.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var dimension = reader.ReadString("Navn");
                                var id = reader.ReadInt("ID");

                                // Rows with other names are ignored, and if several rows match a
                                // name, the last one read wins.
                                if (dimension.EqualText("Avdeling"))
                                {
                                    _departmentDimensionId = id;
                                }
                                else if (dimension.EqualText("Prosjekt"))
                                {
                                    _projectDimensionId = id;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Wraps the failure so that the message carries the exact query text that
                        // failed.
                        throw new Exception("Failed to fetch dimensions using the following query" + NewLine + commandDimensions.CommandText, ex);
                    }

                    // The base fetch builds its query while _currentYear and the dimension ids
                    // hold this year's values, so each pass returns only invoices dated in this
                    // year.
                    invoices.AddRange(base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction));
                    // Cleared so that queries built after the loop are not scoped to the last
                    // year.
                    _currentYear = null;
                }

                return invoices.ToArray();
            }
            else
            {
                // Clearing the year makes the queries cover all years and skip the dimension
                // joins.
                _currentYear = null;
                return base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);
            }
        }

        /// <summary>
        /// Post-processes the row read by the base class. It normalizes placeholder values to null
        /// or defaults, switches foreign-currency invoices to their currency amounts, and derives
        /// the remainder from the NOK columns.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);

            // A blank code or one made only of zeros, such as "0" or "000", trims to empty and
            // becomes NOK.
            if (string.IsNullOrEmpty(invoice.Currency?.Trim().Trim('0')))
            {
                invoice.Currency = UniMicroCurrency;
            }

            // A code of "0" counts as no department. The dimension expression can yield 0 when
            // neither the invoice nor the customer has a value.
            if (invoice.DepartmentCode.IsNullOrDefault("0"))
            {
                invoice.DepartmentCode = null;
            }

            if (invoice.ProjectCode.IsNullOrDefault("0"))
            {
                invoice.ProjectCode = null;
            }

            // For foreign currency, Amount is replaced only when CurrencyAmount is present.
            // NetAmount and VatAmount are always overwritten, even with null. In the invoice query
            // these are the NOK values scaled by ValutaSum/TotalSum, so TotalSum 1250, ValutaSum
            // 125 and Nettosum 1000 give a currency net of 100.
            if (invoice.Currency != UniMicroCurrency)
            {
                decimal? amount = reader.ReadDecimal("CurrencyAmount");

                if (amount != null)
                {
                    invoice.Amount = amount.Value;
                }

                invoice.NetAmount = reader.ReadDecimal("CurrencyNetAmount");
                invoice.VatAmount = reader.ReadDecimal("CurrencyVatAmount");
            }

            // A country code made only of zeros is cleared.
            if (invoice.Debtor?.Address?.CountryCode != null && string.IsNullOrEmpty(invoice.Debtor.Address.CountryCode.TrimStart('0')))
            {
                invoice.Debtor.Address.CountryCode = null;
            }

            // Only the default salesperson column is cleaned of zero values. A configured
            // SalesPersonField keeps whatever it returns.
            if (string.IsNullOrEmpty(Settings.SalesPersonField))
            {
                if (string.IsNullOrEmpty((invoice.SalesPerson ?? "").TrimStart('0')))
                {
                    invoice.SalesPerson = null;
                }
            }

            decimal? remainderInNok = reader.ReadDecimal("RemainderNOK");
            decimal? amountInNok = reader.ReadDecimal("AmountNok");

            // When the NOK remainder equals the NOK amount, the whole invoice is open. The
            // remainder then takes Amount, which is already in the invoice currency, and no rate
            // is applied. For example, AmountNok 1100 and RemainderNok 1100 on a 100 EUR invoice
            // give a remainder of exactly 100.
            if (amountInNok.HasValue && amountInNok == remainderInNok)
            {
                invoice.Remainder = invoice.Amount;
            }
            else if (remainderInNok.HasValue)
            {
                // A partial remainder is converted from NOK at the rate for the invoice date. For
                // example, RemainderNok 550 becomes about half of the EUR amount, depending on the
                // provider's rate.
                invoice.Remainder = _currencyRates.Convert(remainderInNok.Value, UniMicroCurrency, invoice.Currency, invoice.Date);
            }

            return invoice;
        }

        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            // The requisition is stored as a property only when it is not blank.
            properties.AddIfNotNullOrWhiteSpace("UniMicro.Faktura.Rekvisisjon", reader.ReadString("Rekvisisjon"));
        }

        /// <summary>
        /// Reads the NetAmount column directly. In the invoice query that column holds the NOK
        /// value.
        /// </summary>
        protected override decimal? GetVoucherNetAmount(IDataReader reader)
        {
            return reader.ReadDecimal("NetAmount");
        }

        protected override decimal? GetVoucherVatAmount(IDataReader reader)
        {
            return reader.ReadDecimal("VatAmount");
        }

        /// <summary>
        /// Select is lazy, so each invoice is rounded as the base class enumerates it.
        /// </summary>
        protected override IEnumerable<Invoice> FetchedInvoices(IEnumerable<Invoice> invoices, Range range, bool exportOpenOnly)
        {
            return base.FetchedInvoices(invoices.Select(RoundAmounts), range, exportOpenOnly);
        }

        /// <summary>
        /// Rounds the amounts to two decimals away from zero, so 2.345 becomes 2.35 and -2.345
        /// becomes -2.35. It then derives Rounding when that is missing.
        /// </summary>
        private static Invoice RoundAmounts(Invoice invoice)
        {
            invoice.Amount = Math.Round(invoice.Amount, 2, MidpointRounding.AwayFromZero);
            if (invoice.NetAmount.HasValue) invoice.NetAmount = Math.Round(invoice.NetAmount.Value, 2, MidpointRounding.AwayFromZero);
            if (invoice.VatAmount.HasValue) invoice.VatAmount = Math.Round(invoice.VatAmount.Value, 2, MidpointRounding.AwayFromZero);
            if (invoice.Remainder.HasValue) invoice.Remainder = Math.Round(invoice.Remainder.Value, 2, MidpointRounding.AwayFromZero);

            // For example, Amount 1250.40, net 1000 and VAT 250 give Rounding 0.40. A difference
            // of 1 or more is treated as something other than rounding, and Rounding stays unset.
            if (!invoice.Rounding.HasValue && invoice.NetAmount.HasValue && invoice.VatAmount.HasValue)
            {
                var rounding = invoice.Amount - invoice.NetAmount.Value - invoice.VatAmount.Value;
                if (Math.Abs(rounding) < 1)
                {
                    invoice.Rounding = rounding;
                }
            }

            return invoice;
        }

        /// <summary>
        /// Recognizes fee and payment rows by their text only in open-only mode. In any other mode,
        /// and for any other text, the base decision applies.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            if (_exportOpenOnly && !string.IsNullOrEmpty(invoice.Text))
            {
                string feeInvoiceNumber;
                string debtorNumber;
                if (LocalizationUtilities.IsInterestAndFees(invoice.Text, out feeInvoiceNumber, out debtorNumber))
                {
                    // The fee text carries the invoice number and debtor number it belongs to.
                    // These replace the row's invoice number and synchronization reference.
                    invoice.InvoiceNumber = feeInvoiceNumber;
                    invoice.SynchronizationReference = debtorNumber;
                    return VoucherType.InterestAndFees;
                }
                else if (invoice.Text.StartsWith("Norvano Fee Debitor (Row "))
                {
                    // Strips the literal prefix and the closing ")" to leave the row number. For
                    // example, "(Row 42)" leaves "42". The number is kept only when it is numeric,
                    // but the row is a fee either way.
                    var newText = invoice.Text.TrimStart("Norvano Fee Debitor (Row ", StringComparison.CurrentCulture).TrimEnd(")", StringComparison.CurrentCulture);
                    if (newText.IsNumber())
                    {
                        invoice.SynchronizationReference = newText;
                    }

                    return VoucherType.InterestAndFees;
                }
                else if (invoice.Text.StartsWith("Renter/purregebyr"))
                {
                    return VoucherType.InterestAndFees;
                }
                else if (
                    invoice.Text.StartsWith("Innbetaling", StringComparison.InvariantCultureIgnoreCase) ||
                    invoice.Text.StartsWith("Betaling", StringComparison.InvariantCultureIgnoreCase) ||
                    invoice.Text.StartsWith("OCR", StringComparison.InvariantCultureIgnoreCase) ||
                    invoice.Text.StartsWith("Bank", StringComparison.InvariantCultureIgnoreCase)
                )
                {
                    return VoucherType.RemainderOfCredit;
                }
            }

            return base.GetVoucherType(reader, invoice);
        }

        /// <summary>
        /// The default expression uses the customer's EmailAdr when it is non-empty and otherwise
        /// the standard address from alias em. A configured expression is inserted into the SQL
        /// verbatim, so it can only use aliases that each query defines.
        /// </summary>
        private string GetEmailAddressField()
        {
            return Settings.EmailAddressField.GetValueOrDefault("CASE WHEN ISNULL(c.[EmailAdr],'') <> '' THEN c.[EmailAdr] ELSE em.mailadr END");
        }

        /// <summary>
        /// A configured column or expression is inserted verbatim, and Selgernr1 is the default.
        /// </summary>
        private string GetSalesPersonField()
        {
            return Settings.SalesPersonField.GetValueOrDefault("Selgernr1");
        }

        /// <summary>
        /// With a configured field, the value is read from the SalesPerson alias that the queries
        /// assign to that expression.
        /// </summary>
        protected override string ReadSalesPerson(IDataReader reader)
        {
            if (string.IsNullOrEmpty(Settings.SalesPersonField))
            {
                return base.ReadSalesPerson(reader);
            }
            else
            {
                return reader.ReadString("SalesPerson");
            }
        }

        /// <summary>
        /// Records the export mode for GetVoucherType. It then picks the PostPost open-entries
        /// query or the FAKTURA invoice query.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            _exportOpenOnly = exportOpenOnly;
            return exportOpenOnly
                ? CreateSelectOpenEntriesCommand(connection, transaction, range)
                : connection.CreateCommand(transaction, CreateSelectInvoicesQuery(range, connection.Database));
        }

        /// <summary>
        /// Builds the invoice query against FAKTURA. The invoice's own name and address fields come
        /// first, with customer data as the fallback. Table names use a {0} placeholder for the
        /// object owner, filled in at the end, while the per-year joins are formatted at once.
        /// </summary>
        public string CreateSelectInvoicesQuery(Range range, string databaseName)
        {
            var sql = "SELECT ";

            if (_currentYear.HasValue && _departmentDimensionId.HasValue)
            {
                // The invoice dimension wins unless it is 0, in which case the customer's value is
                // used. With id 3 this reads CASE WHEN i.dim3 = 0 THEN c.dim3 ELSE i.dim3 END.
                sql += $"CASE WHEN i.dim{_departmentDimensionId} = 0 THEN c.dim{_departmentDimensionId} ELSE i.dim{_departmentDimensionId} END DepartmentCode, dep.Navn Department, ";
            }

            if (_currentYear.HasValue && _projectDimensionId.HasValue)
            {
                sql += $"CASE WHEN i.dim{_projectDimensionId} = 0 THEN c.dim{_projectDimensionId} ELSE i.dim{_projectDimensionId} END ProjectCode, proj.Navn Project, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }

            // CashInvoice is 1 when Type is set and nonzero, or when the configured criteria hold.
            sql += "CASE WHEN (NOT (Type IS NULL OR Type = 0))";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                sql += " OR (" + Settings.CashInvoiceCriteria + ")";
            }
            // A zip code made only of zeros counts as empty and falls back to the customer
            // address. Phone is dropped when it equals the cell phone, so the same number is not
            // reported twice.
            sql += " THEN 1 ELSE 0 END CashInvoice, " + @"
[Fakturanr] InvoiceNumber,
[Kundenr] CustomerNumber,
i.[Rekvisisjon], 
(CASE WHEN ISNULL(i.[Kundenavn],'') <> '' THEN i.[Kundenavn] ELSE nm.Name END) Name,
(CASE WHEN ISNULL(i.[Adresse],'') <> '' THEN i.[Adresse] ELSE a.Address END) Address1,
(CASE WHEN ISNULL(i.[Adresse2],'') <> '' THEN i.[Adresse2] ELSE a.Address2 END) Address2,
(CASE WHEN REPLACE(ISNULL(i.[Postnr],''),'0','') <> '' THEN i.[Postnr] ELSE a.Postal_code END) ZipCode,
(CASE WHEN ISNULL(i.[Poststed],'') <> '' THEN i.[Poststed] ELSE a.City END) City,
(CASE WHEN ISNULL(i.[Landkode],'') <> '' THEN i.[Landkode] ELSE a.Country_Code END) CountryCode,
[Fakturadato] InvoiceDate,
[Forfallsdato] DueDate,
[Leveringsdato] DeliveryDate,
[Deres_Ref] Reference,
i.[Vaar_Ref] OurReference, 
[Fritekst] Text,
[KIDnr] KID,
[Moms] VatAmount,
[Nettosum] NetAmount, 
(CASE WHEN [TotalSum] <> 0 THEN ([Moms] * [ValutaSum]) / [TotalSum] ELSE 0 END) CurrencyVatAmount,
(CASE WHEN [TotalSum] <> 0 THEN ([Nettosum] * [ValutaSum]) / [TotalSum] ELSE 0 END) CurrencyNetAmount,
(" + GetSalesPersonField() + @") SalesPerson,
[ValutaSum] CurrencyAmount,
[TotalSum] Amount, 
i.[ValutaKode] CurrencyCode,
(" + GetEmailAddressField() + @") Email,
c.[MVANr] OrganisationNumber,
CASE WHEN cp.[Phone] IS NULL OR p.[Phone] <> cp.[Phone] THEN p.[Phone] ELSE NULL END AS Phone,
cp.[Phone] AS CellPhone
  FROM [{0}].[FAKTURA] i
  LEFT OUTER JOIN [{0}].[DEBITOR] c ON c.KontoNr = i.Kundenr
  LEFT OUTER JOIN [{0}].[c_name] nm ON nm.id = c.nameid
  LEFT OUTER JOIN [{0}].[c_address] a ON a.namelink = c.nameid and (a.mail = 1 or a.mail = -1)
  LEFT OUTER JOIN [{0}].[c_email] em oN em.namelink = c.nameid and (em.standard = 1 or em.standard = -1) 
  LEFT OUTER JOIN [{0}].[c_phone] p ON p.namelink = c.nameid and (p.standard = 1 or p.standard = -1) and p.phonetype = 150101 
  LEFT OUTER JOIN [{0}].[c_phone] cp ON cp.namelink = c.nameid and (cp.standard = 1 or cp.standard = -1) and cp.phonetype = 150102 ";
            if (_currentYear.HasValue && _departmentDimensionId.HasValue)
            {
                // Joins the dimension name from the per-year Dimensjon table, using the same
                // fallback expression as the DepartmentCode column so that the name and the code
                // agree.
                sql += string.Format(
                    "LEFT OUTER JOIN [{0}_{1}].[{2}].[Dimensjon] dep ON dep.DimType = " + _departmentDimensionId.Value + 
                    " AND dep.DimTall = (CASE WHEN i.dim" + _departmentDimensionId + " = 0 THEN c.dim" + _departmentDimensionId + " ELSE i.dim" + _departmentDimensionId + " END) ",
                    databaseName,
                    _currentYear.Value,
                    Settings.ObjectOwner
                );
            }

            if (_currentYear.HasValue && _projectDimensionId.HasValue)
            {
                sql += string.Format(
                    "LEFT OUTER JOIN [{0}_{1}].[{2}].[Dimensjon] proj ON proj.DimType = " + _projectDimensionId.Value +
                    " AND proj.DimTall = (CASE WHEN i.dim" + _projectDimensionId + " = 0 THEN c.dim" + _projectDimensionId + " ELSE i.dim" + _projectDimensionId + " END) ",
                    databaseName,
                    _currentYear.Value,
                    Settings.ObjectOwner
                );
            }

            // "where 1 = 1" lets every later condition be appended with a leading "and".
            sql += string.Format("where 1 = 1");

            // Both bounds are inclusive, so From 1000 and To 1999 select invoice numbers 1000
            // through 1999.
            if (range.From.HasValue)
            {
                sql += string.Format(" and Fakturanr >= {0}", range.From.Value);
            }

            if (range.To.HasValue)
            {
                sql += string.Format(" and Fakturanr <= {0}", range.To.Value);
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " and (" + Settings.SqlFilter + ") ";
            }

            if (Settings.StartDate.HasValue)
            {
                // The start date is written as year/month/day with the invariant culture, so the
                // text does not depend on the machine's culture.
                sql += string.Format(
                    " AND [Fakturadato] >= '{0}'",
                    Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture)
                );
            }

            if (_currentYear.HasValue)
            {
                // Limits the rows to invoices dated in the current year, matching the per-year
                // dimension joins.
                sql += " AND YEAR([FakturaDato]) = " + _currentYear.Value;
            }

            sql += " ORDER BY Fakturanr";
            // Replaces every remaining {0} with the object owner. The per-year joins were already
            // formatted and contain no placeholders.
            sql = string.Format(sql, Settings.ObjectOwner);
            
            return sql;
        }

        public IDbCommand CreateSelectOpenEntriesCommand(IDbConnection connection, IDbTransaction transaction, [NotNull] Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            var sql = CreateSelectOpenEntriesQuery(connection.Database, range);
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Builds the open-entries query. It reads PostPost rows with a nonzero rest, enriched from
        /// the matching FAKTURA row and from the customer.
        /// </summary>
        public string CreateSelectOpenEntriesQuery(string database, Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            var sql = "SELECT ";

            if (_currentYear.HasValue && _departmentDimensionId.HasValue)
            {
                sql += $"CASE WHEN i.dim{_departmentDimensionId} = 0 THEN c.dim{_departmentDimensionId} ELSE i.dim{_departmentDimensionId} END DepartmentCode, dep.Navn Department, ";
            }

            if (_currentYear.HasValue && _projectDimensionId.HasValue)
            {
                sql += $"CASE WHEN i.dim{_projectDimensionId} = 0 THEN c.dim{_projectDimensionId} ELSE i.dim{_projectDimensionId} END ProjectCode, proj.Navn Project, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }

            sql += "CASE WHEN (NOT (Type IS NULL OR Type = 0))";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                sql += " OR (" + Settings.CashInvoiceCriteria + ")";
            }
            // A bilagsnr of 0 falls back to the row id, and an invoice number of 0 becomes NULL.
            // Customer address data is used unless its postal code (zero-only counts as empty),
            // city and address are all empty. Amount prefers the currency amount, and AmountNok
            // and RemainderNok feed the remainder logic in GetInvoice.
            sql += " THEN 1 ELSE 0 END CashInvoice, " + @"
(CASE WHEN p.[bilagsnr] = 0 THEN p.id ELSE p.[bilagsnr] END) VoucherNumber,
(CASE WHEN p.[Fakturanr] <> 0 then p.[Fakturanr] ELSE NULL END) InvoiceNumber,
p.[Kontonr] CustomerNumber,
(CASE WHEN ISNULL(nm.Name,'') = '' THEN i.[Kundenavn] ELSE nm.Name END) Name,
(CASE WHEN REPLACE(ISNULL(a.Postal_code,''),'0','')  = '' AND ISNULL(a.City,'')  = '' AND ISNULL(a.Address,'') = ''  THEN i.[Adresse] ELSE a.Address END) Address1,
(CASE WHEN REPLACE(ISNULL(a.Postal_code,''),'0','')  = '' AND ISNULL(a.City,'')  = '' AND ISNULL(a.Address,'') = ''  THEN i.[Adresse2] ELSE a.Address2 END) Address2,
(CASE WHEN REPLACE(ISNULL(a.Postal_code,''),'0','')  = '' AND ISNULL(a.City,'')  = '' AND ISNULL(a.Address,'') = ''  THEN i.[Postnr] ELSE a.Postal_code END) ZipCode,
(CASE WHEN REPLACE(ISNULL(a.Postal_code,''),'0','')  = '' AND ISNULL(a.City,'')  = '' AND ISNULL(a.Address,'') = ''  THEN i.[Poststed] ELSE a.City END) City,
(CASE WHEN REPLACE(ISNULL(a.Postal_code,''),'0','')  = '' AND ISNULL(a.City,'')  = '' AND ISNULL(a.Address,'') = ''  THEN i.[Landkode] ELSE a.Country_Code END) CountryCode,
p.[Dato] InvoiceDate,
p.[Forfall] DueDate,
i.[Leveringsdato] DeliveryDate,
i.[Deres_Ref] Reference,
i.[Vaar_Ref] OurReference, 
p.[tekst] Text,
i.[KIDnr] KID,
(" + GetSalesPersonField() + @") SalesPerson,
CASE WHEN p.Valutabelop <> 0 THEN p.Valutabelop ELSE p.tsum END Amount, 
p.tsum AmountNok, 
p.rest AS RemainderNok, p.[Valutatype] CurrencyCode,
(" + GetEmailAddressField() + @") Email,
c.[MVANr] OrganisationNumber
  FROM [{0}].[PostPost] p
  INNER JOIN [{0}].[DEBITOR] c ON c.KontoNr = p.[Kontonr]
  LEFT OUTER JOIN [{0}].[Faktura] i ON i.[Fakturanr] = p.[Fakturanr] AND i.[Kundenr] = p.[Kontonr]
  OUTER APPLY (SELECT top 1 Id, Name FROM [{0}].[c_name] WHERE id = c.nameid) AS nm
  OUTER APPLY (SELECT top 1 namelink, Address, Address2, Postal_code, City, Country_Code FROM [{0}].[c_address] WHERE (mail = 1 or mail = -1) AND c_address.namelink = c.nameid) AS a
  OUTER APPLY (SELECT top 1 namelink, mailadr FROM [{0}].[c_email] WHERE (standard = 1 or standard = -1) AND namelink = c.nameid) AS em ";
            if (_currentYear.HasValue && _departmentDimensionId.HasValue)
            {
                sql += string.Format(
                    "LEFT OUTER JOIN [{0}_{1}].[{2}].[Dimensjon] dep ON dep.DimType = " + _departmentDimensionId.Value + 
                    " AND dep.DimTall = (CASE WHEN i.dim" + _departmentDimensionId + " = 0 THEN c.dim" + _departmentDimensionId + " ELSE i.dim" + _departmentDimensionId + " END) ",
                    database,
                    _currentYear.Value,
                    Settings.ObjectOwner
                );
            }

            if (_currentYear.HasValue && _projectDimensionId.HasValue)
            {
                sql += string.Format(
                    "LEFT OUTER JOIN [{0}_{1}].[{2}].[Dimensjon] proj ON proj.DimType = " + _projectDimensionId.Value + 
                    " AND proj.DimTall = (CASE WHEN i.dim" + _projectDimensionId + " = 0 THEN c.dim" + _projectDimensionId + " ELSE i.dim" + _projectDimensionId + " END) ",
                    database,
                    _currentYear.Value,
                    Settings.ObjectOwner
                );
            }

            // The rest must be at least 0.01 in size, so remainders such as 0.004 or -0.004 are
            // excluded.
            sql += NewLine + " WHERE (rest <= -0.01 OR rest >= 0.01)";
            if (range.From.HasValue)
            {
                sql += string.Format(" AND p.[Fakturanr] >= {0}", range.From.Value);
            }

            if (range.To.HasValue)
            {
                sql += string.Format(" AND p.[Fakturanr] <= {0}", range.To.Value);
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " AND (" + Settings.SqlFilter + ") ";
            }

            if (Settings.StartDate.HasValue)
            {
                sql += " AND [Fakturadato] >= '" + Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) + "'";
            }

            if (_currentYear.HasValue)
            {
                // The year filter applies to the posting's transyear, not to the invoice date.
                sql += " AND p.transyear = " + _currentYear.Value;
            }

            sql += NewLine + " ORDER BY p.[Fakturanr]";
            sql = string.Format(sql, Settings.ObjectOwner);
            
            return sql;
        }

        /// <summary>
        /// Completes a line read by the base class, deriving a missing net amount and a missing
        /// gross amount and storing the order requisition as a property.
        /// </summary>
        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            const decimal wholeFactor = 1;
            const decimal discountDivider = 100;

            var invoiceLine = base.GetInvoiceLine(reader);

            if (!invoiceLine.NetAmount.HasValue && invoiceLine.NetUnitPrice.HasValue)
            {
                // NetAmount is quantity times price minus the discount percentage. Example: 2 ×
                // 100 × (1 - 10/100) = 180. wholeFactor is that 1.
                invoiceLine.NetAmount = invoiceLine.Quantity * invoiceLine.NetUnitPrice.Value * (wholeFactor - (invoiceLine.DiscountPercentage / discountDivider));
            }
            // A missing VAT becomes 0, so that a missing Amount can be derived as net plus VAT.
            invoiceLine.VatAmount = invoiceLine.VatAmount ?? 0;
            invoiceLine.Amount = invoiceLine.Amount ?? invoiceLine.NetAmount + invoiceLine.VatAmount;
            
            // The order's requisition is kept on the line so that FetchInvoiceLinesForInvoices can
            // lift it to the invoice.
            invoiceLine.Properties = invoiceLine.Properties.AddOrCreate("UniMicro.Ordre.Rekvisisjon", reader.ReadString("Rekvisisjon"));

            return invoiceLine;
        }

        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            // Returns null instead of a command when invoice lines are turned off in settings.
            if (!Settings.GetInvoiceLines) return null;

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = CreateSelectInvoiceLinesQuery(invoices, connection.Database);
            return command;
        }

        /// <summary>
        /// Builds the line query for the given invoice numbers. Local-currency lines use the stored
        /// NOK columns. Currency lines split the gross ValutaLSum by Momsprosent, so 125 at 25
        /// percent gives a net of 100 and a VAT of 25. Only rows with Komp_level 0 and positive
        /// invoice and account numbers are read, ordered by invoice number and line ID.
        /// </summary>
        public string CreateSelectInvoiceLinesQuery(IEnumerable<Invoice> invoices, string database)
        {
            return 
                "SELECT" + @"
                        l.Fakturanr InvoiceNumber, 
                        l.Varetekst Text, 
                        l.Varenr ProductNumber,
                        l.Enhet UnitCode,
                        (CASE WHEN l.Kontonr <> 0 THEN l.Kontonr ELSE NULL END) SalesAccount, 
                        (CASE WHEN ISNULL(l.ValutaKode,'') = '' THEN l.Pris ELSE l.ValutaPrice END) NetUnitPrice,
                        l.Rabatt DiscountPercentage, 
                        (CASE WHEN ISNULL(l.ValutaKode,'') = '' THEN l.Netto ELSE (l.ValutaLSum/(1+l.Momsprosent/100)) END) NetAmount, 
                        (CASE WHEN ISNULL(l.ValutaKode,'') = '' THEN l.Mva ELSE (l.ValutaLSum-(l.ValutaLSum/(1+l.Momsprosent/100))) END) VatAmount, 
                        (CASE WHEN ISNULL(l.ValutaKode,'') = '' THEN l.LSum ELSE l.ValutaLSum END) Amount,
                        l.Antall Quantity,
                        o.Ordrenr OrderNumber,
                        o.Rekvisisjon,
                        o.Deres_Ref DebtorReference
                        FROM [" + database + "].[" + Settings.ObjectOwner + @"].[VARELNFAKT] l
                        LEFT OUTER JOIN [" + database + "].[" + Settings.ObjectOwner + @"].[ORDRE] o ON o.Ordrenr = l.Ordrenr " +
                $@" WHERE ISNULL(l.Komp_level,0) = 0 AND l.FAKTURANR > 0 AND l.Kontonr > 0 AND l.FAKTURANR IN ({string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray())})" +
                " ORDER BY l.FAKTURANR, l.ID";
        }

        /// <summary>
        /// After the base class loads the lines, reconciles each invoice's net, VAT and amount
        /// totals with its lines. It then lifts the requisition and the debtor reference from the
        /// lines.
        /// </summary>
        protected override void FetchInvoiceLinesForInvoices(IDbConnection connection, IDbTransaction transaction, IReadOnlyCollection<Invoice> invoices)
        {
            base.FetchInvoiceLinesForInvoices(connection, transaction, invoices);

            foreach (var invoice in invoices)
            {
                if (invoice.Lines != null && invoice.Lines.Any())
                {
                    if (invoice.NetAmount.HasValue)
                    {
                        var totalNetAmount = invoice.Lines.Sum(l => l.NetAmount.GetValueOrDefault());
                        // This is the invoice net minus the sum of line nets. For example, 1000.00
                        // against lines totalling 999.99 gives 0.01.
                        var netCorrection = invoice.NetAmount.Value - totalNetAmount;

                        // amountCorrection is the gross difference between the invoice and its lines.
                        // It becomes the Amount of any correction line.
                        var amountCorrection = invoice.Amount - invoice.Lines.Sum(l => l.Amount.GetValueOrDefault());
                        var totalVatAmount = invoice.Lines.Sum(l => l.VatAmount.GetValueOrDefault());
                        var vatCorrection = invoice.VatAmount.GetValueOrDefault() - totalVatAmount;

                        // Nothing is changed when both net and VAT already match.
                        if (netCorrection != 0 || vatCorrection != 0)
                        {
                            var roundedTotalVat = invoice.Lines.Sum(l => RoundTotal(l.VatAmount.GetValueOrDefault()));
                            var roundedTotalNet = invoice.Lines.Sum(l => RoundTotal(l.NetAmount.GetValueOrDefault()));
                            var roundedTotal = invoice.Lines.Sum(l => RoundTotal(l.Amount.GetValueOrDefault()));

                            // Round all and try again (there are other rounding occurences when data is entered into the database)
                            if (invoice.NetAmount.Value == roundedTotalNet && invoice.VatAmount.GetValueOrDefault() == roundedTotalVat && invoice.Amount == roundedTotal)
                            {
                                // When rounding each line reproduces all three invoice totals
                                // exactly, the lines keep their rounded values and no correction
                                // line is needed.
                                foreach (var line in invoice.Lines)
                                {
                                    line.NetAmount = RoundTotal(line.NetAmount);
                                    line.VatAmount = RoundTotal(line.VatAmount);
                                    line.Amount = RoundTotal(line.Amount);
                                }
                            }
                            else if (invoice.NetAmount.Value.NumberOfDecimals() > 2 || invoice.VatAmount.GetValueOrDefault().NumberOfDecimals() > 2)
                            {
                                invoice.NetAmount = roundedTotalNet;
                                invoice.VatAmount = roundedTotalVat;
                            }
                            else if (Math.Abs(netCorrection) < 1)
                            {
                                invoice.Lines = invoice.Lines.Concat(new InvoiceLine[]
                                {
                                    new InvoiceLine
                                    {
                                        Text = Translations.Correction,
                                        NetAmount = netCorrection,
                                        Amount = amountCorrection,
                                        VatAmount = vatCorrection,
                                        InvoiceLineType = InvoiceLineType.InvoiceLineCorrection
                                    }
                                }).ToArray();
                            }
                        }
                    }
                }

                // Lines that are null or empty skip this step.
                if (invoice.Lines.IsNotNullOrEmpty())
                {
                    // TrySingleNotNullOrWhiteSpace takes the lines' requisition values, and the
                    // invoice gets a property only when the result is not empty.
                    var rekvisisjon = invoice.Lines.Select(l => l.Properties.TryGet("UniMicro.Ordre.Rekvisisjon")).TrySingleNotNullOrWhiteSpace();
                    invoice.Properties = invoice.Properties.AddOrCreateIfNotNullOrEmpty("UniMicro.Rekvisisjon", rekvisisjon);

                    if (invoice.DebtorReference.IsNullOrEmpty())
                    {
                        // The debtor reference is taken from the lines only when the invoice has
                        // none of its own.
                        invoice.DebtorReference = invoice.Lines.Select(l => l.Properties.TryGet("Line.DebtorReference")).TrySingleNotNullOrWhiteSpace();
                    }
                }
            }
        }

        protected override bool AddCorrectionToTotals
        {
            get { return true; }
        }

        /// <summary>
        /// Builds the payment query. It reads PostPost rows of the current year whose per-year
        /// Trans row has no supplier invoice number and a positive invoice number. The posting sum
        /// is negated, so a tsum of -500 gives an Amount of 500. Placeholders {0}, {1} and {2} are
        /// the database, the owner and _currentYear.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var sql =
                "select " + @"CASE WHEN (NOT (i.Type IS NULL OR i.Type = 0))";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                sql += " OR (" + Settings.CashInvoiceCriteria + ")";
            }

            sql += @" THEN 1 ELSE 0 END CashInvoice, 
                    p.Kontonr AS CustomerNumber,
                    p.FakturaNr AS InvoiceNumber, 
                    p.Dato AS PaymentDate,
                    p.Forfall AS DueDate,
                    -p.tsum AS Amount, 
                    p.tekst AS Text, 
                    p.id as PaymentNumber,
                    i.[Fakturadato] AS InvoiceDate, 
                    i.[KIDnr] KID,
                    i.[Kundenavn] Name,
                    (" + GetEmailAddressField() + @") Email
                    from [{0}].[{1}].[PostPost] AS p
                    inner join [{0}_{2}].[{1}].[Trans] AS t ON t.id = p.transid AND LEN(ISNULL(t.SupplierInvNo,'')) = 0 AND t.Fakturanr > 0
                    LEFT OUTER JOIN [{0}].[{1}].[FAKTURA] i ON i.[Fakturanr] = p.[FakturaNr]
                    LEFT OUTER JOIN [{0}].[{1}].[DEBITOR] c ON c.KontoNr = p.Kontonr
                    LEFT OUTER JOIN[{0}].[{1}].[c_email] em ON em.namelink = c.nameid and (em.standard = 1 or em.standard = -1) 
                    WHERE p.transyear = {2}
                    ";

            if (range.From.HasValue)
            {
                // Payment ranges bound the posting id, not the invoice number, and both bounds are
                // inclusive.
                sql += " and p.id >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                sql += " and p.id <= " + range.To.Value;
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                sql += " and (" + Settings.SqlFilter + ") ";
            }

            if (Settings.StartDate.HasValue)
            {
                sql += " and p.Dato >= '" + Settings.StartDate.Value.ToString("yyyy-MM-dd") + "'";
            }

            sql += " Order By p.id";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = string.Format(sql, connection.Database, Settings.ObjectOwner, _currentYear);
            return command;
        }

        public override IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            // Years before the start date's year are skipped. With no start date, the default
            // date's year is 1, so every year is included. The iterator is lazy and sets
            // _currentYear just before each year's base fetch.
            foreach (var year in GetTransactionYears().Where(y => y >= Settings.StartDate.GetValueOrDefault().Year))
            {
                _currentYear = year;
                foreach (var voucher in base.FetchPaymentRanges(ranges))
                {
                    yield return voucher;
                }
            }
        }

        /// <summary>
        /// Opens its own connection and transaction and yields the years lazily. CommitTransaction
        /// runs only after the caller has enumerated every year.
        /// </summary>
        protected IEnumerable<int> GetTransactionYears()
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var transaction = BeginTransaction(connection))
                {
                    foreach (var year in GetTransactionYears(connection, transaction))
                    {
                        yield return year;
                    }

                    CommitTransaction(transaction);
                }
            }
        }

        /// <summary>
        /// Yields the distinct transyear values of PostPost in ascending order. The reader stays
        /// open until enumeration finishes.
        /// </summary>
        private IEnumerable<int> GetTransactionYears(IDbConnection connection, IDbTransaction transaction)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = string.Format("SELECT DISTINCT transyear AS Year FROM [{0}].[{1}].[PostPost] ORDER BY transyear", connection.Database, Settings.ObjectOwner);
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    yield return reader.ReadInt("Year");
                }
            }
        }
    }
}
