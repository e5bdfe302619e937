/*
 * Reads invoices, payments, general ledger vouchers and ledger postings from the SQL tables of an
 * accounting database by building SQL text from settings, and hands booking of transactions to an
 * API client. FetchInvoices picks one of three invoice queries: order copies from
 * CustomerOrderCopy, per-voucher rows from DebLTransaction (when open items are wanted or
 * UseTransactions is set), or general ledger vouchers from GLAccountTransaction. It picks through
 * CreateSelectInvoicesCommand and the _generalLedgerTransactionsMode flag. For open items,
 * ReadInvoices creates a dictionary that GetInvoice fills per ContraEntryChainNumber, and then
 * uses the groups to copy invoice numbers onto payments and to match remainders. Read-time
 * overrides tidy the results: zip codes, line VAT, small total differences, KID, printed PDFs and
 * voucher types.
 */
#region Using Directives

using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Api.VismaGlobal;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.ServiceContracts;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
using TotalLine = Galsarix.Ics.ServiceContracts.TotalLine;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using LedgerTransaction = Galsarix.Ics.ServiceContracts.LedgerTransaction;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

#endregion

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Each query is assembled as text. Settings values such as ObjectOwner, voucher type lists,
    /// SqlFilter and the criteria strings are placed into that text exactly as they are written, so
    /// they must already be valid SQL fragments.
    /// </summary>
    public class VismaGlobalImplementation : SqlImplementationBase<VismaGlobalSettings>
    {
        /// <summary>
        /// Used only by the API implementation created in BookTransactions.
        /// </summary>
        private readonly IErrorHandling _errorHandling;
        /// <summary>
        /// Non-null only while ReadInvoices runs with exportOpenOnly. GetInvoice appends each
        /// invoice with a nonzero ContraEntryChainNumber to the list under that number.
        /// ReadInvoices sets the field back to null when it finishes.
        /// </summary>
        private Dictionary<int, List<Invoice>> _invoicesByContraEntryChainNumber;
        /// <summary>
        /// These arrays are parsed once in the constructor. GetVoucherType tests them in this
        /// order: invoice types, then interest note types, then payment types. A number that
        /// appears in more than one list takes the first match.
        /// </summary>
        private readonly int[] _invoiceVoucherTypes;
        private readonly int[] _paymentVoucherTypes;
        private readonly int[] _interestNoteVoucherTypes;
        /// <summary>
        /// Set by FetchInvoices only around its second base fetch. CreateSelectInvoicesCommand
        /// reads it to switch to the general ledger query.
        /// </summary>
        private bool _generalLedgerTransactionsMode;

        public VismaGlobalImplementation(VismaGlobalSettings settings, IErrorHandling errorHandling)
            : base(settings)
        {
            _errorHandling = errorHandling;
            // The same setting strings are also placed directly into SQL IN (...) lists, so they
            // must parse here and also be valid SQL number lists.
            _invoiceVoucherTypes = ParseVoucherTypes(settings.InvoiceVoucherTypes);
            _paymentVoucherTypes = ParseVoucherTypes(settings.PaymentVoucherTypes);
            _interestNoteVoucherTypes = ParseVoucherTypes(settings.InterestNoteVoucherTypes);
        }

        public override void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
        {
            // Only the connection, credential and BookTransactions values are copied across.
            // Everything else about booking happens in the API implementation.
            var implementation = new VismaGlobalApiImplementation(new VismaGlobalApiSettings
            {
                Server = Settings.Server,
                ClientName = Settings.ClientName,
                BapiKey = Settings.BapiKey,
                Username = Settings.Username,
                Password = Settings.Password,
                BookTransactions = Settings.BookTransactions,
            },
                                                   _errorHandling);
            // Only the transactions are passed on.
            implementation.BookTransactions(transactions);
        }

        /// <summary>
        /// Builds the payment query over DebLTransaction. It keeps rows whose VoucherTypeNo is in
        /// PaymentVoucherTypes and that have a contra entry number, ordered by voucher number.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            // A null range is rejected before any SQL is built, because From and To are read
            // further down.
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            string amountExpression;
            if (Settings.DisableCurrencyHandling)
            {
                // The stored amount is negated, so a transaction stored as -500 reads back as an
                // Amount of 500.
                amountExpression = "-DebLTransaction.Amount";
            }
            else
            {
                // A foreign-currency row uses ExchangeAmount. Rows with CurrencyNo 0, code NOK or
                // a zero ExchangeAmount fall back to Amount. For example, with CurrencyNo 3, code
                // EUR, ExchangeAmount -100 and Amount -1100, the result is 100. The expression
                // refers to the cur alias, which is joined only when currency handling is on, the
                // same condition that selects this branch.
                amountExpression =
                    "-(CASE WHEN DebLTransaction.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND DebLTransaction.ExchangeAmount <> 0 THEN DebLTransaction.ExchangeAmount ELSE DebLTransaction.Amount END)";
            }

            string customerNumberExpression;
            if (Settings.UseCustomerInsteadOfChain)
            {
                customerNumberExpression = "DebLTransaction.CustomerNo";
            }
            //can be null if not in a chain
            else
            {
                // A chain number that is 0 or null gives the transaction's own CustomerNo. Any
                // other value groups the payment under the chain number of the customer joined as
                // c.
                customerNumberExpression = "(case when isnull(c.ChainNo, 0) = 0 then DebLTransaction.CustomerNo else c.ChainNo end)";
            }

            string commandText = "SELECT ";

            // TOP sits on the outer select, after the WHERE and ORDER BY, so at most MaximumRows
            // payments with the lowest voucher numbers are returned.
            if (Settings.MaximumRows.HasValue)
            {
                commandText += "TOP " + Settings.MaximumRows.Value + " ";
            }

            // The outer query selects from an aliased derived table. This lets the WHERE,
            // SqlFilter and ORDER BY below use the alias names PaymentNumber, InvoiceNumber and
            // PaymentDate.
            commandText += "*";

            commandText += " FROM (SELECT " + customerNumberExpression + @" CustomerNumber,
                    DebLTransaction.UniqueNo SourceEntryId,
                    DebLTransaction.VoucherNo PaymentNumber, 
                    DebLTransaction.ContraEntryNo InvoiceNumber, 
                    c.Name Name, ";

            // A disabled address line is left out of the select list completely, so the result has
            // no Address1 column rather than a null one.
            if (!Settings.DoNotUseAddress1)
            {
                commandText += "c.Address1 Address1, ";
            }

            if (!Settings.DoNotUseAddress2)
            {
                commandText += "c.Address2 Address2, ";
            }

            if (!Settings.DoNotUseAddress3)
            {
                commandText += "c.Address3 Address3, ";
            }

            // Spaces are removed from the phone number inside SQL, so "22 33 44 55" becomes
            // "22334455".
            commandText += @"c.PostCode ZipCode, 
                    c.PostOffice City, 
                    ctry.Name Country, 
                    ctry.Alfa2Code CountryCode,
                    c.CompanyNo OrganisationNumber,
                    c.CustomerGrpNo CustomerGroup,
                    replace(c.Telephone, ' ', '') Phone, 
                    DebLTransaction.VoucherDate PaymentDate, 
                           " + amountExpression + @" AS Amount, DebLTransaction.Kid KID,
                DebLTransaction.VoucherTypeNo, 
                DebLTransaction.VoucherTypeNo VoucherTypeCode, 
                DebLTransaction.Description Text, ";

            // The email expression refers to the a and rc aliases. Both are joined in the FROM
            // clause below, so it can only be used in queries that join them.
            commandText += GetEmailAddressColumn(Settings) + " Email, ";

            // With currency handling off, every row is labelled NOK. Otherwise a null currency
            // from the left join also falls back to NOK.
            commandText += Settings.DisableCurrencyHandling ? "'NOK' AS CurrencyCode " : "ISNULL(cur.CurrencyCode,'NOK') CurrencyCode ";

            // Every table is qualified with the connection's database and ObjectOwner. The country
            // comes from the invoice address when UseInvoiceAddress is set, and from the customer
            // otherwise. All joins are left outer joins, so a transaction with no customer still
            // appears, with null name and address.
            commandText += "FROM [" + connection.Database + "].[" + Settings.ObjectOwner + @"].[DebLTransaction] DebLTransaction
                    left outer join [" + connection.Database + "].[" + Settings.ObjectOwner + @"].[Customer] c ON c.CustomerNo = DebLTransaction.CustomerNo 
                    left outer join [" + connection.Database + "].[" + Settings.ObjectOwner + @"].[CustomerInvoiceAdresses] a ON a.InvoiceAdressNo = c.InvoiceAdressNo
                    left outer join [" + connection.Database + "].[" + Settings.ObjectOwner + @"].[Contact] rc ON c.ContactNoReminder = rc.ContactNo 
                    " + (Settings.DisableCurrencyHandling ? "" : "left outer join [" + connection.Database + "].[" + Settings.ObjectOwner + @"].[CurrencyTable] cur " +
                        "ON cur.CurrencyNo = DebLTransaction.CurrencyNo ") + @"
                    left outer join [" + connection.Database + "].[" + Settings.ObjectOwner + @"].[Country] ctry ON ctry.CountryNo = " +
                        (Settings.UseInvoiceAddress ? "a.InvoiceAdressCountryNo" : "c.CountryNo") + @" 
                    ) AS Invoice";

            // PaymentVoucherTypes is inserted as raw text. InvoiceNumber is the aliased
            // ContraEntryNo, so payments that are not tied to any contra entry are dropped here.
            commandText += " WHERE VoucherTypeNo IN (" + Settings.PaymentVoucherTypes + ") AND InvoiceNumber IS NOT NULL ";

            // SqlFilter is applied to the outer derived table, so it must use the alias names from
            // the inner select, not the table columns.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " AND (" + Settings.SqlFilter + ") ";
            }

            // Both range bounds are inclusive and compare against the payment's voucher number.
            if (range.From.HasValue)
            {
                commandText += " AND PaymentNumber >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                commandText += " AND PaymentNumber <= " + range.To.Value;
            }

            if (Settings.StartDate.HasValue)
            {
                // StringDateFormat is yyyyMMdd for this class. The date becomes an eight-digit
                // string literal compared with PaymentDate.
                commandText += string.Format(" AND PaymentDate >= '{0}'",
                                             Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture));
            }

            commandText += " ORDER BY PaymentNumber";

            // The command is tied to the caller's transaction and returned without being run.
            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Builds a chain of ISNULL fallbacks for the email column. UseInvoiceEmailAddress decides
        /// whether the invoice address email or the customer email is tried first.
        /// </summary>
        private static string GetEmailAddressColumn(VismaGlobalSettings settings)
        {
            string emailAddressExpression = settings.UseInvoiceEmailAddress
                ? "ISNULL(a.InvoiceAdressEmail, c.EmailAddress)"
                : "ISNULL(c.EmailAddress, a.InvoiceAdressEmail)";

            // When this flag is set, the reminder contact's address is put in front. For example,
            // with both flags set the result is ISNULL(rc.EmailAddress,
            // ISNULL(a.InvoiceAdressEmail, c.EmailAddress)).
            if (settings.PreferReminderEmailAddress)
            {
                emailAddressExpression = settings.PreferReminderEmailAddress
                    ? "ISNULL(rc.EmailAddress, " + emailAddressExpression + ")"
                    : "ISNULL(" + emailAddressExpression + ", rc.EmailAddress)";
            }
            return emailAddressExpression;
        }

        /// <summary>
        /// Returns invoices from one of the two invoice sources. When GetLedgerTransactions is set,
        /// it adds general ledger vouchers from a second pass.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoices(Range range, bool exportOpenOnly)
        {
            List<IVoucher> vouchers;

            if (exportOpenOnly || Settings.UseTransactions)
            {
                // In open-item or transaction mode, results pass through Deduplicator with UseText
                // from settings. With exportOpenOnly, only vouchers whose Remainder differs from 0
                // are kept. ToList forces the first fetch to finish before the mode flag below is
                // changed.
                vouchers = new Deduplicator(base.FetchInvoices(range, exportOpenOnly))
                {
                    UseText = Settings.UseTextWhenDeduplicating
                }.Where(i => !exportOpenOnly || i.Remainder != 0).ToList();
            }
            else
            {
                vouchers = base.FetchInvoices(range, false).ToList();
            }

            // The general ledger pass is skipped for open-item exports, because
            // CreateSelectInvoicesCommand throws when the flag meets exportOpenOnly.
            if (Settings.GetLedgerTransactions && !exportOpenOnly)
            {
                // The flag stays set for the whole foreach, because the base fetch may build its
                // command lazily while it is being enumerated.
                _generalLedgerTransactionsMode = true;
                foreach (var voucher in base.FetchInvoices(range, false))
                {
                    // A general ledger voucher is added only if no voucher already in the list has
                    // the same NumberFormatted. This search runs over the whole list for each
                    // candidate, including general ledger vouchers added earlier in this loop.
                    if (vouchers.All(v => v.NumberFormatted != voucher.NumberFormatted))
                    {
                        vouchers.Add(voucher);
                    }
                }
                _generalLedgerTransactionsMode = false;
            }

            return vouchers;
        }

        /// <summary>
        /// Picks the query. The general ledger flag wins first, then the transaction query for open
        /// items or UseTransactions, and finally the order copy query.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            if (_generalLedgerTransactionsMode)
            {
                if (exportOpenOnly)
                {
                    throw new NotSupportedException("exportOpenOnly is not supported with _generalLedgerTransactionsMode");
                }
                return CreateSelectGeneralLedgerTransactionsCommand(connection, transaction, range);
            }
            if (exportOpenOnly || Settings.UseTransactions)
            {
                // Here exportOpenOnly is passed through, which changes the columns, joins and
                // chain filter of the transaction subquery.
                return CreateSelectInvoicesFromTransactionsCommand(connection, transaction, exportOpenOnly, range, Settings);
            }
            return CreateSelectInvoicesCommand(connection, transaction, range);
        }

        /// <summary>
        /// A zip code made up only of spaces and zeros is cleared. For example, "0000" and " 0 "
        /// become null, while "0150" is kept.
        /// </summary>
        protected override Address GetAddress(IDataReader reader)
        {
            var address = base.GetAddress(reader);
            if ((address?.ZipCode != null) && string.IsNullOrEmpty(address.ZipCode.Trim().Trim('0')))
            {
                address.ZipCode = null;
            }
            return address;
        }

        /// <summary>
        /// When a VAT percentage is present, VAT and gross amount are recalculated from the net
        /// amount. For example, net 100 at 25 percent gives VatAmount RoundTotal(25) and Amount
        /// 125.
        /// </summary>
        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var invoiceLine = base.GetInvoiceLine(reader);
            if (invoiceLine.VatPercentage.HasValue)
            {
                invoiceLine.VatAmount = RoundTotal(invoiceLine.NetAmount.GetValueOrDefault() * (invoiceLine.VatPercentage.Value / 100));
                invoiceLine.Amount = invoiceLine.VatAmount.GetValueOrDefault() + invoiceLine.NetAmount.GetValueOrDefault();
            }
            // Rows whose IsLine is 0 are the extra fee and duty rows from
            // CreateSelectInvoiceLinesQuery. These are dropped when HasAmounts is false. Real
            // order lines are kept even without amounts.
            if (!invoiceLine.HasAmounts() && (reader.ReadBoolean("IsLine") == false))
            {
                return null;
            }
            return invoiceLine;
        }

        /// <summary>
        /// Pushes small rounding differences between the invoice totals and its total lines onto
        /// one total line. The invoice is changed before it is yielded, one at a time.
        /// </summary>
        protected override IEnumerable<Invoice> FetchedInvoices(IEnumerable<Invoice> invoices, Range range, bool exportOpenOnly)
        {
            foreach (var invoice in base.FetchedInvoices(invoices, range, exportOpenOnly))
            {
                if (invoice.Totals != null && invoice.VatAmount.HasValue && invoice.NetAmount.HasValue)
                {
                    var totalLinesWithVat = invoice.Totals.Where(t => t.VatAmount.HasValue).ToArray();
                    TotalLine totalLineWithVatWithMaximalAmount;

                    // For example, invoice VAT 250.00 and line VAT 149.97 + 100.00 = 249.97 give a
                    // difference of 0.03. That 0.03 is added to the 149.97 line. A difference of
                    // zero, or of more than 0.1 either way, leaves the lines unchanged.
                    var vatDiff = invoice.VatAmount.Value - totalLinesWithVat.Sum(t => t.VatAmount.Value);
                    if (vatDiff != 0 && Math.Abs(vatDiff) <= 0.1m)
                    {
                        // With no VAT lines, the difference equals the whole invoice VAT. So this
                        // exception is reached only when that VAT is nonzero and at most 0.1 in
                        // size.
                        if (!totalLinesWithVat.Any())
                        {
                            throw new Exception(invoice + " has VAT " + invoice.VatAmount + " but not totals with VAT");
                        }
                        // The line is chosen by signed value, not by size. Between VAT amounts of
                        // -100 and -50, the -50 line is picked.
                        totalLineWithVatWithMaximalAmount = totalLinesWithVat.OrderByDescending(t => t.VatAmount.GetValueOrDefault()).First();
                        totalLineWithVatWithMaximalAmount.VatAmount += vatDiff;
                    }

                    // The same 0.1 tolerance and the same choice of line apply to net amounts.
                    // Here the line with the highest NetAmount is chosen.
                    var totalLinesWithNet = invoice.Totals.Where(t => t.NetAmount.HasValue).ToArray();

                    var netDiff = invoice.NetAmount.Value - totalLinesWithNet.Sum(t => t.NetAmount.Value);
                    if (netDiff != 0 && Math.Abs(netDiff) <= 0.1m)
                    {
                        if (!totalLinesWithNet.Any())
                        {
                            throw new Exception(invoice + " has NetAmount " + invoice.NetAmount + " but not totals with NetAmount");
                        }
                        // The variable is reused for the net line, even though its name refers to
                        // VAT.
                        totalLineWithVatWithMaximalAmount = totalLinesWithNet.OrderByDescending(t => t.NetAmount.GetValueOrDefault()).First();
                        totalLineWithVatWithMaximalAmount.NetAmount += netDiff;
                    }
                }

                yield return invoice;
            }
        }

        /// <summary>
        /// Returns null when GetInvoiceLines is off. Otherwise it wraps the text from
        /// CreateSelectInvoiceLinesQuery in a command on the caller's transaction.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction,
                                                                      Invoice[] invoices)
        {
            if (!Settings.GetInvoiceLines)
            {
                return null;
            }

            var commandText = CreateSelectInvoiceLinesQuery(invoices);

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Builds a union of real order lines and extra rows, marked IsLine 0, for environment
        /// duty, postage, invoice fee and handling charge. It is limited to the given invoice
        /// numbers.
        /// </summary>
        public string CreateSelectInvoiceLinesQuery(Invoice[] invoices)
        {
            // The environment duty rate is the high VAT rate for "NO" at the latest invoice date
            // in the batch, times 100 and formatted with two decimals. For example, a rate of 0.25
            // becomes "25.00", which is embedded as a literal.
            string vatExpression = (100 * VatRateMapping.GetVatRate(VatRate.High, invoices.Max(i => i.Date), "NO")).ToString("0.00", CultureInfo.InvariantCulture);
            var commandText =
                @"SELECT line.* FROM (
                            SELECT
                            l.OrderCopyNo, 
                            l.CommonInvoiceID,
                            l.InvoiceNo InvoiceNumber, 
                            l.Name Text, ";
            if (Settings.DisableCurrencyHandling)
            {
                commandText += " l.Amount NetAmount, ";
            }
            else
            {
                // Uses the same currency choice as the invoice header: ExchangeAmount for
                // foreign-currency lines with a nonzero exchange amount, otherwise Amount.
                commandText += " (CASE WHEN l.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND l.ExchangeAmount <> 0 THEN l.ExchangeAmount ELSE l.Amount END) NetAmount, ";
            }
            commandText += @"     l.VATPer VatPercentage,
                            l.ArticleNo ProductNumber,
                            1 IsLine,
                            Quantity,
                            BasicUnitText UnitCode,
                            GLSalesAccountNo SalesAccount
                            FROM [" + Settings.ObjectOwner + "].CustomerOrderLineCopy l ";

            if (!Settings.DisableCurrencyHandling)
            {
                commandText += "left join [" + Settings.ObjectOwner + "].CurrencyTable cur ON cur.CurrencyNo = l.CurrencyNo ";
            }
            // Each extra row takes its text from Translations, with single quotes doubled so the
            // text cannot end the SQL string literal.
            commandText += @"    UNION ALL SELECT 
                            l.OrderCopyNo, 
                            l.CommonInvoiceID,
                            l.InvoiceNo InvoiceNumber, 
                            '" +
                                Translations.EnvironmentDuty.Replace("'", "''") + @"' AS Text, 
                            l.EnvironmentDuty NetAmount, 
                            " + vatExpression + @" AS VatPercentage, 
                            NULL AS ProductNumber, 
                            0 IsLine, 
                            NULL AS Quantity, 
                            NULL AS UnitCode, 
                            NULL AS SalesAccount
                            FROM [" + Settings.ObjectOwner + @"].CustomerOrderLineCopy l

                            UNION ALL SELECT 
                            i.OrderCopyNo,
                            i.CommonInvoiceID,
                            i.InvoiceNo InvoiceNumber, 
                            '" + Translations.FreightCosts.Replace("'", "''") + @"' Text,
                            i.Postage NetAmount,
                            i.VATPer VatPercentage, 
                            NULL ProductNumber,
                            0 IsLine,  
                            NULL Quantity,
                            NULL UnitCode,
                            NULL SalesAccount
                            FROM [" + Settings.ObjectOwner + @"].CustomerOrderCopy i
                            UNION ALL SELECT 
                            i.OrderCopyNo,
                            i.CommonInvoiceID,
                            i.InvoiceNo InvoiceNumber, 
                            '" + Translations.InvoiceFee.Replace("'", "''") + @"' Text,
                            i.InvoiceFee NetAmount,
                            i.VATPer VatPercentage, 
                            NULL ProductNumber,
                            0 IsLine,
                            NULL Quantity,
                            NULL UnitCode,
                            NULL SalesAccount
                            FROM [" + Settings.ObjectOwner + @"].CustomerOrderCopy i
                            UNION ALL SELECT 
                            i.OrderCopyNo,
                            i.CommonInvoiceID,
                            i.InvoiceNo InvoiceNumber, 
                            '" + Translations.InvoiceFee.Replace("'", "''") + @"' Text,
                            i.HandlingCharge NetAmount,
                            i.VATPer VatPercentage, 
                            NULL ProductNumber,
                            0 IsLine,
                            NULL Quantity,
                            NULL UnitCode,
                            NULL SalesAccount
                            FROM [" + Settings.ObjectOwner + @"].CustomerOrderCopy i
                            ) AS line
                            WHERE 1 = 1";

            // Invoice numbers are quoted with single quotes doubled, and a null NumberFormatted
            // becomes an empty string. The InvoiceNumber > 0 check excludes rows with no invoice
            // number.
            commandText += " AND InvoiceNumber > 0 AND InvoiceNumber IN ('" + string.Join("','", invoices.Select(i => (i.NumberFormatted ?? "").Replace("'", "''")).ToArray()) + "')";

            return commandText;
        }

        /// <summary>
        /// Finds the invoice a line belongs to by using the OrderCopyNo and CommonInvoiceID that
        /// OnInvoiceRead stored as properties.
        /// </summary>
        protected override Invoice FindInvoiceByLine(IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
        {
            var orderCopyNo = invoiceLineReader.ReadString("OrderCopyNo");
            var commonInvoiceId = invoiceLineReader.ReadString("CommonInvoiceID");
            // Matching on either key can hit several invoices, for example when several order
            // copies share one CommonInvoiceID.
            ICollection<Invoice> matchedInvoices = invoices.Where(i =>
                (i.PropertiesDictionary["VismaGlobal.CustomerOrderCopy.OrderCopyNo"] == orderCopyNo) ||
                (i.PropertiesDictionary["VismaGlobal.CustomerOrderCopy.CommonInvoiceID"] == commonInvoiceId)
                ).ToCollection();
            // When the match is not exactly one, including when nothing matched, only invoices
            // with the same CommonInvoiceID are kept. A single survivor is returned, and anything
            // else throws and lists the matched invoices.
            if (matchedInvoices.Count != 1)
            {
                ICollection<Invoice> invoicesMatchedByCommonInvoiceId = matchedInvoices.Where(i =>
                (i.PropertiesDictionary["VismaGlobal.CustomerOrderCopy.CommonInvoiceID"] == commonInvoiceId)
                ).ToCollection();
                if (invoicesMatchedByCommonInvoiceId.Count == 1)
                {
                    return invoicesMatchedByCommonInvoiceId.Single();
                }
                throw new Exception("More than one invoice matched an invoice line with OrderCopyNo=" + orderCopyNo +
                                    " or CommonInvoiceID=" + commonInvoiceId + Environment.NewLine + string.Join(Environment.NewLine, matchedInvoices.Select(m => m.GetName())));
            }
            return matchedInvoices.Single();
        }

        /// <summary>
        /// Adds chain grouping, interest note and credit note references, and KID cleanup to the
        /// invoice the base class reads.
        /// </summary>
        protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
        {
            var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // The dictionary exists only for open-item reads. Those always come from the
            // transaction query, which supplies ContraEntryChainNumber.
            if (_invoicesByContraEntryChainNumber != null)
            {
                var contraEntryChainNumber = reader.ReadInt("ContraEntryChainNumber");
                // A chain number of 0 means no chain, so that voucher is not grouped.
                if (contraEntryChainNumber != 0)
                {
                    List<Invoice> invoices;
                    if (!_invoicesByContraEntryChainNumber.TryGetValue(contraEntryChainNumber, out invoices))
                    {
                        _invoicesByContraEntryChainNumber.Add(contraEntryChainNumber, invoices = new List<Invoice>());
                    }
                    invoices.Add(invoice);
                }
            }

            if (invoice.VoucherType == VoucherType.InterestNote)
            {
                string invoiceNumber;
                string interestUniqueId;
                // When the text parses as interest and fees, the invoice number and
                // synchronisation reference come from the text. Otherwise the contra entry number
                // is used.
                if (invoice.Text.IsInterestAndFees(out invoiceNumber, out interestUniqueId))
                {
                    invoice.InvoiceNumber = invoiceNumber;
                    invoice.SynchronizationReference = interestUniqueId;
                }
                else
                {
                    var contraEntryNumber = reader.ReadString("ContraEntryNumber");
                    // A contra entry number that is null, empty or all zeros is ignored. "000" is
                    // skipped, while "00123" is stored unchanged, with its leading zeros.
                    if (!string.IsNullOrEmpty((contraEntryNumber ?? "").TrimStart('0')))
                    {
                        invoice.InvoiceNumber = contraEntryNumber;
                    }
                }
            }
            else if (invoice.VoucherType == VoucherType.CreditNote)
            {
                // For a credit note, a non-zero contra entry number is stored as the invoice it
                // credits.
                var contraEntryNumber = reader.ReadString("ContraEntryNumber");
                if (!string.IsNullOrEmpty((contraEntryNumber ?? "").TrimStart('0')))
                {
                    invoice.CreditInvoiceNumber = contraEntryNumber;
                }
            }
            // A KID accepted by IsNullOrWhitespaceOrDefault("0"), such as "0", is cleared so it is
            // not passed on as a payment reference.
            if (invoice.Kid.IsNullOrWhitespaceOrDefault("0"))
            {
                invoice.Kid = null;
            }
            return invoice;
        }

        /// <summary>
        /// Stores the order copy identifiers and profile values as invoice properties.
        /// FindInvoiceByLine later looks up the first two of these keys.
        /// </summary>
        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            properties.Add("VismaGlobal.CustomerOrderCopy.OrderCopyNo", reader.ReadString("OrderCopyNo"));
            properties.Add("VismaGlobal.CustomerOrderCopy.CommonInvoiceID", reader.ReadString("CommonInvoiceID"));
            properties.Add("VismaGlobal.CustomerOrderCopy.CustomerProfileNo", reader.ReadString("CustomerProfileNo"));
            properties.Add("VismaGlobal.CustomerOrderCopy.ShipmentTypeNo", reader.ReadString("ShipmentTypeNo"));
            properties.Add("VismaGlobal.CustomerOrderCopy.PrintProfileNo", reader.ReadString("PrintProfileNo"));
            properties.Add("VismaGlobal.CustomerOrderCopy.CashierTermStan", reader.ReadString("CashierTermStan"));
            var collectionWarningDate = ReadDate(reader, "CollectionWarningDate");
            if (collectionWarningDate.HasValue)
            {
                // The collection warning date is stored with the invariant culture, so the text
                // does not depend on the machine's locale.
                properties.Add("CollectionWarningDate", collectionWarningDate.Value.ToString(CultureInfo.InvariantCulture));
            }
            GetPrintedInvoice(reader, invoice, properties);
        }

        /// <summary>
        /// Attaches a printed PDF once per invoice, and only when GetPrintedInvoices is set.
        /// </summary>
        private void GetPrintedInvoice(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties)
        {
            if (Settings.GetPrintedInvoices && (invoice.PrintedInvoice == null))
            {
                var printedDocumentPath = reader.ReadString("PrintedDocumentPath");
                // A path from the database is used only if the file exists. The whole file is read
                // into memory and labelled application/pdf whatever its extension.
                if (!string.IsNullOrEmpty(printedDocumentPath) && File.Exists(printedDocumentPath))
                {
                    invoice.PrintedInvoice = new Attachment
                    {
                        ContentType = "application/pdf",
                        Name = Path.GetFileName(printedDocumentPath),
                        File = File.ReadAllBytes(printedDocumentPath)
                    };
                    // The link property is set only when the database path was used, not for
                    // fallback files.
                    properties.Add("VismaGlobal.CustomerOrderCopy.PdfInvoiceLink", printedDocumentPath);
                }
                else if (!string.IsNullOrEmpty(Settings.FallbackPrintedDocumentPathFormat))
                {
                    // FallbackPrintedDocumentPathFormat may hold several formats separated by "|".
                    // They are tried in order, and the first that gives a document also sets all
                    // the attachments found with it.
                    foreach (var searchPath in Settings.FallbackPrintedDocumentPathFormat.Split("|"))
                    {
                        IReadOnlyCollection<IAttachment> allAttachments;
                        var printedDocument = FileInvoiceReader.GetPrintedDocument(invoice, searchPath, out allAttachments);
                        if (printedDocument != null)
                        {
                            invoice.PrintedInvoice = printedDocument.AsWcfAttachment();
                            invoice.Attachments = allAttachments.AsWcfAttachments().ToArray();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the invoice command and, for open items, works out remainders within each contra
        /// entry chain.
        /// </summary>
        protected override IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly)
        {
            if (exportOpenOnly)
            {
                // A new dictionary is created before reading, so that GetInvoice can group
                // vouchers by chain during the base read.
                _invoicesByContraEntryChainNumber = new Dictionary<int, List<Invoice>>();
            }

            // ToList forces every GetInvoice call to finish before the chain groups below are
            // used.
            var invoices = base.ReadInvoices(command, range, exportOpenOnly).ToList();

            if (exportOpenOnly)
            {
                // Invoice numbers are copied onto payments first, so the matching step sees
                // payments tied to their invoice.
                SetInvoiceNumberWithinChain();
                // A voucher with no Remainder starts from its full Amount. The matching step then
                // writes new remainders through the setter passed to it.
                foreach (var i in invoices.Where(i => !i.Remainder.HasValue))
                {
                    i.Remainder = i.Amount;
                }
                CustomerLedgerMatchingUtility.MatchVouchersWithinMatchingGroup(invoices, _invoicesByContraEntryChainNumber.Values, (i, value) => i.Remainder = value);
            }
            // The field is cleared on the normal path, so later non-open reads skip chain grouping
            // in GetInvoice.
            _invoicesByContraEntryChainNumber = null;
            return invoices;
        }

        /// <summary>
        /// Within each chain that TrySingle resolves to one invoice voucher, payments with no
        /// invoice number take that invoice's number. For example, a chain holding invoice 1001 and
        /// a payment with no number gives the payment the number 1001.
        /// </summary>
        private void SetInvoiceNumberWithinChain()
        {
            foreach (var invoices in _invoicesByContraEntryChainNumber.Values)
            {
                var invoice = invoices.Where(c => c.VoucherType == VoucherType.Invoice).TrySingle();
                if (invoice != null)
                {
                    foreach (var payment in invoices.Where(v => v.VoucherType == VoucherType.Payment && string.IsNullOrEmpty(v.InvoiceNumber)))
                    {
                        payment.InvoiceNumber = invoice.InvoiceNumber;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the order copy query against the connection's current database name.
        /// </summary>
        private IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            return connection.CreateCommand(transaction, CreateSelectInvoicesQuery(range, connection.Database));
        }

        /// <summary>
        /// Builds the order copy query over CustomerOrderCopy, returned as text. It is filtered by
        /// SqlFilter, range and StartDate, ordered by invoice number.
        /// </summary>
        public string CreateSelectInvoicesQuery(Range range, string database)
        {
            string customerNumberExpression;
            if (Settings.UseCustomerInsteadOfChain)
            {
                customerNumberExpression = "o.CustomerNo";
            }
            //can be null if not in a chain.
            else
            {
                // As in the transaction queries, a chain number that is 0 or null falls back to
                // the customer's own number. The outer ISNULL then turns any remaining null into
                // an empty string.
                customerNumberExpression = "(case when isnull(o.ChainNo, 0) = 0 then o.CustomerNo else o.ChainNo end)";
            }

            string commandText = "SELECT ";

            if (Settings.MaximumRows.HasValue)
            {
                commandText += "TOP " + Settings.MaximumRows.Value + " ";
            }

            commandText += "*";

            // The three criteria become 0/1 columns over the derived table, so they must use the
            // alias names from the inner select.
            if (!string.IsNullOrEmpty(Settings.CashInvoiceCriteria))
            {
                commandText += ", CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice";
            }

            if (!string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                commandText += ", CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring";
            }

            if (!string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
            {
                commandText += ", CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring";
            }

            // CustomerNumber becomes an empty string when both the chain number and the customer
            // number are null.
            commandText += " FROM (SELECT ISNULL(" + customerNumberExpression + @", '') CustomerNumber, o.OrderCopyNo, o.CommonInvoiceID, o.InvoiceNo InvoiceNumber, o.NameContactNoInvoice Reference, ";

            // The name expression refers to both o and c. Here c is joined on the
            // chain-or-customer number, so for a chain member it is the chain's customer record.
            commandText += GetCustomerNameField(Settings);

            // Adding a null string in C# adds nothing, so a disabled address line is simply left
            // out.
            commandText +=
                (Settings.DoNotUseAddress1 ? null : "o.InvoiceAddress1 Address1, ") +
                (Settings.DoNotUseAddress2 ? null : "o.InvoiceAddress2 Address2, ") +
                (Settings.DoNotUseAddress3 ? null : "o.InvoiceAddress3 Address3, ") +
                @"o.InvoicePostCode ZipCode, o.InvoicePostOffice City, o.DeliveryCustomerName DeliveryName, o.DeliveryAddress1 DeliveryAddress1, o.DeliveryAddress2 DeliveryAddress2, o.DeliveryAddress3 DeliveryAddress3, o.DeliveryPostCode DeliveryZipCode, o.DeliveryPostOffice DeliveryCity, replace(o.Telephone, ' ', '') Phone, o.InvoiceDate, o.DueDate, o.DeliveryDate DeliveryDate, ";

            // With currency handling off, the totals come straight from the order copy. Net
            // includes environment duty, so TotalAmount 1000 and duty 20 give NetAmount 1020.
            if (Settings.DisableCurrencyHandling)
            {
                commandText += "o.TotalGross Amount, (o.TotalAmount+o.TotalEnvironmentDuty) NetAmount, o.TotalVAT VatAmount, o.RoundingAmount Rounding, 'NOK' AS CurrencyCode, ";
            }
            else
            {
                // For foreign-currency invoices, net and VAT are split from the gross exchange
                // amount using the order VAT percentage. For example, 1250 at 25 percent gives VAT
                // 250 and net 1000. Rounding is null in that case.
                commandText += @"(CASE WHEN o.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND o.ExchangeAmount <> 0 THEN o.ExchangeAmount ELSE o.TotalGross END) Amount, 
                (CASE WHEN o.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND o.ExchangeAmount <> 0 THEN o.ExchangeAmount-(o.ExchangeAmount*o.VATPer/(100+o.VATPer)) ELSE (o.TotalAmount+o.TotalEnvironmentDuty) END) NetAmount, 
                (CASE WHEN o.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND o.ExchangeAmount <> 0 THEN (o.ExchangeAmount*o.VATPer/(100+o.VATPer)) ELSE o.TotalVAT END) VatAmount, 
                (CASE WHEN o.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND o.ExchangeAmount <> 0 THEN NULL ELSE o.RoundingAmount END) Rounding, cur.CurrencyCode, ";
            }

            commandText += GetEmailAddressColumn(Settings) + " Email, ";

            // VoucherTypeNo is a constant 0 here, so GetVoucherType passes every order copy row to
            // the base class. Text is empty. The printed path column exists only when
            // GetPrintedInvoices is set.
            commandText += @"'' Text, o.Kid KID,  o.TotalGross, o.TermsOfPayCustNo, o.PaymentTypeNo, c.CompanyNo OrganisationNumber, c.CustomerGrpNo CustomerGroup, o.CustomerProfileNo, o.DepNo, (CASE WHEN o.DepNo > 0 THEN o.DepNo ELSE NULL END) DepartmentCode, dep.Name Department, 0 VoucherTypeNo, ctry.Name Country, ctry.Alfa2Code CountryCode, (CASE WHEN o.ProjectNo > 0 THEN o.ProjectNo ELSE NULL END) ProjectCode, p.Name Project, " + (Settings.GetPrintedInvoices ? "o.PdfInvoiceLink PrintedDocumentPath, " : "") + "l.LanguageCode, o.ShipmentTypeNo, o.PrintProfileNo,o.CashierTermStan" +
                @"  from [" + database + "].[" + Settings.ObjectOwner + "].CustomerOrderCopy o left outer join [" + database + "].[" + Settings.ObjectOwner + "].[Department] dep " +
                @"ON dep.DepNo = o.DepNo left join [" + database + "].[" + Settings.ObjectOwner + "].[Customer] c " +
                @"on c.CustomerNo = " + customerNumberExpression + " ";

            if (!Settings.DisableCurrencyHandling)
            {
                commandText += "left join [" + database + "].[" + Settings.ObjectOwner + "].CurrencyTable cur ON cur.CurrencyNo = o.CurrencyNo ";
            }

            // The email, country, language and project columns depend on these joins. The country
            // comes from the order copy's invoice country.
            commandText += "left outer join [" + database + "].[" + Settings.ObjectOwner + "].[CustomerInvoiceAdresses] a ON a.InvoiceAdressNo = o.InvoiceAdressNo " +
                            "left outer join [" + database + "].[" + Settings.ObjectOwner + "].[Contact] rc ON c.ContactNoReminder = rc.ContactNo " +
                            "left join [" + database + "].[" + Settings.ObjectOwner + "].Language l ON l.LanguageNo = o.LanguageNo " +
                            "left join [" + database + "].[" + Settings.ObjectOwner + "].[Country] ctry ON ctry.CountryNo = o.InvoiceCountryNo " +
                            "left join [" + database + "].[" + Settings.ObjectOwner + "].[Project] p ON p.ProjectNo = o.ProjectNo " +
                            ") AS Invoice ";

            // Order copies with a zero gross total or a zero invoice number are excluded.
            commandText += "WHERE TotalGross <> 0 and InvoiceNumber <> 0 ";

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ") ";
            }

            // Both range bounds are inclusive and compare against the invoice number.
            if (range.From.HasValue)
            {
                commandText += " AND InvoiceNumber >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                commandText += " AND InvoiceNumber <= " + range.To.Value;
            }

            if (Settings.StartDate.HasValue)
            {
                commandText += " AND InvoiceDate >= '" + Settings.StartDate.Value.ToString(StringDateFormat, CultureInfo.InvariantCulture) + "'";
            }

            commandText += " ORDER BY InvoiceNumber";
            return commandText;
        }

        /// <summary>
        /// Builds the transaction-based invoice query. It is static so it can be called with
        /// settings alone.
        /// </summary>
        public static IDbCommand CreateSelectInvoicesFromTransactionsCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range, VismaGlobalSettings settings)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            string commandText = "SELECT ";

            if (settings.MaximumRows.HasValue)
            {
                commandText += "TOP " + settings.MaximumRows.Value + " ";
            }

            commandText += "*";

            if (!string.IsNullOrEmpty(settings.CashInvoiceCriteria))
            {
                commandText += ", CASE WHEN (" + settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice";
            }

            if (!string.IsNullOrEmpty(settings.NoInvoiceMonitoringCriteria))
            {
                commandText += ", CASE WHEN (" + settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring";
            }

            if (!string.IsNullOrEmpty(settings.NoDebtorMonitoringCriteria))
            {
                commandText += ", CASE WHEN (" + settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring";
            }

            commandText += " FROM (";
            // A configured TransactionsViewName replaces the built-in subquery. The view must then
            // supply the columns that later reads and filters use, such as VoucherNumber,
            // VoucherTypeNo and InvoiceDate.
            if (settings.TransactionsViewName.IsNullOrEmpty())
            {
                commandText += GetSelectInvoicesFromTransactionsTableSubquery(connection.Database, settings, exportOpenOnly);
            }
            else
            {
                commandText += "SELECT * FROM [" + connection.Database + "].[" + settings.ObjectOwner + "].[" + settings.TransactionsViewName + "]";
            }
            commandText += ") AS Invoice";

            commandText += " WHERE 1 = 1 ";

            // Open-item exports skip the voucher type filter, so payments, credit notes and
            // interest notes in open chains are read too. GetVoucherType then throws for any
            // positive voucher type that is in none of the three lists.
            if (!exportOpenOnly)
            {
                commandText += " AND VoucherTypeNo IN (" + settings.InvoiceVoucherTypes + ") ";
            }

            if (!string.IsNullOrEmpty(settings.SqlFilter))
            {
                commandText += " AND (" + settings.SqlFilter + ") ";
            }

            if (range.From.HasValue)
            {
                // Both range bounds are inclusive and compare against the voucher number, not an
                // order invoice number.
                commandText += " AND VoucherNumber >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                commandText += " AND VoucherNumber <= " + range.To.Value;
            }

            if (settings.StartDate.HasValue)
            {
                // The literal "yyyyMMdd" matches StringDateFormat, so all queries compare dates in
                // the same form.
                commandText += " AND InvoiceDate >= '" + settings.StartDate.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "'";
            }

            commandText += " ORDER BY VoucherNumber";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Builds the subquery over DebLTransaction. The amount is not negated, unlike in the
        /// payment query.
        /// </summary>
        private static string GetSelectInvoicesFromTransactionsTableSubquery(string databaseName, VismaGlobalSettings settings, bool exportOpenOnly)
        {
            string amountExpression;
            if (settings.DisableCurrencyHandling)
            {
                amountExpression = "DebLTransaction.Amount";
            }
            else
            {
                amountExpression =
                    "(CASE WHEN DebLTransaction.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND DebLTransaction.ExchangeAmount <> 0 THEN DebLTransaction.ExchangeAmount ELSE DebLTransaction.Amount END)";
            }

            string customerNumberExpression;
            if (settings.UseCustomerInsteadOfChain)
            {
                customerNumberExpression = "DebLTransaction.CustomerNo";
            }
            //can be null if not in a chain
            else
            {
                customerNumberExpression = "(case when isnull(c.ChainNo, 0) = 0 then DebLTransaction.CustomerNo else c.ChainNo end)";
            }

            // Order copy columns are null for vouchers that do not join to a CustomerOrderCopy
            // row. The Reference and address CASEs fall back to customer data on OrderCopyNo being
            // null.
            string commandText = "SELECT " + customerNumberExpression + @" CustomerNumber,
                    o.OrderCopyNo, 
                    o.CommonInvoiceID,
                    o.CustomerProfileNo,
                    o.ShipmentTypeNo, 
                    o.PrintProfileNo,
                    o.CashierTermStan, 
                    o.DeliveryCustomerName DeliveryName, 
                    o.DeliveryAddress1 DeliveryAddress1, 
                    o.DeliveryAddress2 DeliveryAddress2, 
                    o.DeliveryAddress3 DeliveryAddress3, 
                    o.DeliveryPostCode DeliveryZipCode, 
                    o.DeliveryPostOffice DeliveryCity, 
                    DebLTransaction.UniqueNo SourceEntryId,
                    DebLTransaction.VoucherNo VoucherNumber, 
                    DebLTransaction.ContraEntryNo ContraEntryNumber, 
                    DebLTransaction.ContraEntryChainNo ContraEntryChainNumber, 
                    (CASE WHEN o.OrderCopyNo IS NULL THEN c.NameContactNoInvoice ELSE o.NameContactNoInvoice END) Reference, 
                    ctry.Name Country, 
                    ctry.Alfa2Code CountryCode,
                    c.CompanyNo OrganisationNumber,
                    c.CustomerGrpNo CustomerGroup,
                    replace(c.Telephone, ' ', '') Phone, 
                    DebLTransaction.VoucherDate InvoiceDate, 
                    DebLTransaction.TermsOfPayCustNo,
                    c.TermsOfPayCustNo CustomerTermsOfPayCustNo,
                    (CASE WHEN DebLTransaction.DelayDate IS NOT NULL AND DebLTransaction.DelayDate > DebLTransaction.DueDate THEN DebLTransaction.DelayDate ELSE DebLTransaction.DueDate END) DueDate, 
                    (CASE WHEN DebLTransaction.ProjectNo > 0 THEN DebLTransaction.ProjectNo ELSE NULL END) ProjectCode, 
                    p.Name Project, " + amountExpression + @" AS Amount, DebLTransaction.Kid KID,
                DebLTransaction.VoucherTypeNo, 
                DebLTransaction.VoucherTypeNo VoucherTypeCode, 
                DebLTransaction.Description Text,
                DebLTransaction.GLAccRec GeneralLedgerAccount, 
                (CASE WHEN DebLTransaction.DepNo > 0 THEN DebLTransaction.DepNo ELSE NULL END) DepartmentCode,
                dep.Name Department, 
                DebLTransaction.NumberOfReminders,
                DebLTransaction.CollectionCode,
                ISNULL(dc.CollectionDate, DebLTransaction.LastDateReminder) CollectionWarningDate,
                DebLTransaction.PaymentCode, " + (exportOpenOnly || !settings.GetPrintedInvoices ? "" : "o.PdfInvoiceLink PrintedDocumentPath, ");

            commandText += GetEmailAddressColumn(settings) + " Email, ";

            commandText += GetCustomerNameField(settings);

            commandText += GetAddressFields(settings, exportOpenOnly);

            if (settings.DisableCurrencyHandling)
            {
                commandText += "'NOK' AS CurrencyCode ";
            }
            else
            {
                commandText += "ISNULL(cur.CurrencyCode,'NOK') CurrencyCode ";
            }

            // The country here always comes from the customer. The order copy join is limited to
            // invoice voucher types, the same customer, and nonzero totals and invoice numbers.
            commandText += "FROM [" + databaseName + @"].[" + settings.ObjectOwner + @"].[DebLTransaction] DebLTransaction
                    left outer join [" + databaseName + "].[" + settings.ObjectOwner + @"].[Customer] c ON c.CustomerNo = DebLTransaction.CustomerNo 
                    left outer join [" + databaseName + "].[" + settings.ObjectOwner + @"].[CustomerInvoiceAdresses] a ON a.InvoiceAdressNo = c.InvoiceAdressNo
                    left outer join [" + databaseName + "].[" + settings.ObjectOwner + @"].[Contact] rc ON c.ContactNoReminder = rc.ContactNo 
                    " + (settings.DisableCurrencyHandling ? "" : "left outer join [" + databaseName + "].[" + settings.ObjectOwner + @"].[CurrencyTable] cur " +
                        "ON cur.CurrencyNo = DebLTransaction.CurrencyNo ") + @"
                    left outer join [" + databaseName + "].[" + settings.ObjectOwner + @"].[Country] ctry ON ctry.CountryNo = c.CountryNo
                    left outer join [" + databaseName + "].[" + settings.ObjectOwner + @"].[Project] p ON p.ProjectNo = DebLTransaction.ProjectNo
                    left outer join [" + databaseName + "].[" + settings.ObjectOwner + @"].[Department] dep ON dep.DepNo = DebLTransaction.DepNo
                    left outer join [" + databaseName + "].[" + settings.ObjectOwner + @"].[CustomerOrderCopy] o " +
                        "ON o.InvoiceNo = DebLTransaction.VoucherNo AND o.CustomerNo = DebLTransaction.CustomerNo AND o.TotalGross <> 0 and o.InvoiceNo <> 0 " +
                            "and DebLTransaction.VoucherTypeNo IN (" + settings.InvoiceVoucherTypes + @")
                    OUTER APPLY (
                        SELECT TOP 1
			                bdc.CollectionDate
		                FROM [" + databaseName + "].[" + settings.ObjectOwner + @"].[BasisOfDebtCollection] bdc
                        WHERE bdc.VoucherNo = DebLTransaction.VoucherNo
                            AND bdc.ContraEntryChainNo = DebLTransaction.ContraEntryChainNo
			                AND bdc.VoucherTypeNo = DebLTransaction.VoucherTypeNo
                            AND bdc.CollectionDate > InvoiceDate
			                AND bdc.CollectionCode = 2
                    ) AS dc
                    " + (exportOpenOnly
                         ? " WHERE ContraEntryChainNo IN (SELECT ContraEntryChainNo FROM [" + databaseName + "].[" + settings.ObjectOwner + @"].[DebLTransaction] WHERE PaymentCode = 0) "
                         : "");

            return commandText;
        }

        /// <summary>
        /// Without UseInvoiceCustomerName, the order copy name wins over the customer name and then
        /// the invoice address name. With it, the order is reversed.
        /// </summary>
        private static string GetCustomerNameField(VismaGlobalSettings settings)
        {
            if (!settings.UseInvoiceCustomerName)
            {
                return @"ISNULL(ISNULL(o.CustomerName, c.Name), a.InvoiceAdressName) Name, ";
            }
            return @"ISNULL(a.InvoiceAdressName, ISNULL(c.Name, o.CustomerName)) Name, ";
        }

        /// <summary>
        /// Builds the address columns for the transaction subquery. UseInvoiceAddress chooses the
        /// invoice address table over the customer table.
        /// </summary>
        private static string GetAddressFields(VismaGlobalSettings settings, bool exportOpenOnly)
        {
            string commandText = "";

            string address1Field = settings.UseInvoiceAddress ? @"a.InvoiceAdress1" : @"c.Address1";
            string address2Field = settings.UseInvoiceAddress ? @"a.InvoiceAdress2" : @"c.Address2";
            string address3Field = settings.UseInvoiceAddress ? @"a.InvoiceAdress3" : @"c.Address3";
            string postCodeField = settings.UseInvoiceAddress ? @"a.InvoiceAdressPostCode" : @"c.PostCode";
            string postOfficeField = settings.UseInvoiceAddress ? @"a.InvoiceAdressPostoffice" : @"c.PostOffice";

            // Open-item rows use customer or invoice address data directly, because that query has
            // no printed-document column and the order copy address is not needed.
            if (exportOpenOnly)
            {
                if (!settings.DoNotUseAddress1)
                {
                    commandText += address1Field + " Address1, ";
                }

                if (!settings.DoNotUseAddress2)
                {
                    commandText += address2Field + " Address2, ";
                }

                if (!settings.DoNotUseAddress3)
                {
                    commandText += address3Field + " Address3, ";
                }

                commandText += postCodeField + @" ZipCode, 
                                  " + postOfficeField + " City, ";
            }
            else
            {
                // Otherwise an order copy's own invoice address wins whenever a copy was joined.
                // For example, a payment row with no copy shows the customer address.
                if (!settings.DoNotUseAddress1)
                {
                    commandText += "CASE WHEN o.OrderCopyNo IS NULL THEN " + address1Field + " ELSE o.InvoiceAddress1 END Address1, ";
                }

                if (!settings.DoNotUseAddress2)
                {
                    commandText += "CASE WHEN o.OrderCopyNo IS NULL THEN " + address2Field + " ELSE o.InvoiceAddress2 END Address2, ";
                }

                if (!settings.DoNotUseAddress3)
                {
                    commandText += "CASE WHEN o.OrderCopyNo IS NULL THEN " + address3Field + " ELSE o.InvoiceAddress3 END Address3, ";
                }

                commandText += "CASE WHEN o.OrderCopyNo IS NULL THEN " + postCodeField + " ELSE o.InvoicePostCode END ZipCode, " +
                               "CASE WHEN o.OrderCopyNo IS NULL THEN " + postOfficeField + " ELSE o.InvoicePostoffice END City, ";
            }
            return commandText;
        }

        /// <summary>
        /// Builds the general ledger voucher query used during the second pass of FetchInvoices.
        /// Rows are marked with IsGeneralLedgerAccountTransaction = 1.
        /// </summary>
        private IDbCommand CreateSelectGeneralLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            string amountExpression;
            if (Settings.DisableCurrencyHandling)
            {
                amountExpression = "GLAccountTransaction.Amount";
            }
            else
            {
                amountExpression =
                    "(CASE WHEN GLAccountTransaction.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND GLAccountTransaction.ExchangeAmount <> 0 THEN GLAccountTransaction.ExchangeAmount ELSE GLAccountTransaction.Amount END)";
            }

            string commandText = "SELECT ";

            if (Settings.MaximumRows.HasValue)
            {
                commandText += "TOP " + Settings.MaximumRows.Value + " ";
            }

            // DISTINCT collapses rows that match on voucher number, date, amount, type and
            // currency. Two postings of 100 on the same voucher and date therefore become one row,
            // while postings of different amounts remain separate.
            commandText += @"*, 1 AS IsGeneralLedgerAccountTransaction 
                    FROM (SELECT DISTINCT NULL AS CustomerNumber,
                    GLAccountTransaction.VoucherNo VoucherNumber, 
                    GLAccountTransaction.VoucherDate InvoiceDate, " + amountExpression + @" AS Amount, GLAccountTransaction.VoucherTypeNo VoucherTypeCode, ";

            if (Settings.DisableCurrencyHandling)
            {
                commandText += "'NOK' AS CurrencyCode ";
            }
            else
            {
                commandText += "ISNULL(cur.CurrencyCode,'NOK') CurrencyCode ";
            }

            commandText += @"FROM [" + connection.Database + @"].[" + Settings.ObjectOwner + @"].[GLAccountTransaction] GLAccountTransaction
                    " + (Settings.DisableCurrencyHandling ? "" : "left outer join [" + connection.Database + @"].[" + Settings.ObjectOwner + @"].[CurrencyTable] cur " +
                "ON cur.CurrencyNo = GLAccountTransaction.CurrencyNo ") + @") AS Invoice";

            // There is no voucher type filter here. Every row is marked as a general ledger
            // voucher by the constant column, which GetVoucherType checks first.
            commandText += " WHERE 1 = 1 ";           

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " AND (" + Settings.SqlFilter + ") ";
            }

            if (range.From.HasValue)
            {
                commandText += " AND VoucherNumber >= " + range.From.Value;
            }

            if (range.To.HasValue)
            {
                commandText += " AND VoucherNumber <= " + range.To.Value;
            }

            if (Settings.StartDate.HasValue)
            {
                commandText += " AND InvoiceDate >= '" + Settings.StartDate.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "'";
            }

            commandText += " ORDER BY VoucherNumber";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;

            return command;
        }

        /// <summary>
        /// Maps a row to a voucher type. The general ledger marker is checked first, then the
        /// configured number lists, then the base class.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            if (reader.ReadInt("IsGeneralLedgerAccountTransaction") == 1)
            {
                return VoucherType.GLVoucher;
            }

            int voucherTypeNo = reader.ReadInt("VoucherTypeNo");
            // Order copy rows carry VoucherTypeNo 0 and go straight to the base class.
            if (voucherTypeNo > 0)
            {
                if (_invoiceVoucherTypes.Contains(voucherTypeNo))
                {
                    return base.GetVoucherType(reader, invoice);
                }
                if (_interestNoteVoucherTypes.Contains(voucherTypeNo))
                {
                    // A type in both the interest note and payment lists counts as a payment
                    // unless its text parses as interest and fees. For example, a plain "Payment"
                    // text gives Payment.
                    return (_paymentVoucherTypes.Contains(voucherTypeNo) && !invoice.Text.IsInterestAndFees(out _, out _)
                               ? VoucherType.Payment
                               : VoucherType.InterestNote);
                }
                if (_paymentVoucherTypes.Contains(voucherTypeNo))
                {
                    return VoucherType.Payment;
                }
                // A positive voucher type that is in none of the three lists stops the read with
                // an exception.
                throw new Exception("Unknown voucher type " + voucherTypeNo + " for voucher " + invoice.NumberFormatted + " " + invoice.Text);
            }

            return base.GetVoucherType(reader, invoice);
        }

        /// <summary>
        /// Builds the posting query for a batch of vouchers. It returns null when
        /// GetLedgerTransactions is off.
        /// </summary>
        protected override IDbCommand CreateSelectLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, IEnumerable<Invoice> bulk)
        {
            if (!Settings.GetLedgerTransactions)
            {
                return null;
            }

            string amountExpression;
            if (Settings.DisableCurrencyHandling)
            {
                amountExpression = "GLAccountTransaction.Amount";
            }
            else
            {
                amountExpression =
                    "(CASE WHEN GLAccountTransaction.CurrencyNo <> 0 AND cur.CurrencyCode <> 'NOK' AND GLAccountTransaction.ExchangeAmount <> 0 THEN GLAccountTransaction.ExchangeAmount ELSE GLAccountTransaction.Amount END)";
            }

            string customerNumberExpression;
            if (Settings.UseCustomerInsteadOfChain)
            {
                customerNumberExpression = "GLAccountTransaction.CustomerNo";
            }
            //can be null if not in a chain
            else
            {
                customerNumberExpression = "(case when isnull(c.ChainNo, 0) = 0 then GLAccountTransaction.CustomerNo else c.ChainNo end)";
            }

            string commandText =
                "SELECT " + amountExpression + @" AS DebitAmount, GLAccountTransaction.VoucherTypeNo VoucherTypeCode, GLAccountTransaction.UniqueNo SourceEntryId, GLAccountTransaction.VoucherNo VoucherNumber, GLAccountTransaction.VoucherNo InvoiceNumber, " +
                "CASE WHEN GLAccountTransaction.GLAccountNo = '1500' THEN " + customerNumberExpression + " ELSE GLAccountTransaction.GLAccountNo END AS AccountNumber, " +
                "CASE WHEN GLAccountTransaction.GLAccountNo = '1500' THEN 1 ELSE 0 END AS IsDebtorRecord, " +
                "CASE WHEN GLAccountTransaction.GLAccountNo = '1500' THEN 0 ELSE 1 END AS IsSalesRecord, " +
                "GLAccountTransaction.Amount, GLAccountTransaction.VoucherDate Date, GLAccountTransaction.DepNo DepartmentCode, GLAccountTransaction.Description Text, DebLTransaction.*, ";

            if (Settings.DisableCurrencyHandling)
            {
                commandText += "'NOK' AS CurrencyCode ";
            }
            else
            {
                commandText += "ISNULL(cur.CurrencyCode,'NOK') CurrencyCode ";
            }

            commandText += @"
                    FROM [" + connection.Database + "].[" + Settings.ObjectOwner + @"].[GLAccountTransaction] GLAccountTransaction 
                    left outer join [" + connection.Database + "].[" + Settings.ObjectOwner + @"].[Customer] c ON c.CustomerNo = GLAccountTransaction.CustomerNo     
                    left outer join [" + connection.Database + "].[" + Settings.ObjectOwner + @"].[DebLTransaction] ON DebLTransaction.UniqueNo = (SELECT TOP 1 UniqueNo FROM " +
                "[" + connection.Database + "].[" + Settings.ObjectOwner + @"].[DebLTransaction] WHERE DebLTransaction.VoucherNo = GLAccountTransaction.VoucherNo)
" + (Settings.DisableCurrencyHandling ? ""
                : "left outer join [" + connection.Database + "].[" + Settings.ObjectOwner + "].[CurrencyTable] cur ON cur.CurrencyNo = GLAccountTransaction.CurrencyNo ");

            // Voucher numbers are quoted with single quotes doubled, and a null number becomes an
            // empty string.
            commandText += " WHERE GLAccountTransaction.VoucherNo IN ('" + string.Join("','", bulk.Select(b => (b.NumberFormatted ?? "").Replace("'", "''"))) + "')";

            return connection.CreateCommand(transaction, commandText);
        }

        /// <summary>
        /// Classifies each posting the base class reads. Postings outside the customer ledger get
        /// FromCustomerLedgerOnly. Customer-ledger postings on numeric accounts 2700 to 2799 get
        /// VatCalculation, and all others get VatDistribution. For example, "2710" becomes
        /// VatCalculation, while "1500" and non-numeric accounts become VatDistribution.
        /// </summary>
        protected override IEnumerable<LedgerTransaction> GetLedgerTransactions(IDataReader reader, Invoice voucher)
        {
            foreach (var account in base.GetLedgerTransactions(reader, voucher))
            {
                if (account.LedgerType != LedgerType.CustomerLedger)
                {
                    account.AmountClass = AmountClass.FromCustomerLedgerOnly;
                }
                else if (account.AccountNumber.IsNumber() && account.AccountNumber.ToInt32() >= 2700 && account.AccountNumber.ToInt32() < 2800)
                {
                    account.AmountClass = AmountClass.VatCalculation;
                }
                else
                {
                    account.AmountClass = AmountClass.VatDistribution;
                }
                yield return account;
            }
        }

        /// <summary>
        /// Used by the payment and order copy StartDate filters. The other queries write the same
        /// format as a literal.
        /// </summary>
        protected override string StringDateFormat => "yyyyMMdd";
    }
}
