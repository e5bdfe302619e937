/*
 * Builds the invoice SELECT commands and per-row adjustments for several invoice sources, each as
 * a subclass of a shared SQL or ordinal-reader base class or as a command extender. Every query
 * aliases its source columns to common names such as InvoiceNumber, CustomerNumber, Amount and
 * DueDate. The GetInvoice overrides first take the invoice produced by the base class and then
 * correct fields from extra columns. Most queries add the same optional filters: a free-form
 * SqlFilter wrapped in parentheses, an inclusive invoice-number range and a minimum invoice date
 * from StartDate.
 */
using System;
using System.Data;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using FirebirdSql.Data.FirebirdClient;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Galsarix.Ics.Client.Sql;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Reads invoices from a Firebird database and can take the debtor name and address from the
    /// invoice's own multi-line address text instead of the customer record.
    /// </summary>
    public class NextsysFlexiImplementation : SqlImplementationBase<NextsysFlexiSettings>
    {
        /// <summary>
        /// Parses the lines after the first one of the invoice address text into structured address
        /// fields.
        /// </summary>
        readonly AddressExtractor _addressExtractor;

        public NextsysFlexiImplementation(NextsysFlexiSettings settings, AddressExtractor addressExtractor)
            : base(settings)
        {
            _addressExtractor = addressExtractor;
        }

        /// <summary>
        /// The Address column is the FAKTURA TIL text. If it splits into more than one non-empty
        /// line, the first line replaces the debtor name and the rest goes to the extractor. For
        /// example "Name", "Street 1", "1234 Town" gives the name "Name" and an address parsed from
        /// the last two lines. One line or an empty value leaves the base result unchanged. Only
        /// the exact Environment.NewLine sequence counts as a line break.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);
            var address = ReadString(reader, "Address");
            if (!string.IsNullOrEmpty(address))
            {
                var splitted = address.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                if (splitted.Length > 1)
                {
                    invoice.Debtor.Name = splitted.First();
                    invoice.Debtor.Address = _addressExtractor.Extract(string.Join(Environment.NewLine, splitted.Skip(1))).AsWcfAddress();
                }
            }

            return invoice;
        }

        /// <summary>
        /// The Remainder column is selected only for open-only exports, together with the RESTBELOP
        /// &lt;&gt; 0 filter. CashInvoice becomes 1 only when KONTANTGIRO is 'T'. Name is first and
        /// last name joined by a space and trimmed, so two nulls give an empty string. Rows flagged
        /// 'T' in ANNULERT or TAP, and rows without GIRONR, are excluded.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // The range is required because its From and To bounds are read below.
            if (range == null) throw new ArgumentNullException("range");

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var invoiceWhere = "SELECT i.GIRONR InvoiceNumber, i.PID CustomerNumber, i.DATO InvoiceDate, i.BELOP Amount, " +
                (exportOpenOnly ? "i.RESTBELOP Remainder, " : null) + "CASE WHEN i.KONTANTGIRO = 'T' THEN 1 ELSE 0 END AS CashInvoice, i.FORFALLSDATO DueDate, i.TIL Address, TRIM(COALESCE(c.FORNAVN,'') || ' ' || COALESCE(c.ETTERNAVN,'')) AS Name, c.ADRESSE Address1, c.POSTNR ZipCode, c.KOMMUNE City, c.EPOST Email, c.TLF PrivatePhone, c.TLFARB Phone, c.MOBTLF CellPhone " +
                "FROM FAKTURA i INNER JOIN PASIENT c ON c.PID = i.PID " +
                "WHERE (i.ANNULERT IS NULL OR i.ANNULERT <> 'T') AND (i.TAP IS NULL OR i.TAP <> 'T') AND i.GIRONR IS NOT NULL ";

            // The filter is parenthesised so an OR inside it cannot escape the preceding AND
            // conditions.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                invoiceWhere += " AND (" + Settings.SqlFilter + ") ";
            }
            // Both bounds are inclusive and are appended as bare numbers.
            if (range.From != null)
                invoiceWhere += " AND i.GIRONR >= " + range.From.Value;
            if (range.To != null)
                invoiceWhere += " AND i.GIRONR <= " + range.To.Value;
            if (exportOpenOnly) invoiceWhere += " AND i.RESTBELOP <> 0";
            
            // ClinicId and UserId restrict the query to a single clinic or user only when they are
            // set.
            if (Settings.ClinicId != null) invoiceWhere += " AND i.KLINIKKID = " + Settings.ClinicId.Value;
            if (Settings.UserId != null) invoiceWhere += " AND i.UID = " + Settings.UserId.Value;
            // The invariant culture keeps the slash separators and digits fixed whatever the
            // machine's culture is.
            if (Settings.StartDate != null)
                invoiceWhere += string.Format(" AND i.DATO >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            invoiceWhere += " ORDER BY i.GIRONR";

            command.CommandText = invoiceWhere;

            return command;
        }

        /// <summary>
        /// Opens a Firebird client connection from the configured connection string.
        /// </summary>
        protected override IDbConnection CreateConnection()
        {
            return new FbConnection(Settings.ConnectionString);
        }

        /// <summary>
        /// Returns null instead of calling the base query when no database query is configured.
        /// </summary>
        protected override IEnumerable<Database> FetchDatabases(IDbConnection connection, string databaseQuery)
        {
            if (string.IsNullOrEmpty(databaseQuery)) return null;
            return base.FetchDatabases(connection, databaseQuery);
        }
    }
    /// <summary>
    /// Replaces the invoice fetch command with a query on the avicutrans34 table, using its
    /// settings object. It ignores the original command and the open-only flag.
    /// </summary>
    public class AlteDexExtender : IFetchInvoiceCommandExtender
    {
        public AgressoSettings Settings { get; private set; }

        public AlteDexExtender(AgressoSettings settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            Settings = settings;
        }

        /// <summary>
        /// WHERE 1=1 lets every optional filter start with AND. For example, a MaximumRows of 500
        /// gives "SELECT TOP 500 firma ...". The range bounds are inclusive and the result is
        /// ordered by invoice number.
        /// </summary>
        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand original, bool exportOpenOnly, Range range)
        {
            if (connection == null) throw new ArgumentNullException("connection");

            var selectInvoicesSql = @"SELECT ";
            if (Settings.MaximumRows.HasValue)
                selectInvoicesSql += "TOP " + Settings.MaximumRows.Value + " ";
            selectInvoicesSql += @"firma CompanyNumber, 
levnr CustomerNumber, 
lev_navn Name, 
land CountryCode, 
språk LanguageCode, 
addresse Address1,
postnr ZipCode, 
sted City, 
faktura InvoiceNumber, 
faktura_Dato InvoiceDate, 
forfalls_dato DueDate, 
faktura_beløp Amount, 
prosjekt ProjectCode
FROM avicutrans34 WHERE 1=1";

            if (range.From.HasValue) selectInvoicesSql += " AND faktura >= " + range.From.Value;
            if (range.To.HasValue) selectInvoicesSql += " AND faktura <= " + range.To.Value;
            if (Settings.StartDate.HasValue)
                selectInvoicesSql += " AND faktura_dato >= '" + Settings.StartDate.Value.ToString("yyyy-MM-dd") + "'";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                selectInvoicesSql += " AND (" + Settings.SqlFilter + ")";
            }
            selectInvoicesSql += " ORDER BY faktura";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = selectInvoicesSql;

            return command;
        }
    }
    /// <summary>
    /// Reads invoices by column position rather than by alias, so the ordinals used here must match
    /// the column order of the select built below.
    /// </summary>
    public class NorrwinImplementation : TopspeedImplementationBase<NorrwinSettings>
    {
        /// <summary>
        /// Turns the multi-line delivery text into a structured address.
        /// </summary>
        readonly AddressExtractor _ex;

        public NorrwinImplementation(NorrwinSettings settings, AddressExtractor ex)
            : base(settings)
        {
            _ex = ex;
        }

        /// <summary>
        /// Ordinal 16 is FAKTURADATO and falls back to today when it is empty. Ordinal 17 is
        /// FORFALL. Totals gets one line holding only the rounding (ordinal 5, AVRUNDING) and one
        /// holding the net and VAT amounts. Any line whose HasAmounts is false is dropped.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var result = base.GetInvoice(reader, debtor, range);
            result.Date = ReadClarionDate(reader, 16).GetValueOrDefault(DateTime.Today);
            result.DateDue = ReadClarionDate(reader, 17);
            result.Totals = new[]
            {
                new TotalLine{ Rounding = ReadDecimal(reader,5) },
                new TotalLine { NetAmount = result.NetAmount, VatAmount = result.VatAmount }
            }.Where(t => t.HasAmounts()).ToArray();
            return result;
        }

        /// <summary>
        /// When the first address line is empty, the second line moves up so that Address1 is
        /// filled first.
        /// </summary>
        protected override Address GetAddress(IDataReader reader)
        {
            var address = base.GetAddress(reader);
            if (string.IsNullOrEmpty(address.Address1))
            {
                address.Address1 = address.Address2;
                address.Address2 = null;
            }
            return address;
        }

        /// <summary>
        /// Ordinals 12, 13 and 14 are LEV_ADR1, LEV_ADR2 and LEV_STED in the select. They are
        /// joined with newlines, a trailing one included, and parsed by the extractor.
        /// </summary>
        protected override Address GetDeliveryAddress(IDataReader reader)
        {
            var name = ReadString(reader, 12);
            var addr1 = ReadString(reader, 13);
            var addr2 = ReadString(reader, 14);
            var multiLine = name + Environment.NewLine + addr1 + Environment.NewLine + addr2 + Environment.NewLine;
            return _ex.Extract(multiLine).AsWcfAddress();
        }

        /// <summary>
        /// Open-only export throws instead of filtering. Invoice number 0 is excluded. The
        /// StartDate value returned by GetClarionDate is appended unquoted. This query has no ORDER
        /// BY and sets no transaction on the command.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");
            if (exportOpenOnly) throw new NotImplementedException("exportOpenOnly is not implemented");
            var command = connection.CreateCommand();

            var selectInvoicesSql = @"select f.DEBITORNR CustomerNumber, f.FAKTURANR InvoiceNumber, f.TOTAL Amount, f.MOMS VatAmount, f.SUM$ NetAmount, f.AVRUNDING Rounding, f.KUNDE Name, f.Adresse1 Address1, f.Adresse2 Address2, f.Adresse3 ZipCode, f.Adresse4 City, f.LEV_NAVN DeliveryName, f.LEV_ADR1 DeliveryAddress1, f.LEV_ADR2 DeliveryAddress2, f.LEV_STED DeliveryZipAndCity, f.LEV_DATO DeliveryDate, f.FAKTURADATO InvoiceDate, f.FORFALL DueDate, f.DERES_REF Reference, f.FAKTURATEKST Text, f.KID KID from b_kfil f where f.FAKTURANR <> 0";
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                selectInvoicesSql += " and (" + Settings.SqlFilter + ") ";
            }
            if (Settings.StartDate != null)
                selectInvoicesSql += " and f.FAKTURADATO >= " + GetClarionDate(Settings.StartDate.Value);

            if (range.From != null)
                selectInvoicesSql += " and f.FAKTURANR >= " + range.From.Value;
            if (range.To != null)
                selectInvoicesSql += " and f.FAKTURANR <= " + range.To.Value;
            command.CommandText = selectInvoicesSql;
            return command;
        }
    }
    /// <summary>
    /// Replaces the invoice fetch command, supplies a command that loads lines for a batch of
    /// invoices, and derives each line's VAT and gross amount from its sales account.
    /// </summary>
    public class TeltetorExtender : IFetchInvoiceCommandExtender, IFetchInvoiceLinesCommandExtender, IGetInvoiceLineExtender
    {
        /// <summary>
        /// Settings is copied from the implementation only in the constructor, so assigning
        /// Implementation later does not refresh it.
        /// </summary>
        public VismaBusinessImplementation Implementation { get; set; }
        public VismaBusinessSettings Settings { get; set; }

        public TeltetorExtender(VismaBusinessImplementation implementation)
        {
            Implementation = implementation;
            Settings = implementation.Settings;
        }

        /// <summary>
        /// The database name comes from the passed command's connection, not from the connection
        /// parameter. Open-only exports read the table named opCustTr. Other exports read CustTr
        /// filtered by the configured voucher types. The customer number prefers a non-empty order
        /// FactNo. Name and address come from the order when one is joined and from Actor
        /// otherwise. Each criteria setting becomes a 0/1 flag column.
        /// </summary>
        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand command, bool exportOpenOnly, Range range)
        {
            if (!string.IsNullOrEmpty(Settings.ProjectDimension))
                throw new NotSupportedException("ProjectDimension is not supported here");

            if (!string.IsNullOrEmpty(Settings.DepartmentDimension))
                throw new NotSupportedException("DepartmentDimension is not supported here");

            var selectInvoicesSql = @"SELECT ";
            if (Settings.MaximumRows != null)
                selectInvoicesSql += "TOP " + Settings.MaximumRows.Value + " ";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                selectInvoicesSql += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                selectInvoicesSql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                selectInvoicesSql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            selectInvoicesSql += "(CASE WHEN o.FactNo IS NOT NULL AND o.FactNo <> '' THEN o.FactNo ELSE CustTr.CustNo END) CustomerNumber, " +
                "CustTr.InvoNo InvoiceNumber, CustTr.VoNo VoucherNumber, ISNULL(o.YrRef,CustTr.Ref) Reference, CustTr.VoTp VoTp, CustTr.VoTp VoucherTypeCode, CustTr.Txt Text, " +
                "(CASE WHEN o.OrdNo IS NULL THEN Actor.Nm ELSE o.Nm END) Name, (CASE WHEN o.OrdNo IS NULL THEN Actor.Ad1 ELSE o.Ad1 END) Address1, (CASE WHEN o.OrdNo IS NULL THEN Actor.Ad2 ELSE o.Ad2 END) Address2, " +
                "(CASE WHEN o.OrdNo IS NULL THEN Actor.PNo ELSE o.PNo END) ZipCode, (CASE WHEN o.OrdNo IS NULL THEN Actor.PArea ELSE o.PArea END) City, " +
                "Ctry.ISO CountryCode, Cur.ISO CurrencyCode, " +
                "CustTr.VoDt InvoiceDate, CustTr.DueDt DueDate, CustTr.CurAm Amount, CustTr.Am Amount2, " +
                (exportOpenOnly ? "CustTr.RCurAm Remainder, " : "") +
                (exportOpenOnly ? "CustTr.RAm Remainder2, " : "") +
                "ISNULL(o.CID, CustTr.CID) KID, " +
                "Lang.Nm LanguageName, " +
                "emp.Nm SalesPerson, emp.EmpNo SalesPersonNumber " +
                string.Format(" from [{0}].[{1}].[{2}CustTr] CustTr inner join [{0}].[{1}].Actor on CustTr.CustNo = Actor.CustNo " +
                "left join [{0}].[{1}].Ctry Ctry on Ctry.CtryNo = Actor.Ctry " +
                "left join [{0}].[{1}].Lang Lang on Lang.LangNo = Actor.Lang " +
                "left join [{0}].[{1}].Cur Cur on Cur.CurNo = CustTr.Cur " +
                "left join [{0}].[{1}].Actor emp ON emp.EmpNo = CustTr.EmpNo AND emp.EmpNo <> 0 " +
                "left join [{0}].[{1}].Ord o ON o.OrdNo = CustTr.OrdNo " +
                "where 1=1", command.Connection.Database, Settings.ObjectOwner, exportOpenOnly ? "op" : string.Empty);

            // Open-only exports keep rows whose RAm is not zero. All other exports restrict
            // CustTr.VoTp to the configured voucher type list.
            if (exportOpenOnly)
            {
                selectInvoicesSql += " and CustTr.RAm <> 0";
            }
            else
                selectInvoicesSql += " and CustTr.VoTp in (" + Settings.VoucherTypes + ")";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                selectInvoicesSql += " and (" + Settings.SqlFilter + ") ";

            // The alphanumeric builder turns the range into a condition on the invoice-number
            // column, which is appended only when the builder returns something.
            var invoiceRange = new AlphaNumericSqlRangeFilterBuilder("CustTr.InvoNo").Get(range);

            if (invoiceRange != null)
                selectInvoicesSql += " and (" + invoiceRange + ")";
            // The start date is written as an unquoted yyyyMMdd number to compare with VoDt.
            if (Settings.StartDate != null)
                selectInvoicesSql += string.Format(" AND CustTr.VoDt >= {0}", Settings.StartDate.Value.ToString("yyyyMMdd"));
            selectInvoicesSql += " order by CustTr.InvoNo";
            command.CommandText = selectInvoicesSql;
            return command;
        }

        /// <summary>
        /// Returns null when line fetching is disabled. Otherwise it selects the order lines of
        /// every invoice in the batch by formatted number, doubling single quotes. For example 101
        /// and O'1 give IN ('101','O''1'). A null number joins as an empty entry. Lines are ordered
        /// by invoice and then by LnNo, so each invoice's lines arrive together in line order.
        /// </summary>
        public IDbCommand GetFetchInvoiceLinesCommand(IDbCommand original, Invoice[] invoiceBulk)
        {
            if (!Settings.GetInvoiceLines) 
                return null;
            var selectInvoiceLinesSql =
            string.Format(@"SELECT
                        o.InvoNo InvoiceNumber, 
                        l.Descr Text, 
                        l.InvoSF NetAmount,
                        l.ProdNo ProductNumber,
                        l.NoInvo Quantity,
                        l.DelDt Date,
                        l.ProdGr SalesAccount
                        FROM [{0}].[{1}].[OrdLn] l  
                        INNER JOIN [{0}].[{1}].[Ord] o ON o.OrdNo = l.OrdNo
                        ", original.Connection.Database, Settings.ObjectOwner);
            selectInvoiceLinesSql += string.Format("WHERE o.InvoNo IN ('{0}')", string.Join("','", invoiceBulk.Select(i => i.NumberFormatted == null ? null : i.NumberFormatted.Replace("'", "''")).ToArray()));
            selectInvoiceLinesSql += " ORDER BY o.InvoNo, l.LnNo ";

            // The new command shares the original command's connection and transaction.
            var command = original.Connection.CreateCommand();
            command.Transaction = original.Transaction;
            command.CommandText = selectInvoiceLinesSql;
            return command;
        }

        /// <summary>
        /// The sales account is converted with ToInt32. Account 0 with a net amount of 0 gets zero
        /// amounts. Accounts 3000 to 3099 get 25% VAT: net 200 gives VAT 50 and amount 250. Any
        /// other account below 3199, including 3100 to 3198 and 0 with a nonzero net amount, gets
        /// no VAT. Account 3199 and above throws.
        /// </summary>
        public InvoiceLine GetInvoiceLine(InvoiceLine invoiceLine, IDataReader reader)
        {
            var salesAccount = invoiceLine.SalesAccount.ToInt32();
            if (salesAccount == 0 && invoiceLine.NetAmount == 0m)
            {
                invoiceLine.VatAmount = 0m;
                invoiceLine.Amount = 0m;
            }
            else if (salesAccount >= 3000 && salesAccount < 3100)
            {
                //25% moms
                invoiceLine.VatAmount = invoiceLine.NetAmount * 0.25m;
                invoiceLine.Amount = invoiceLine.NetAmount + invoiceLine.VatAmount;
            }
            else if (salesAccount < 3199)
            {//0 moms
                invoiceLine.VatAmount = 0;
                invoiceLine.Amount = invoiceLine.NetAmount; 
            }
            else
            {
                throw new Exception("Unexpected sales account " + salesAccount + " for " + invoiceLine);
            }

            return invoiceLine;
        }

    }
    /// <summary>
    /// Reads invoices from a source whose payment terms, country codes and unrounded amounts need
    /// adjusting after the base mapping.
    /// </summary>
    public class OptimaImplementation : SqlImplementationBase<OptimaSettings>
    {
        /// <summary>
        /// Maps one-letter country codes to two-letter codes.
        /// </summary>
        readonly CountryCodes _countryCodes;

        public OptimaImplementation(OptimaSettings settings, CountryCodes countryCodes)
            : base(settings)
        {
            _countryCodes = countryCodes;
        }

        /// <summary>
        /// A positive PaymentDueDays overrides the due date with the invoice date plus that many
        /// days. For example 30 days after the invoice date. Zero or negative days keep the base
        /// due date.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range)
        {
            var invoice = base.GetInvoice(reader, debtor, range);

            var paymentDueDays = ReadInt(reader, "PaymentDueDays");
            if (paymentDueDays > 0)
                invoice.DateDue = invoice.Date.AddDays(paymentDueDays);

            //convert one letter country code to two letter.
            if (invoice.Debtor?.Address?.CountryCode?.Length == 1)
                invoice.Debtor.Address.CountryCode = _countryCodes.OneLetterToTwoLetters(invoice.Debtor.Address.CountryCode);


            //round amounts to zero decimals
            invoice.Amount = Round(invoice.Amount).GetValueOrDefault();
            // Net and VAT amounts stay null when null. A null total becomes 0 through
            // GetValueOrDefault above.
            invoice.NetAmount = Round(invoice.NetAmount);
            invoice.VatAmount = Round(invoice.VatAmount);
            return invoice;
        }

        /// <summary>
        /// Rounds to whole units with midpoints away from zero: 12.5 gives 13, -12.5 gives -13 and
        /// 12.49 gives 12.
        /// </summary>
        private static decimal? Round(decimal? amount)
        {
            if (amount == null) return null;
            return Math.Round(amount.Value, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Left joins keep invoices that lack a person, payment method or country, leaving those
        /// columns null. The criteria flags are appended after the fixed column list, each with a
        /// leading comma. Only document numbers above 0 are read. The open-only flag is not used,
        /// and there is no ORDER BY.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        { 
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            var selectInvoicesSql = "SELECT i.ID_CBOLLET SourceEntryId, i.NRDOC InvoiceNumber, i.DATADOC InvoiceDate, pm.PRIMO_INTERVALLO PaymentDueDays, i.NOTES Text, i.TOTIMP NetAmount, i.TOTIVATOT VatAmount, i.TOTDOC Amount, i.KID Kid, c.CODICE CustomerNumber, i.DESCR1 Name, i.DESCR2 Address1, i.INDIRI Address2, i.CAP ZipCode, i.LOCALITA City, ctry.DESCR Country, ctry.CODCEE CountryCode, c.TEL Phone, c.EMAIL Email, pm.ID_PAGAMENTI PaymentMethodCode, pm.DESCR PaymentMethod";
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
                selectInvoicesSql += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice";
            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
                selectInvoicesSql += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring";
            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
                selectInvoicesSql += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring";

            selectInvoicesSql += @" FROM [CBOLLET] i LEFT OUTER JOIN [PERSONE] c ON c.ID_PERSONE = i.ID_PERSONE LEFT OUTER JOIN [PAGAMENTI] pm ON pm.ID_PAGAMENTI = i.ID_PAGAMENTI LEFT OUTER JOIN [NAZIONI] ctry ON ctry.ID_NAZIONI = i.ID_NAZIONI WHERE i.NRDOC > 0 ";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
                selectInvoicesSql += " and (" + Settings.SqlFilter + ") ";
            if (range.From != null)
                selectInvoicesSql += " and i.NRDOC >= " + range.From.Value;
            if (range.To != null)
                selectInvoicesSql += " and i.NRDOC <= " + range.To.Value;
            if (Settings.StartDate != null)
                selectInvoicesSql += string.Format(" AND i.DATADOC >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            command.CommandText = selectInvoicesSql;
            return command;
        }
    }
    /// <summary>
    /// Reads invoices from a payment table joined to patients, qualified by the connection's
    /// database and the configured object owner.
    /// </summary>
    public class OpusImplementation : SqlImplementationBase<OpusSettings>
    {
        public OpusImplementation(OpusSettings settings)
            : base(settings)
        {
        }

        /// <summary>
        /// Open-only exports keep rows with Betalt = 0. Rows without a number are excluded. Range
        /// bounds are inclusive, and results are ordered by number.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null) throw new ArgumentNullException("range");
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            var selectInvoicesSql = "select f.NO InvoiceNumber, c.CustomerNo CustomerNumber, c.DisplayedName Name, c.Address1, c.Address2, c.PostalCode ZipCode, c.City, c.Home Phone, f.Dato InvoiceDate, f.Forfall DueDate, f.Bel Amount " +
                string.Format(" from [{0}].[{1}].Betaling f inner join [{0}].[{1}].Patient c on f.PID = c.ActorID Where f.No is not null ", connection.Database, Settings.ObjectOwner)
                ;
            if (exportOpenOnly)
                selectInvoicesSql += " and (f.Betalt=0)";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                selectInvoicesSql += " and (" + Settings.SqlFilter + ")";
            }
            if (range.From != null)
                selectInvoicesSql += " and f.No >= " + range.From.Value;
            if (range.To != null)
                selectInvoicesSql += " and f.No <= " + range.To.Value;
            if (Settings.StartDate != null)
                selectInvoicesSql += string.Format(" AND f.Dato >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            selectInvoicesSql += " order by f.NO";
            command.CommandText = selectInvoicesSql;
            return command;
        }
    }
}
