/*
 * Reads customer invoices, open ledger entries, invoice lines and payments from a ledger database
 * through SQL it builds itself, and reshapes the rows for the shared SQL pipeline in
 * SqlImplementationBase. Work is split by transaction year: a year is read from the distinct
 * transyear values in [PostPost], stored in _currentYear, and then the base fetch runs, which
 * calls back into the Create*Command overrides. Those overrides add per-year dimension columns,
 * joins and filters only while _currentYear is set. CreateSelectInvoicesCommand also records the
 * open-only flag, and GetInvoice and GetVoucherType read that flag later to decide currency
 * handling and voucher classification.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;

using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.Client.Sql
{
    public class UniMicroImplementation : SqlImplementationBase<UniMicroSettings>
    {
        /// <summary>
        /// Year being fetched. It is set by FetchWcfInvoices and FetchPaymentRanges around each
        /// base fetch, and the command builders read it. While it is null, queries get no year
        /// filter and no dimension columns or joins.
        /// </summary>
        private int? _currentYear;
        /// <summary>
        /// Dimension type IDs found in the current year's [Dimensjonstype] table. They are used to
        /// build column names such as i.dim3, and only when _currentYear is also set.
        /// </summary>
        private int? _departmentDimensionId, _projectDimensionId;

        public UniMicroImplementation(UniMicroSettings settings) :
            base(settings)
        {
        }

        /// <summary>
        /// Flag copied from the last CreateSelectInvoicesCommand call. GetInvoice and
        /// GetVoucherType depend on that command having been built before they read rows, or they
        /// see a stale value.
        /// </summary>
        private bool _exportOpenOnly;

        /// <summary>
        /// For open-only exports, remainders are recomputed in code instead of being taken as
        /// returned: vouchers that share invoice number, debtor number and currency form one
        /// matching group. The predicate lets every voucher take part, and the callback writes each
        /// computed remainder back into the voucher.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
        {
            if (exportOpenOnly)
            {
                var vouchers = base.FetchInvoiceRanges(ranges, true).AsVouchers(true, true, true, true).ToList();
                var matchingGroups = vouchers.GroupBy(v => new { Number = v.InvoiceNumber, DebtorNo = v.Debtor.Number, v.Currency }).Select(g => g.ToCollection());
                vouchers.MatchVouchersWithinMatchingGroup(matchingGroups, (v, r) => v.Remainder = r, v => true);
                return vouchers;
            }
            return base.FetchInvoiceRanges(ranges, false);
        }

        /// <summary>
        /// Default currency, used when a row's currency is blank. Invoices in any other currency
        /// take their amounts from the currency columns.
        /// </summary>
        private const string _uniMicroCurrency = "NOK";
        /// <summary>
        /// With GetDimensions on, the base fetch runs once per transaction year and the results are
        /// concatenated. Otherwise it runs once with no year, so no dimension columns or year
        /// filter are added.
        /// </summary>
        protected override Invoice[] FetchWcfInvoices(Range range, bool exportOpenOnly, IDbConnection connection, IDbTransaction transaction)
        {
            if (Settings.GetDimensions)
            {
                var invoices = new List<Invoice>();
                // The year list is materialised first, so its data reader is closed before the
                // dimension query and the base fetch issue new commands on the same connection.
                foreach (var year in GetTransactionYears(connection, transaction).ToList())
                {
                    // The IDs are cleared for each year because a year database may lack one or
                    // both dimension types. Without the reset, a stale ID from an earlier year
                    // would add columns that do not exist.
                    _departmentDimensionId = null;
                    _projectDimensionId = null;
                    _currentYear = year;

                    var command = connection.CreateCommand();
                    command.Transaction = transaction;
                    // Dimension types live in a per-year database named "<database>_<year>". For
                    // example, database Acme and year 2020 give [Acme_2020].
                    command.CommandText = 
                        String.Format("SELECT Navn, ID FROM [{0}_{1}].[{2}].[Dimensjonstype]",
                            connection.Database, year, Settings.ObjectOwner);
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var typeName = ReadString(reader, "Navn");
                                var typeId = ReadInt(reader, "ID");

                                // Only the two names matched here are used. Any other dimension
                                // type is ignored, and a later row with the same name overwrites
                                // the earlier ID.
                                if (typeName.EqualText("Avdeling"))
                                    _departmentDimensionId = typeId;
                                else if (typeName.EqualText("Prosjekt"))
                                    _projectDimensionId = typeId;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The query text is included so that a missing per-year database or table
                        // can be seen in the error.
                        throw new Exception("Failed to fetch dimensions using the following query" + Environment.NewLine + command.CommandText, ex);
                    }

                    invoices.AddRange(base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction));
                    // _currentYear is cleared after each year so that a later fetch that does not
                    // set it is not filtered to the last year read.
                    _currentYear = null;
                }
                return invoices.ToArray();
            }

            _currentYear = null;
            return base.FetchWcfInvoices(range, exportOpenOnly, connection, transaction);
        }

        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            // Normalises one row after the base mapping. The currency default must come first,
            // because the choice between local and currency amounts depends on it.
            var invoice = base.GetInvoice(reader, debtor, range);

            // Currency is often not in [TransKode]. When no currency is specified,
            // it should be NOK.
            if (string.IsNullOrEmpty(invoice.Currency?.Trim().Trim('0')))
                invoice.Currency = _uniMicroCurrency;
            
            // A code treated by IsNullOrDefault as null or "0" means no dimension was set, and it
            // becomes null.
            if (invoice.DepartmentCode.IsNullOrDefault("0"))
                invoice.DepartmentCode = null;

            if (invoice.ProjectCode.IsNullOrDefault("0"))
                invoice.ProjectCode = null;

            // Amounts are replaced by the currency columns for every non-NOK invoice outside
            // open-entry exports, so this has
            // to run after the currency default above, or a blank currency would pick up currency
            // amounts.
            if (invoice.Currency != _uniMicroCurrency && !_exportOpenOnly)
            {
                // The currency columns come from the invoice query, where net and VAT are scaled
                // by ValutaSum/TotalSum. If CurrencyAmount is null, Amount is set to 0.
                invoice.Amount = ReadDecimal(reader, "CurrencyAmount") ?? 0m;
                invoice.NetAmount = ReadDecimal(reader, "CurrencyNetAmount");
                invoice.VatAmount = ReadDecimal(reader, "CurrencyVatAmount");
            }

            // UniMicro returns a lot of decimals. This will cause problems since we will lose decimals
            // if we don't round properly here.
            invoice.Amount = Math.Round(invoice.Amount, 2, MidpointRounding.AwayFromZero);
            // Rounding is to two decimals with midpoint away from zero. For example, 10.125
            // becomes 10.13 and -10.125 becomes -10.13.
            if (invoice.NetAmount.HasValue)
                invoice.NetAmount = Math.Round(invoice.NetAmount.Value, 2, MidpointRounding.AwayFromZero);
            if (invoice.VatAmount.HasValue)
                invoice.VatAmount = Math.Round(invoice.VatAmount.Value, 2, MidpointRounding.AwayFromZero);

            // A country code made only of zeros, such as "000", becomes null. A null code is left
            // as it is.
            if (invoice.Debtor.Address.CountryCode != null && string.IsNullOrEmpty(invoice.Debtor.Address.CountryCode.TrimStart('0')))
                invoice.Debtor.Address.CountryCode = null;

            // A sales person made only of zeros, or empty, becomes null. The ?? guards against a
            // null value before TrimStart.
            if (string.IsNullOrEmpty((invoice.SalesPerson??"").TrimStart('0')))
                invoice.SalesPerson = null;

            // UniMicro has a custom column where they store the remainder amount casted to NOK.
            // This column is more stable than [Rest]. Note: This is AFTER we have read Amount.
            var nokRemainder = ReadDecimal(reader, "RemainderNOK");
            // RemainderNOK replaces whatever remainder the base set, but only for invoices in the
            // default currency. Other currencies keep the base remainder, or the one computed
            // later by the matching in FetchInvoiceRanges.
            if (nokRemainder.HasValue && invoice.Currency == _uniMicroCurrency)
                invoice.Remainder = nokRemainder;

            return invoice;
        }

        /// <summary>
        /// Reclassifies rows only in open-only exports, where [PostPost] rows can be payments or
        /// fees. Normal invoice exports return the base type unchanged.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            var type = base.GetVoucherType(reader, invoice);
            if (!_exportOpenOnly)
                return type;

            if (!string.IsNullOrEmpty(invoice.Text))
            {
                string number;
                string reference;
                // When the text is recognised as interest and fees, the invoice number and
                // synchronisation reference parsed from it replace the row's values before the row
                // is treated as a charge.
                if (Galsarix.Ics.Library.Translation.LocalizationUtilities.IsInterestAndFees(invoice.Text, out number, out reference))
                {
                    invoice.InvoiceNumber = number;
                    invoice.SynchronizationReference = reference;
                    return VoucherType.Charge;
                }

                // This is a hack for UniMicro Test
                if (invoice.Text.StartsWith("Renter/purregebyr"))
                    return VoucherType.Charge;

                // The payment prefixes are compared ignoring case, so "ocr 1234" also counts as a
                // payment.
                if (invoice.Text.StartsWith("Innbetaling", StringComparison.InvariantCultureIgnoreCase)
                    || invoice.Text.StartsWith("Betaling", StringComparison.InvariantCultureIgnoreCase)
                    || invoice.Text.StartsWith("OCR", StringComparison.InvariantCultureIgnoreCase)
                    || invoice.Text.StartsWith("Bank", StringComparison.InvariantCultureIgnoreCase))
                    return VoucherType.Payment;
            }

            return type;
        }

        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // The flag is stored before branching, so GetInvoice and GetVoucherType see the mode
            // of the command built last.
            _exportOpenOnly = exportOpenOnly;
            if (exportOpenOnly)
                return CreateSelectOpenEntriesCommand(connection, transaction, range);

            if (range == null)
                throw new ArgumentNullException("range");

            var sql = "SELECT ";

            // The CASE takes the invoice's dimension value and falls back to the customer's value
            // when the invoice has 0. For example, with ID 3 it uses i.dim3, or c.dim3 when i.dim3
            // = 0.
            if (_currentYear.HasValue && _departmentDimensionId.HasValue)
                sql += @"CASE WHEN i.dim" + _departmentDimensionId + " = 0 THEN c.dim" + _departmentDimensionId + " ELSE i.dim" + _departmentDimensionId + @" END DepartmentCode, dep.Navn Department, ";
            if (_currentYear.HasValue && _projectDimensionId.HasValue)
                sql += @"CASE WHEN i.dim" + _projectDimensionId + " = 0 THEN c.dim" + _projectDimensionId + " ELSE i.dim" + _projectDimensionId + @" END ProjectCode, proj.Navn Project, ";

            // Add NoMonitoring criteria
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";

            // Type criteria
            sql += "CASE WHEN (NOT (Type IS NULL OR Type = 0))";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                sql += " OR (" + Settings.CashInvoiceCriteria + ")";
            sql += " THEN 1 ELSE 0 END CashInvoice, ";

            // Each address field prefers the value on the invoice and falls back to the customer's
            // linked name and address records. A postal code made only of zeros counts as empty.
            // Currency net and VAT split ValutaSum in the same ratio as Moms and Nettosum split
            // TotalSum. For example, Moms 25, TotalSum 125 and ValutaSum 12.5 give
            // CurrencyVatAmount 2.5.
            sql +=
            @"
[Fakturanr] InvoiceNumber,
[Kundenr] CustomerNumber,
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
[Fritekst] Text,
[KIDnr] KID,
[Moms] VatAmount,
[Nettosum] NetAmount, 
(CASE WHEN [TotalSum] <> 0 THEN ([Moms] * [ValutaSum]) / [TotalSum] ELSE 0 END) CurrencyVatAmount,
(CASE WHEN [TotalSum] <> 0 THEN ([Nettosum] * [ValutaSum]) / [TotalSum] ELSE 0 END) CurrencyNetAmount,
[Selgernr1] SalesPerson,
[ValutaSum] CurrencyAmount,
[TotalSum] Amount, 
i.[ValutaKode] CurrencyCode,
(CASE WHEN ISNULL(c.[EmailAdr],'') <> '' THEN c.[EmailAdr] ELSE em.mailadr END) Email,
c.[MVANr] OrganisationNumber
  FROM [{0}].[FAKTURA] i
  LEFT OUTER JOIN [{0}].[DEBITOR] c ON c.KontoNr = i.Kundenr
  LEFT OUTER JOIN [{0}].[c_name] nm ON nm.id = c.nameid
  LEFT OUTER JOIN [{0}].[c_address] a ON a.namelink = c.nameid and (a.mail = 1 or a.mail = -1)
  LEFT OUTER JOIN [{0}].[c_email] em oN em.namelink = c.nameid and (em.standard = 1 or em.standard = -1) ";

            // The dimension joins are formatted at once with the per-year database name. The main
            // tables keep the {0} placeholder, which is filled with ObjectOwner at the end.
            if (_currentYear.HasValue && _departmentDimensionId.HasValue)
                sql += string.Format(@"LEFT OUTER JOIN [{0}_{1}].[{2}].[Dimensjon] dep ON dep.DimType = " + _departmentDimensionId.Value + @" AND dep.DimTall = (CASE WHEN i.dim" + _departmentDimensionId + " = 0 THEN c.dim" + _departmentDimensionId + " ELSE i.dim" + _departmentDimensionId + @" END) ", connection.Database, _currentYear.Value, Settings.ObjectOwner);
            if (_currentYear.HasValue && _projectDimensionId.HasValue)
                sql += string.Format(@"LEFT OUTER JOIN [{0}_{1}].[{2}].[Dimensjon] proj ON proj.DimType = " + _projectDimensionId.Value + @" AND proj.DimTall = (CASE WHEN i.dim" + _projectDimensionId + " = 0 THEN c.dim" + _projectDimensionId + " ELSE i.dim" + _projectDimensionId + @" END) ", connection.Database, _currentYear.Value, Settings.ObjectOwner);

            // "1 = 1" lets every following filter be appended with a leading "and".
            sql += "where 1 = 1";

            if (range.From.HasValue) sql += String.Format(" and Fakturanr >= {0}", range.From.Value);
            if (range.To.HasValue) sql += (String.Format(" and Fakturanr <= {0}", range.To.Value));

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " and (" + Settings.SqlFilter + ") ";

            // The start date is written as yyyy/MM/dd with the invariant culture, so the literal
            // does not depend on the machine's culture.
            if (this.Settings.StartDate.HasValue)
                sql += string.Format(" AND [Fakturadato] >= '{0}'", this.Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            
            // Rows are limited to invoices dated in the year being fetched, which matches the year
            // whose dimension tables were joined.
            if (_currentYear.HasValue)
                sql += " AND YEAR([FakturaDato]) = " + _currentYear.Value;

            sql += " ORDER BY Fakturanr";
            // {0} is replaced with ObjectOwner here, after all fragments have been appended.
            sql = String.Format(sql, Settings.ObjectOwner);
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Builds the open-entry query from [PostPost] rows that still have a non-zero rest, joined
        /// to [Faktura] for the invoice details when one exists. The INNER JOIN to DEBITOR drops
        /// entries whose account has no matching customer.
        /// </summary>
        IDbCommand CreateSelectOpenEntriesCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (range == null)
                throw new ArgumentNullException("range");

            var sql = "SELECT ";

            if (_currentYear.HasValue && _departmentDimensionId.HasValue)
                sql += @"CASE WHEN i.dim" + _departmentDimensionId + " = 0 THEN c.dim" + _departmentDimensionId + " ELSE i.dim" + _departmentDimensionId + @" END DepartmentCode, dep.Navn Department, ";
            if (_currentYear.HasValue && _projectDimensionId.HasValue)
                sql += @"CASE WHEN i.dim" + _projectDimensionId + " = 0 THEN c.dim" + _projectDimensionId + " ELSE i.dim" + _projectDimensionId + @" END ProjectCode, proj.Navn Project, ";

            // Add NoMonitoring criteria
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";

            // Type criteria
            sql += "CASE WHEN (NOT (Type IS NULL OR Type = 0))";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                sql += " OR (" + Settings.CashInvoiceCriteria + ")";
            sql += " THEN 1 ELSE 0 END CashInvoice, ";

            // Fakturanr 0 becomes a NULL invoice number. Amount prefers the currency amount when
            // it is non-zero. Remainder is taken from rest only when Valutatype is blank.
            // Otherwise it is NULL, and it is filled later by GetInvoice or by the matching in
            // FetchInvoiceRanges.
            sql +=
@"
p.[bilagsnr] VoucherNumber,
(CASE WHEN p.[Fakturanr] <> 0 then p.[Fakturanr] ELSE NULL END) InvoiceNumber,
p.[Kontonr] CustomerNumber,
(CASE WHEN ISNULL(i.[Kundenavn],'') <> '' THEN i.[Kundenavn] ELSE nm.Name END) Name,
(CASE WHEN ISNULL(i.[Adresse],'') <> '' THEN i.[Adresse] ELSE a.Address END) Address1,
(CASE WHEN ISNULL(i.[Adresse2],'') <> '' THEN i.[Adresse2] ELSE a.Address2 END) Address2,
(CASE WHEN REPLACE(ISNULL(i.[Postnr],''),'0','') <> '' THEN i.[Postnr] ELSE a.Postal_code END) ZipCode,
(CASE WHEN ISNULL(i.[Poststed],'') <> '' THEN i.[Poststed] ELSE a.City END) City,
(CASE WHEN ISNULL(i.[Landkode],'') <> '' THEN i.[Landkode] ELSE a.Country_Code END) CountryCode,
p.[Dato] InvoiceDate,
p.[Forfall] DueDate,
i.[Leveringsdato] DeliveryDate,
i.[Deres_Ref] Reference,
p.[tekst] Text,
i.[KIDnr] KID,
i.[Selgernr1] SalesPerson,
i.[ValutaSum] CurrencyAmount,
CASE WHEN p.Valutabelop <> 0 THEN p.Valutabelop ELSE p.tsum END Amount, 
(CASE WHEN ISNULL(Valutatype,'') = '' THEN rest ELSE NULL END) AS Remainder, p.[Valutatype] CurrencyCode,
(CASE WHEN ISNULL(c.[EmailAdr],'') <> '' THEN c.[EmailAdr] ELSE em.mailadr END) Email,
c.[MVANr] OrganisationNumber
  FROM [{0}].[PostPost] p
  INNER JOIN [{0}].[DEBITOR] c ON c.KontoNr = p.[Kontonr]
  LEFT OUTER JOIN [{0}].[Faktura] i ON i.[Fakturanr] = p.[Fakturanr] AND i.[Kundenr] = p.[Kontonr]
  LEFT OUTER JOIN [{0}].[c_name] nm ON nm.id = c.nameid
  LEFT OUTER JOIN [{0}].[c_address] a ON a.namelink = c.nameid and (a.mail = 1 or a.mail = -1)
  LEFT OUTER JOIN [{0}].[c_email] em oN em.namelink = c.nameid and (em.standard = 1 or em.standard = -1) ";

            if (_currentYear.HasValue && _departmentDimensionId.HasValue)
                sql += string.Format(@"LEFT OUTER JOIN [{0}_{1}].[{2}].[Dimensjon] dep ON dep.DimType = " + _departmentDimensionId.Value + @" AND dep.DimTall = (CASE WHEN i.dim" + _departmentDimensionId + " = 0 THEN c.dim" + _departmentDimensionId + " ELSE i.dim" + _departmentDimensionId + @" END) ", connection.Database, _currentYear.Value, Settings.ObjectOwner);
            if (_currentYear.HasValue && _projectDimensionId.HasValue)
                sql += string.Format(@"LEFT OUTER JOIN [{0}_{1}].[{2}].[Dimensjon] proj ON proj.DimType = " + _projectDimensionId.Value + @" AND proj.DimTall = (CASE WHEN i.dim" + _projectDimensionId + " = 0 THEN c.dim" + _projectDimensionId + " ELSE i.dim" + _projectDimensionId + @" END) ", connection.Database, _currentYear.Value, Settings.ObjectOwner);

            // Entries with a rest of zero are settled and are excluded.
            sql += "where rest <> 0";

            if (range.From.HasValue) sql += String.Format(" and p.[Fakturanr] >= {0}", range.From.Value);
            if (range.To.HasValue) sql += (String.Format(" and p.[Fakturanr] <= {0}", range.To.Value));

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " and (" + Settings.SqlFilter + ") ";

            if (this.Settings.StartDate.HasValue)
                sql += string.Format(" AND [Fakturadato] >= '{0}'", this.Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));

            // Open entries are filtered by their transaction year rather than by invoice date.
            if (_currentYear.HasValue)
                sql += " AND p.transyear = " + _currentYear.Value;

            sql += " ORDER BY p.[Fakturanr]";
            sql = String.Format(sql, Settings.ObjectOwner);
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Returns null when line fetching is turned off. Otherwise it builds one query for the
        /// lines of all given invoices, ordered by invoice and line ID.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (!Settings.GetInvoiceLines)
                return null;

            // For currency lines, net is backed out of the VAT-inclusive ValutaLSum. For example,
            // ValutaLSum 125 at Momsprosent 25 gives net 125/1.25 = 100 and VAT 25.
            var sql = 
               string.Format(@"SELECT
                        l.Fakturanr InvoiceNumber, 
                        l.Varetekst Text, 
                        l.Varenr ProductNumber,
                        l.Enhet UnitCode,
                        l.Kontonr SalesAccount, 
                        (CASE WHEN ISNULL(l.ValutaKode,'') = '' THEN l.Netto ELSE (l.ValutaLSum/(1+l.Momsprosent/100)) END) NetAmount, 
                        (CASE WHEN ISNULL(l.ValutaKode,'') = '' THEN l.Mva ELSE (l.ValutaLSum-(l.ValutaLSum/(1+l.Momsprosent/100))) END) VatAmount, 
                        (CASE WHEN ISNULL(l.ValutaKode,'') = '' THEN l.LSum ELSE l.ValutaLSum END) Amount,
                        l.Antall Quantity 
                        FROM [{0}].[{1}].[VARELNFAKT] l", connection.Database, Settings.ObjectOwner);

            // Lines with invoice number 0 or account 0 are excluded. The IN list is built from
            // each invoice's Number.
            sql += string.Format(" WHERE l.FAKTURANR > 0 AND l.Kontonr > 0 AND l.FAKTURANR IN ({0})", string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()));

            sql += " ORDER BY l.FAKTURANR, l.ID";
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// After the base loads the lines, a rounding line is added to each invoice whose line net
        /// does not add up to the invoice net. Invoices without lines or without NetAmount are left
        /// as they are.
        /// </summary>
        protected override void FetchInvoiceLinesForInvoices(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            base.FetchInvoiceLinesForInvoices(connection, transaction, invoices);
            foreach (var invoice in invoices)
            {
                // In UniMicro it is not certain that total net is equal to invoice net. In UI they will
                // often "round by net", which means VAT is distributed randomly. In order to ensure that the invoices
                // are in balance, we must add a potential rounding difference.
                if (invoice.Lines != null && invoice.Lines.Any())
                {
                    if (invoice.NetAmount.HasValue)
                    {
                        // For example, invoice net 100.00 and line nets 60.00 + 39.99 give a
                        // difference of 0.01.
                        var roundingSum = invoice.Lines.Sum(l => l.NetAmount.GetValueOrDefault());
                        var roundingDifference = invoice.NetAmount.Value - roundingSum;
                        if (roundingDifference != 0m)
                        {
                            // Differences under 1 in absolute value become a VatOnlyDifference
                            // line. Its Amount and VAT are the invoice totals minus the sums of
                            // the existing lines, which are computed before the new line is
                            // appended. Larger differences stop the fetch with an exception.
                            if (Math.Abs(roundingDifference) < 1m)
                                invoice.Lines = invoice.Lines.Concat(new[]
                                    {
                                        new InvoiceLine
                                        {
                                            Text = Translations.Rounding,
                                            NetAmount = roundingDifference,
                                            Amount = invoice.Amount - invoice.Lines.Sum(l => l.Amount.GetValueOrDefault()),
                                            VatAmount = invoice.VatAmount.GetValueOrDefault() - invoice.Lines.Sum(l => l.VatAmount.GetValueOrDefault()),
                                            InvoiceLineType = InvoiceLineType.VatOnlyDifference
                                        }
                                    }).ToArray();
                            else
                                throw new Exception(invoice + " has net difference " + roundingDifference.ToAmountString() + " (invoice net " + invoice.NetAmount.ToAmountString() + ", lines net " + roundingSum.ToAmountString());
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// This source always reports true.
        /// </summary>
        protected override bool AddCorrectionToTotals
        {
            get { return true; }
        }

        /// <summary>
        /// Payments are fetched year by year and streamed. A year is skipped only when it is
        /// earlier than the StartDate year. With no StartDate, the default date's year is 1, so
        /// every year is included.
        /// </summary>
        public override IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            // Fetch payments per year (including total amounts per account if total is specified)
            foreach (var year in GetTransactionYears().Where(y => y >= Settings.StartDate.GetValueOrDefault().Year))
            {
                // _currentYear is set before the base fetch is enumerated, because
                // CreateSelectPaymentsCommand puts it into table names and the WHERE clause. It
                // stays set after the loop ends.
                _currentYear = year;

                foreach (var payment in base.FetchPaymentRanges(ranges))
                    yield return payment;
            }
        }

        /// <summary>
        /// Opens its own connection and transaction for the year list. The commit runs only after
        /// the caller has enumerated every year.
        /// </summary>
        protected IEnumerable<int> GetTransactionYears()
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                using (var transaction = BeginTransaction(connection))
                {
                    foreach (var y in GetTransactionYears(connection, transaction))
                        yield return y;
                    CommitTransaction(transaction);
                }
            }
        }

        /// <summary>
        /// Yields distinct transyear values from [PostPost] in ascending order while the reader
        /// stays open, so callers must finish or materialise the sequence before running other
        /// commands on the connection.
        /// </summary>
        private IEnumerable<int> GetTransactionYears(IDbConnection connection, IDbTransaction transaction)
        {
            var yearCommand = connection.CreateCommand();
            yearCommand.Transaction = transaction;
            yearCommand.CommandText = string.Format("SELECT DISTINCT transyear AS Year FROM [{0}].[{1}].[PostPost] ORDER BY transyear", connection.Database, Settings.ObjectOwner);
            using (var yearReader = yearCommand.ExecuteReader())
            {
                while (yearReader.Read())
                    yield return ReadInt(yearReader, "Year");
            }
        }
        
        /// <summary>
        /// Builds the payment query for _currentYear. Format items are {0} for the database, {1}
        /// for ObjectOwner and {2} for the year, which selects both the per-year [Trans] database
        /// and the transyear filter.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var sql = "select ";
            sql += "CASE WHEN (NOT (i.Type IS NULL OR i.Type = 0))";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                sql += " OR (" + Settings.CashInvoiceCriteria + ")";
            sql += " THEN 1 ELSE 0 END CashInvoice, ";
            // The sign of tsum is flipped for Amount, so for example a ledger value of -500 is
            // reported as a payment of 500. The [Trans] join keeps only transactions with a blank
            // SupplierInvNo and a positive Fakturanr.
            sql +=
            @"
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
                    c.[EmailAdr] Email
                    from [{0}].[{1}].[PostPost] AS p
                    inner join [{0}_{2}].[{1}].[Trans] AS t ON t.id = p.transid AND LEN(ISNULL(t.SupplierInvNo,'')) = 0 AND t.Fakturanr > 0
                    LEFT OUTER JOIN [{0}].[{1}].[FAKTURA] i ON i.[Fakturanr] = p.[FakturaNr]
                    LEFT OUTER JOIN [{0}].[{1}].[DEBITOR] c ON c.KontoNr = p.Kontonr
                    WHERE p.transyear = {2}
                    ";
            // The range is applied to p.id, which is also returned as PaymentNumber, not to the
            // invoice number.
            if (range.From.HasValue) sql += " and p.id >= " + range.From.Value;
            if (range.To.HasValue) sql += " and p.id <= " + range.To.Value;

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                sql += " and (" + Settings.SqlFilter + ") ";

            // Optional start date
            if (this.Settings.StartDate.HasValue)
                sql += " and p.Dato >= '" + this.Settings.StartDate.Value.ToString("yyyy-MM-dd") + "'"; // These are dates in UniMicro

            sql += " Order By p.id";
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            // SqlFilter and CashInvoiceCriteria are part of this format string too, so any braces
            // in them would be read as format items.
            command.CommandText = String.Format(sql, connection.Database, Settings.ObjectOwner, _currentYear);
            return command;
        }

    }
}
