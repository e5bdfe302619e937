/*
 * Reads customer or supplier invoices, invoice lines and payments from an accounting company
 * database through SQL text built at runtime, and writes payment batches and ledger links back to
 * it. The base class runs the commands built here and calls the overridden per-row methods, which
 * rename, split, reclassify and enrich each Invoice; when only open items are read, the rows are
 * also grouped by ledger MatchId so that remainders can be matched within each group. Booking is
 * handed to a separate API object that receives this instance for its lookups. Vouchers that were
 * booked earlier are recognised by an "(ICS #number)" tag at the end of a ledger description. The
 * _customFilter and _disableMatching fields are set only briefly, and they change what the next
 * transactions query and ReadInvoices do.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.FileFormats.Mamut;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using LedgerTransaction = Galsarix.Ics.ServiceContracts.LedgerTransaction;
using Address = Galsarix.Ics.ServiceContracts.Address;
using Attachment = Galsarix.Ics.ServiceContracts.Attachment;
using Debtor = Galsarix.Ics.ServiceContracts.Debtor;
using InvoiceLine = Galsarix.Ics.ServiceContracts.InvoiceLine;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.Client.Sql
{
    /// <summary>
    /// Settings-driven SQL implementation that also serves as the booked-interest-note,
    /// existing-debtor and configuration source for the booking API it creates in BookTransactions.
    /// </summary>
    public class MamutSqlImplementation : SqlImplementationBase<MamutSqlSettings>, Api.Mamut.IMamutBookedInterestNotes, Api.Mamut.IMamutExistingDebtors, Api.Mamut.IReadMamutConfiguration
    {
        protected static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US");
        private readonly AddressExtractor _addressExtractor;
        /// <summary>
        /// Groups of invoices keyed by ledger MatchId. ReadInvoices replaces it with a new
        /// dictionary for open-item reads and sets it to null otherwise, so it holds only the
        /// groups from the most recent read; AddToMatchGroup fills it row by row.
        /// </summary>
        private Dictionary<int, List<Invoice>> _invoicesByMatchId;
        /// <summary>
        /// Extra SQL predicate that CreateSelectInvoicesFromTransactionsCommand appends when it is
        /// not null; FindOpenInterestNotes sets it only around each fetch and clears it in a
        /// finally block.
        /// </summary>
        private string _customFilter;
        /// <summary>
        /// When true, ReadInvoices skips remainder matching even for open-item reads; it is set
        /// only temporarily and always reset in a finally block.
        /// </summary>
        private bool _disableMatching;

        public MamutSqlImplementation(MamutSqlSettings settings, AddressExtractor addressExtractor)
            : base(settings)
        {
            _addressExtractor = addressExtractor;
        }

        public override void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
        {
            // Copies the connection and behaviour settings the API needs; any other
            // MamutApiSettings members keep their initial values.
            var settings = new MamutApiSettings
            {
                CompanyDatabase = Settings.CompanyDatabase,
                ServerName = Settings.ServerName,
                InstanceName = Settings.InstanceName,
                SystemDatabase = Settings.SystemDatabase,
                Extenders = Settings.Extenders,
                MaximumRows = Settings.MaximumRows,
                EnsureDebtors = Settings.EnsureDebtors,
                DataLocation = Settings.DataLocation,
            };
            // The same instance is passed for each of the three callback interfaces, so the API's
            // lookups run against this class's connection and settings.
            var api = new Api.Mamut.MamutApiImplementation(settings, this, this, this);
            api.BookTransactions(transactions, debtors);
        }

        protected override Invoice GetPayment(IDataReader reader, Debtor debtor)
        {
            // The base class fills the common payment fields first; only the number and,
            // optionally, the ledger account are adjusted here.
            var payment = base.GetPayment(reader, debtor);

            // The payment number is left-padded to five digits, so prefix P, a four-digit
            // accounting year and TRANSID 42 give P, the year, then 00042; this lines up with
            // GetPaymentRangeNumber, which reads the last five digits of a nine-digit range value
            // as TRANSID.
            var numberFormatted = reader.ReadString("NumberPrefix") +
                                  reader.ReadString("AccountingYear") +
                                  reader.ReadString("PaymentNumber").PadLeft(5, '0');

            payment.NumberFormatted = numberFormatted;
            payment.Number = numberFormatted.GetNumber(true);

            // The account number is carried as a temporary property so that FetchPaymentRanges can
            // give general-ledger rows an account; FetchPaymentRanges removes it again before
            // returning.
            if (Settings.GetPaymentLedgerTransactions)
            {
                payment.Properties = payment.Properties.AddOrCreate("GeneralLedgerAccountNumber", reader.ReadString("GeneralLedgerAccountNumber"));
            }

            return payment;
        }

        protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, List<InvoiceProperty> properties, Range range)
        {
            // TrimEnd removes every trailing semicolon, so "x;;" becomes "x", while semicolons
            // inside the value stay.
            if (!string.IsNullOrEmpty(invoice.Debtor.Email))
            {
                // fix erroneous semicolon at the end of the email field in the contact information
                invoice.Debtor.Email = invoice.Debtor.Email.TrimEnd(';');
            }

            // The literal placeholder value is turned into null, so downstream code sees no
            // department at all.
            if (invoice.Department == "(Ingen)")
            {
                // not useful
                invoice.Department = null;
            }

            // Each of these values becomes a property only when it is not null or empty, so
            // invoices read by queries that select fewer columns simply carry fewer properties.
            var payTermId = reader.ReadString("PAYTERMID");
            var payTermDescription = reader.ReadString("PAYTERMDESCRIPTION");
            var matchId = reader.ReadString("MatchId");
            var orderLinkId = reader.ReadString("OrderLinkId");

            if (!string.IsNullOrEmpty(payTermId))
            {
                properties.Add("Mamut.G_PAYTERM.PAYTERMID", payTermId);
            }
            if (!string.IsNullOrEmpty(payTermDescription))
            {
                properties.Add("Mamut.G_PAYTERM.DESCRIPTION", payTermDescription);
            }
            // The MatchId property records the ledger match group alongside the invoice;
            // AddToMatchGroup reads the same column separately as an integer.
            if (!string.IsNullOrEmpty(matchId))
            {
                properties.Add("Mamut.G_MAINL.MATCHID", matchId);
            }
            // FindInvoiceByLine relies on this LINKID property to attach order lines to their
            // invoice, so an invoice without it gets no lines.
            if (!string.IsNullOrEmpty(orderLinkId))
            {
                properties.Add("Mamut.G_ORDER.LINKID", orderLinkId);
            }

            // A credit invoice number is kept only on credit invoices; every other voucher type
            // has it cleared.
            if (invoice.VoucherType != VoucherType.CreditInvoice &&
                !string.IsNullOrEmpty(invoice.CreditInvoiceNumber))
            {
                invoice.CreditInvoiceNumber = null;
            }

            // GetPrintedInvoice may add a PrintedDocumentPath entry to the same properties list
            // while it loads the file.
            invoice.PrintedInvoice = GetPrintedInvoice(reader, properties);
            // Called for every row; it does nothing unless ReadInvoices created the match
            // dictionary for an open-item read.
            this.AddToMatchGroup(reader, invoice);
        }

        /// <summary>
        /// Adds the invoice to the list for its MatchId, creating the list the first time that id
        /// is seen, so every invoice in one ledger match group ends up in the same list.
        /// </summary>
        private void AddToMatchGroup(IDataRecord reader, Invoice invoice)
        {
            if (this._invoicesByMatchId != null)
            {
                // The open-item query inner-joins the match table on MATCHID, so each row it
                // returns should carry a match id.
                int matchId = SqlExtensions.ReadInt(reader, "MatchId");
                // A zero id is treated as an error rather than letting unrelated rows share key 0.
                if (matchId == 0)
                {
                    throw new Exception("MatchId is 0?");
                }
                List<Invoice> innerList;
                if (_invoicesByMatchId.TryGetValue(matchId, out innerList) == false)
                {
                    _invoicesByMatchId.Add(matchId, innerList = new List<Invoice>());
                }
                innerList.Add(invoice);
            }
        }

		/// <summary>
		/// After the base class builds the invoice, a multi-line Address1 is split into Address1
		/// and Address2, but only when Address2 is still empty.
		/// </summary>
		protected override Invoice GetInvoice(IDataReader reader, Debtor debtor, Range range, bool exportOpenOnly)
		{
			var invoice = base.GetInvoice(reader, debtor, range, exportOpenOnly);
            // The null-conditional chain means an invoice with no debtor or no address is returned
            // unchanged.
            if (string.IsNullOrEmpty(invoice.Debtor?.Address?.Address2))
            {
                if (!string.IsNullOrEmpty(invoice.Debtor?.Address?.Address1))
                {
                    // All three line-break styles are split on, and empty entries are dropped, so
                    // blank lines disappear.
                    var splitted = invoice.Debtor.Address.Address1.Split(new[]
                    {
                        "\r\n",
                        "\r",
                        "\n"
                    }, StringSplitOptions.RemoveEmptyEntries);
                    // For "A\nB\nC" this gives Address1 "A" and Address2 "B" plus a newline plus
                    // "C"; a value made only of line breaks gives Address1 null and Address2 an
                    // empty string.
                    invoice.Debtor.Address.Address1 = splitted.FirstOrDefault();
                    invoice.Debtor.Address.Address2 = string.Join(Environment.NewLine, splitted.Skip(1));
                }
            }
            return invoice;
		}

        protected override Address GetAddress(IDataReader reader)
        {
            // With UseInvoiceAddress, the stored invoice address text takes priority; when the
            // setting is off or the column is empty, the base class reads the separate address
            // columns.
            if (Settings.UseInvoiceAddress)
            {
                // InvoiceAddress was once concatenated with a semicolon as a separator after the first line
                // This is how we extract the first line from that string
                var invoiceAddress = reader.ReadString("InvoiceAddress");
                if (!string.IsNullOrEmpty(invoiceAddress))
                {
                    // The second argument is passed as false, and the extracted address is
                    // converted to the service contract address type before it is returned.
                    return _addressExtractor.Extract(invoiceAddress, false).AsWcfAddress();
                }
            }

            return base.GetAddress(reader);
        }

        protected override InvoiceLine GetInvoiceLine(IDataReader reader)
        {
            var invoiceLine = base.GetInvoiceLine(reader);
            // A non-empty second text column is appended to the line text on a new line, never in
            // place of it.
            var text2 = reader.ReadString("Text2");
            if (!string.IsNullOrEmpty(text2))
            {
                invoiceLine.Text += Environment.NewLine + text2;
            }

            // A non-zero LinkedLineId keeps the line and its text but zeros quantity and all three
            // amounts.
            var linkedLineId = reader.ReadInt("LinkedLineId");
            if (linkedLineId != 0)
            {
                // Solution for linked lines in Mamut
                invoiceLine.Quantity = 0;
                invoiceLine.NetAmount = 0;
                invoiceLine.VatAmount = 0;
                invoiceLine.Amount = 0;
            }

            return invoiceLine;
        }

        /// <summary>
        /// Classifies a row from its VoucherTypeCode column; a code of 0 leaves the decision to the
        /// base class.
        /// </summary>
        protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
        {
            var voucherTypeCode = reader.ReadInt("VoucherTypeCode");

            if (voucherTypeCode != 0)
            {
                // In supplier mode, codes 2 and 4 become purchase invoices or purchase credits by
                // sign, and every other non-zero code becomes a purchase payment. In customer
                // mode, codes 1 and 3, and code 10 when there is an invoice number and the text
                // does not start with "OCR: ", become invoices or credit invoices by sign; other
                // codes may be recognised from a booking tag, then as payments, and otherwise as
                // Other.
                if (Settings.UseSupplierTransactions)
                {
                    // The sign decides between the two: amount 100 gives PurchaseInvoice, while
                    // -100, and also exactly 0, give PurchaseCreditInvoice.
                    if (voucherTypeCode == 2 || voucherTypeCode == 4)
                    {
                        // invoice or interest
                        return (invoice.Amount > 0) ? VoucherType.PurchaseInvoice : VoucherType.PurchaseCreditInvoice;
                    }

                    // or payment
                    return VoucherType.PurchasePayment;
                }
                else
                {
                    // Invoice and Payment
                    if (voucherTypeCode == 1 ||
                        voucherTypeCode == 3 ||
                        (voucherTypeCode == 10 // (Overforing) kan vaere eit tilbakebetaalt betaling
                         && !string.IsNullOrEmpty(invoice.InvoiceNumber)
                         && !(invoice.Text ?? "").StartsWith("OCR: ")))
                    {
                        // Payment and Invoice voucher types are only exported through invoice vouchers if Mamut only exports openonly payments
                        return invoice.Amount < 0 ? VoucherType.CreditInvoice : VoucherType.Invoice;
                    }

                    // Not an invoice
                    invoice.CashInvoice = false; // This will make sure that "Z...F" (Levert og faktura) typed sales orders are not exported as payments
                    // These outputs are filled by IsIcsBookedVoucher; they are used only when it
                    // returns true.
                    string voucherNumber, synchronizationReference;
                    VoucherType voucherType;

                    // In Mamut transactions have no voucher numbers.
                    // This is emulated by using a particular way of writing the text of a transaction when booked.
                    // However, the user can manually modify that text and thereby deserve the voucher number.
                    if (LocalizationUtilities.IsIcsBookedVoucher(invoice.Text, out voucherNumber, out synchronizationReference, out voucherType))
                    {
                        // For a tagged row, the synchronization reference and invoice number
                        // parsed from the text replace the values read from the columns, and the
                        // voucher type comes from the tag as well.
                        invoice.SynchronizationReference = synchronizationReference;
                        invoice.InvoiceNumber = voucherNumber;
                        return voucherType;
                    }

                    // 5, 6, 7, 8, 9 and 10 (description contains 'OCR: ')
                    if (voucherTypeCode >= 5 && voucherTypeCode <= 9 || (invoice.Text ?? "").StartsWith("OCR: "))
                    {
                        // The && binds tighter than ||, so this means codes 5 to 9, or any
                        // remaining code whose text starts with "OCR: ".
                        return VoucherType.Payment;
                    }

                    // The invoice is probably not an actual invoice or credit invoice, but a regular transaction
                    return VoucherType.Other;
                }
            }
            else
            {
                return base.GetVoucherType(reader, invoice);
            }
        }

        /// <summary>
        /// Loads the stored PDF for an invoice when GetPrintedInvoices is on. It returns null when
        /// the setting is off, when any path part is empty, or when the file does not exist.
        /// </summary>
        private Attachment GetPrintedInvoice(IDataRecord reader, List<InvoiceProperty> properties)
        {
            if (!Settings.GetPrintedInvoices)
            {
                return null;
            }

            // Get the datalocation is either set, or in g_system
            var dataLocation = Settings.DataLocation.GetValueOrDefault(reader.ReadString("DataLocation"));
            var subDirectory = reader.ReadString("ClientSubDirectory"); //"G_CLISET.ID = 56 and G_CLISYS.NR = 0"
            var documentSubDirectory = reader.ReadString("DocumentSubDirectory");
            var fileName = reader.ReadString("FileName"); // "PK_DOCID"

            // All four parts must be non-empty, otherwise no path is built and the method returns
            // null.
            if (!dataLocation.IsNullOrEmpty() && !subDirectory.IsNullOrEmpty() && !documentSubDirectory.IsNullOrEmpty() && !fileName.IsNullOrEmpty())
            {
                // Ensure the dataLocation ends with a path separator
                if (!dataLocation.EndsWith("\\"))
                {
                    // Only the root gets a separator added; the three stored parts are joined as
                    // they are, so they must already contain their own backslashes.
                    dataLocation += "\\";
                }

                // A missing or unreachable root stops the whole read with an exception that names
                // the current Windows user.
                if (!Directory.Exists(dataLocation))
                {
                    throw new Exception(
                        $@"The following DataLocation does not exist, or the user {Environment.UserName} does not have access to the path {
                            dataLocation}");
                }

                // For example, root "D:\Data\" with "Sub\", "Docs\" and "123.pdf" gives
                // "D:\Data\Sub\Docs\123.pdf".
                var filePath = dataLocation + subDirectory + documentSubDirectory + fileName;

                // Report the file path to the client
                properties.Add("PrintedDocumentPath", filePath);

                // if file exists
                if (File.Exists(filePath))
                {
                    // Read as binary
                    byte[] file;
                    try
                    {
                        // Any read failure is rethrown with the path in its message and the
                        // original exception kept as the inner exception.
                        file = File.ReadAllBytes(filePath);
                    }
                    catch (Exception exception)
                    {
                        throw new Exception("Failed to read file from path " + filePath, exception);
                    }

                    // The attachment is always labelled application/pdf, and its name is just the
                    // stored file name.
                    return new Attachment
                    {
                        File = file,
                        Name = fileName,
                        ContentType = "application/pdf"
                    };
                }
            }

            // Reached when any path part is empty or the file does not exist; a path that was
            // built is still reported in PrintedDocumentPath.
            return null;
        }

        /// <summary>
        /// Chooses between the two queries: open-only reads and either transaction setting use the
        /// ledger-line query, and everything else uses the order query.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
        {
            // With none of the three flags set, the order-based query is used, and only it applies
            // StartDate to the invoice date.
            if (exportOpenOnly || Settings.UseTransactions || Settings.UseSupplierTransactions)
            {
                return CreateSelectInvoicesFromTransactionsCommand(connection, transaction, range, exportOpenOnly);
            }

            return CreateSelectInvoicesCommand(connection, transaction, range);
        }

        private IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // The range limits the order's INVOICEID through the alphanumeric range filter
            // builder.
            var filter = new AlphaNumericSqlRangeFilterBuilder("o.INVOICEID").Get(range);
            return CreateSelectInvoicesCommand(connection, transaction, filter, true);
        }

        private IDbCommand CreateSelectInvoicesFromTransactionsCommand(IDbConnection connection, IDbTransaction transaction, Range range, bool exportOpenOnly)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            if (range == null)
            {
                throw new ArgumentNullException("range");
            }

            // The range is applied to a computed key: the order invoice id when one is joined,
            // else the ledger INVOICEID for ACCREGID 1 or 3, else the transaction id, all cast to
            // nvarchar.
            var filter = new AlphaNumericSqlRangeFilterBuilder("ISNULL(CAST(o.INVOICEID as nvarchar), CASE WHEN main.ACCREGID IN (1, 3) THEN CAST(l.INVOICEID as nvarchar) ELSE CAST(main.TRANSID as nvarchar) END)").Get(range);
            return CreateSelectInvoicesFromTransactionsCommand(connection, transaction, filter, exportOpenOnly);
        }

        /// <summary>
        /// Builds the order-based invoice query. Column aliases must match what the base reader and
        /// the overrides read, and the placeholders {0} and {1} are filled with the database name
        /// and object owner only at the end, so configured SQL fragments must not contain braces.
        /// </summary>
        private IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, string filter, bool useStartDate)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // When MAINCONTRES is 1, the main contact's name, id and invoice address are used
            // where present; otherwise the order's own contact is used.
            string commandText = @"select o.LINKID SourceEntryId, o.LINKID OrderLinkId, o.ORDERID OrderNumber, o.INVOICEID InvoiceNumber, c.CUSTID CustomerNumber, RTRIM(o.REFYOUR) Reference, RTRIM(CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTNAME,o.CONTNAME) ELSE o.CONTNAME END) Name, RTRIM(cur.ISOCODE) CurrencyCode,RTRIM(c.phone2) PrivatePhone, RTRIM(c.phone1) Phone, RTRIM(c.EMAIL) Email, RTRIM(CASE WHEN c.ENTERNO <> '' AND c.ENTERNO IS NOT NULL THEN c.ENTERNO ELSE c.VATNO END) OrganisationNumber, o.DATEINVOICE InvoiceDate, o.DATEDELIV DeliveryDate, o.DATEDUE DueDate, (CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTADRINVOICE,o.ADRINVOICE) ELSE o.ADRINVOICE END) InvoiceAddress, a.STREET Address1, a.ZIPCODE ZipCode, a.CITY City, aCtry.COUNTRIES Country, aCtry.SUFFIX CountryCode, da.STREET DeliveryAddress1, da.ZIPCODE DeliveryZipCode, da.CITY DeliveryCity, dCtry.COUNTRIES DeliveryCountry, dCtry.SUFFIX DeliveryCountryCode, ISNULL(lang.CHARVALUE2, lang.CHARVALUE) LanguageCode, dep.DESCR Department, o.CURR_PAYSUM Amount, o.CURR_SUM_N NetAmount, o.CURR_VAT VatAmount, -o.CURR_ROUND Rounding, p.DESCRIPTION PaymentMethod, p.PAYTERMLINEID PaymentMethodCode, pt.PAYTERMID PAYTERMID, pt.DESCRIPTION PAYTERMDESCRIPTION, ";
            // In factoring-only mode, NoMonitoring is 1 when IFACTORINGSTATUS is 0 or less, or
            // when the extra criteria hold; without factoring the criteria alone decide; with
            // neither, the column is not selected.
            if (Settings.FactoringOnly)
            {
                commandText += "CASE WHEN (o.IFACTORINGSTATUS <= 0) ";

                if (string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria) == false)
                {
                    commandText += "OR (" + Settings.NoInvoiceMonitoringCriteria + ") ";
                }

                commandText += "THEN 1 ELSE 0 END NoMonitoring, ";
            }
            else if (string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria) == false)
            {
                commandText += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }

            // The NoDebtorMonitoring column is added only when criteria are configured.
            if (string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria) == false)
            {
                commandText += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }

            // CashInvoice is 1 when the payment term id is outside (2,3), or when the configured
            // cash-invoice criteria hold.
            commandText += @"RTRIM(o.REFERENCE) Text, CRINVOICEID CreditInvoiceNumber, RTRIM(o.KID) KID, CASE WHEN (NOT p.PAYTERMID IN (2,3)) ";

            if (string.IsNullOrEmpty(Settings.CashInvoiceCriteria) == false)
            {
                commandText += " OR (" + Settings.CashInvoiceCriteria + ")";
            }

            commandText += " THEN 1 ELSE 0 END AS CashInvoice";

            // The DataLocation column is selected only when no DataLocation is configured, which
            // matches the dl join added further down under the same condition.
            if (Settings.GetPrintedInvoices)
            {
                if (string.IsNullOrEmpty(Settings.DataLocation))
                {
                    commandText += ", dl.MEMO DataLocation";
                }

                commandText += @", subdir.PropertyValue ClientSubDirectory, " +
                               "doc.LOCATION DocumentSubDirectory, " +
                               "doc.DOCNAME FileName ";
            }

            // Two fragments end right after DATA56 with no trailing space, so the next fragments
            // begin with a tab to keep the joins apart.
            commandText += @" from [{0}].[{1}].[G_ORDER] o " +
                "left outer join [{0}].[{1}].[G_CONTAC] c on (CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTID,o.CONTID) ELSE o.CONTID END) = c.CONTID " +
                "left outer join [{0}].[{1}].[G_DELI] a ON a.SOURCEID = c.CONTID AND a.SourceType=1 AND a.ADRTYPE = 2 AND a.Standard=1 " +
                "left outer join [{0}].[{1}].[G_COUNTRY] aCtry ON aCtry.COUNTRYID = a.DATA56" +
                "\tleft outer join [{0}].[{1}].[G_CONTAC] dc on dc.CONTID = (case when o.MAINCONTDELIVERY = 1 then ISNULL(o.MAINCONTID, o.CONTID) ELSE o.CONTID END) " +
                "left outer join [{0}].[{1}].[G_DELI] da ON da.SOURCEID = dc.CONTID AND da.SourceType=1 AND da.ADRTYPE = 1 AND da.Standard=1 " +
                "left outer join [{0}].[{1}].[G_COUNTRY] dCtry ON dCtry.COUNTRYID = da.DATA56" +
                "\tleft outer join [{0}].[{1}].[G_CLISYS] lang ON lang.NR = o.REPLANGUAGEID AND lang.ID=55 " +
                "left outer join [{0}].[{1}].[G_CLISYS] dep ON dep.NR = o.DATA15 AND dep.ID=15 " +
                "left outer join [{0}].[{1}].[G_PAYTERML] p on p.PAYTERMLINEID = o.DATA4 " +
                "left outer join [{0}].[{1}].[G_PAYTERM] pt on pt.PAYTERMID = p.PAYTERMID " +
                "left outer join [{0}].[{1}].[G_CURRENCY] cur on cur.CURRENCYID = o.CURRENCYID ";

            if (Settings.GetPrintedInvoices)
            {
                // Throws unless SystemDatabase is set, but only when printed invoices are
                // requested.
                var systemDatabaseName = this.GetSystemDatabaseName();

                if (string.IsNullOrEmpty(Settings.DataLocation))
                {
                    // The system database name is written directly into the text, while the owner
                    // stays a {1} placeholder for the final string.Format.
                    commandText += "left outer join [" + systemDatabaseName +
                                   "].[{1}].[G_SYSTEM] dl ON dl.DESCR = 'DataLoaction' OR dl.DESCR = 'DataLocation' ";
				}

                commandText += "left outer join [{0}].[{1}].[g_ClientSettings] subdir ON subdir.PropertyName = 'SUBDIR' ";

                // join the last created document with the given invoice LinkId
                commandText += "left outer join [{0}].[{1}].[G_DOC] doc ON doc.PK_DOCID = (SELECT top 1 docs.PK_DOCID FROM [{0}].[{1}].[G_DOC] docs WHERE docs.LINKID = o.LINKID AND docs.FK_DOCTYPE = 10 ORDER BY docs.EDITDATE DESC) ";
            }

            // Orders with a null or zero INVOICEID are always excluded.
            commandText += "WHERE o.INVOICEID IS NOT NULL " +
                           "AND o.INVOICEID <> 0";

            // The settings filter and the range filter are each wrapped in parentheses, so an OR
            // inside them cannot widen the rest of the WHERE clause.
            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ")";
            }

            if (filter != null)
            {
                commandText += " and (" + filter + ")";
            }

            // The date is written with the invariant culture in yyyy/MM/dd form and compared
            // against the order's invoice date.
            if (useStartDate)
            {
                if (Settings.StartDate != null)
                {
                    commandText += string.Format(" AND o.DATEINVOICE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            commandText += " order by o.INVOICEID";
            // Replaces {0} with the connection's current database and {1} with the object owner
            // throughout the text.
            commandText = string.Format(commandText, connection.Database, Settings.ObjectOwner);
            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// Builds the system database name from the SystemDatabase setting.
        /// </summary>
        private string GetSystemDatabaseName()
        {
            if (Settings.SystemDatabase == 0)
            {
                throw new Exception("SystemDatabase must be specified");
            }

            // The custom format pads to at least four digits, so 7 gives "System0007" and 12345
            // gives "System12345".
            return string.Format("System{0:0000}", Settings.SystemDatabase);
        }

        /// <summary>
        /// Reads the data location from the system database's G_SYSTEM table over its own
        /// connection; it throws if no row is found.
        /// </summary>
        public string GetDataLocation()
        {
            var systemDatabaseName = this.GetSystemDatabaseName();

            using (var connection = CreateConnection())
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    var command = connection.CreateCommand();
                    command.Transaction = transaction;

                    // The row is matched on either of the two DESCR literals, and TOP 1 keeps only
                    // one when both exist.
                    command.CommandText = string.Format("SELECT top 1 dl.MEMO FROM [" + systemDatabaseName +
                                                        "].[{0}].[G_SYSTEM] dl WHERE dl.DESCR = 'DataLoaction' OR dl.DESCR = 'DataLocation'",
                                                        Settings.ObjectOwner);

                    using (var reader = CreateReader(command))
                    {
                        // The loop returns on the first row, so at most one value is read.
                        while (reader.Read())
                        {
                            return reader.ReadString("MEMO");
                        }
                    }
                }
            }

            // Reached only when the query returns no rows.
            throw new Exception("Failed to find data location in configuration");
        }

        protected override bool RequiresFirstAndLastWithSameDigits { get { return true; } }

        /// <summary>
        /// Reads invoices through the base class and then, for open-item reads, spreads remainders
        /// within each ledger match group.
        /// </summary>
        protected override IEnumerable<Invoice> ReadInvoices(IDbCommand command, Range range, bool exportOpenOnly)
        {
            // Every call resets the dictionary; it is null unless open items are read, so
            // AddToMatchGroup records nothing for other reads.
            this._invoicesByMatchId = exportOpenOnly ? new Dictionary<int, List<Invoice>>() : null;

            // ToList forces the whole read, so that OnInvoiceRead has filled every match group
            // before matching starts.
            var invoices = base.ReadInvoices(command, range, exportOpenOnly).ToList();
            // Matching is skipped while _disableMatching is set, although the groups are still
            // collected.
            if (exportOpenOnly && _disableMatching == false)
            {
                CustomerLedgerMatchingUtility.MatchVouchersWithinMatchingGroup(
                    invoices,
                    _invoicesByMatchId.Values,
                    (i, value) => i.Remainder = value);
            }
            return invoices;
        }

        /// <summary>
        /// For ledger-line rows (IsTransactions is 1), the invoice number comes from the aliased id
        /// columns; order-based rows use the base logic.
        /// </summary>
        protected override string GetInvoiceNumber(IDataReader reader)
        {
            // This is not the actual voucher number, which is saved as (ICS #12345)
            if (reader.ReadInt("IsTransactions") == 1)
            {
                int voucherType = reader.ReadInt("VoucherTypeCode");
                // Codes 1, 3 and 10 take the order's invoice id, or else the ledger line's own
                // INVOICEID.
                if (voucherType == 1 || voucherType == 3 || voucherType == 10)
                {
                    // The value is kept only if IsNumber accepts it; otherwise the row gets no
                    // invoice number.
                    string invoiceNumber = reader.ReadString("o_INVOICEID").GetValueOrDefault(reader.ReadString("l_INVOICEID"));
                    return invoiceNumber.IsNumber() ? invoiceNumber : null;
                }

                // Other codes take the invoice id of the matching invoice ledger row found by the
                // inv self-join, which is null when no such row exists.
                return reader.ReadString("inv_INVOICEID");
            }

            return base.GetInvoiceNumber(reader);
        }

        /// <summary>
        /// For ledger-line rows, picks the voucher number in a fixed order of preference;
        /// order-based rows use the base logic.
        /// </summary>
        protected override string GetVoucherNumber(IDataReader reader)
        {
            // This is not the actual voucher number, which is saved as (ICS #12345)
            if (reader.ReadInt("IsTransactions") == 1)
            {
                // A joined order's invoice id is preferred whatever the voucher type.
                string invoiceNumber = reader.ReadString("o_INVOICEID");
                if (!string.IsNullOrEmpty(invoiceNumber))
                {
                    return invoiceNumber;
                }

                int voucherType = reader.ReadInt("VoucherTypeCode");
                // Next, for codes 1, 3 and 10, comes a numeric ledger INVOICEID.
                if (voucherType == 1 || voucherType == 3 || voucherType == 10)
                {
                    string voucherNumber = reader.ReadString("l_INVOICEID");
                    if (!string.IsNullOrEmpty(voucherNumber) && voucherNumber.IsNumber())
                    {
                        return voucherNumber;
                    }
                }

                // Every other case falls back to the transaction id from G_MAIN; for example, a
                // code 5 row with no order gets its TRANSID.
                return reader.ReadString("main_TRANSID");
            }

            return base.GetVoucherNumber(reader);
        }

        /// <summary>
        /// Builds the ledger-line query used for open items, for transaction-based exports and for
        /// KID lookups. Its aliases feed the IsTransactions branches of GetInvoiceNumber and
        /// GetVoucherNumber.
        /// </summary>
        public IDbCommand CreateSelectInvoicesFromTransactionsCommand(IDbConnection connection, IDbTransaction transaction,
            string filter, bool exportOpenOnly)
        {
            var command = connection.CreateCommand();
            command.Transaction = transaction;

            // The database name is taken from the transaction's connection, so a transaction must
            // be passed for {0} to be filled in.
            string dbName = transaction?.Connection?.Database;
            // InvoiceDate falls back from the order date to the registration date, and then to a
            // date built from ACCYEAR and PERIOD: period 4 gives the first of April, and any
            // period above 12 gives 31 December of that year.
            string commandText = "select 1 AS IsTransactions, l.MAINLID SourceEntryId, o.LINKID OrderLinkId, l.INVOICEID l_INVOICEID, main.TRANSID main_TRANSID, o.INVOICEID o_INVOICEID, inv.INVOICEID inv_INVOICEID, o.ORDERID OrderNumber, main.ACCREGID VoucherTypeCode, RTRIM(o.REFYOUR) Reference, RTRIM(ISNULL(CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTNAME,o.CONTNAME) ELSE o.CONTNAME END,c.NAME)) Name, RTRIM(cur.ISOCODE) CurrencyCode, RTRIM(c.phone2) PrivatePhone, RTRIM(c.phone1) Phone, RTRIM(c.EMAIL) Email, RTRIM(CASE WHEN c.ENTERNO <> '' AND c.ENTERNO IS NOT NULL THEN c.ENTERNO ELSE c.VATNO END) OrganisationNumber, ISNULL(ISNULL(o.DATEINVOICE, main.REGDATE), CAST(CAST(main.ACCYEAR as varchar) + '/' + CAST((CASE WHEN main.PERIOD > 12 THEN 12 ELSE main.PERIOD END) as varchar) + '/' + (CASE WHEN main.PERIOD > 12 THEN '31' ELSE '01' END) as datetime)) AS InvoiceDate, o.DATEDELIV DeliveryDate, l.DUEDATE DueDate, (CASE WHEN o.MAINCONTRES = 1 THEN ISNULL(o.MAINCONTADRINVOICE,o.ADRINVOICE) ELSE o.ADRINVOICE END) InvoiceAddress, a.STREET Address1, a.ZIPCODE ZipCode, a.CITY City, aCtry.COUNTRIES Country, aCtry.SUFFIX CountryCode, ISNULL(lang.CHARVALUE2, lang.CHARVALUE) LanguageCode, dep.DESCR Department, p.DESCRIPTION PaymentMethod, p.PAYTERMLINEID PaymentMethodCode, ";

            // Supplier mode reads the vendor id as the customer number and also selects the
            // creditor's bank account.
            if (Settings.UseSupplierTransactions)
            {
                commandText += "c.VENDID CustomerNumber, b.BANKACCOUNT CreditorBankAccountNumber, ";
            }
            else
            {
                commandText += "c.CUSTID CustomerNumber, ";
            }

            // Remainder starts out equal to the line amount; ReadInvoices may later overwrite it
            // through the match-group callback.
            if (exportOpenOnly)
            {
                commandText += "l.MATCHID MatchId, l.CURRENCYSUM Remainder, ";
            }

            // The amount comes from the ledger line, while net and VAT amounts come from the order
            // and are null when no order is joined.
            commandText += "l.CURRENCYSUM Amount, o.CURR_SUM_N NetAmount, o.CURR_VAT VatAmount, ";

            if (Settings.FactoringOnly)
            {
                commandText += "CASE WHEN (o.IFACTORINGSTATUS <= 0) ";

                if (string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria) == false)
                {
                    commandText += "OR (" + Settings.NoInvoiceMonitoringCriteria + ") ";
                }

                commandText += "THEN 1 ELSE 0 END NoMonitoring, ";
            }
            else if (string.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria) == false)
            {
                commandText += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
            }

            if (string.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria) == false)
            {
                commandText += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
            }

            commandText += "RTRIM(ISNULL(o.REFERENCE, l.DESCRIPTION)) Text, CRINVOICEID CreditInvoiceNumber, RTRIM(ISNULL(o.KID, l.KID)) KID, CASE WHEN (NOT p.PAYTERMID IN (2,3)) ";

            if (string.IsNullOrEmpty(Settings.CashInvoiceCriteria) == false)
            {
                commandText += " OR (" + Settings.CashInvoiceCriteria + ")";
            }

            commandText += " THEN 1 ELSE 0 END AS CashInvoice";

            // Every row is one ledger line joined to its transaction header.
            commandText += " FROM [{0}].[{1}].[G_MAINL] l" +
                " INNER JOIN [{0}].[{1}].[G_MAIN] main ON main.MAINID = l.MAINID";

            if (exportOpenOnly)
            {
                // The inner join keeps only lines that belong to a match group.
                commandText += " INNER JOIN [{0}].[{1}].[G_MAINLMATCH] m ON m.MATCHID = l.MATCHID";
            }

            // Orders are joined only for ACCREGID 1 and 3. For other rows, the inv self-join looks
            // for an account-1510 line of the same contact, with the same invoice id, whose header
            // has ACCREGID 1 or 3; it supplies inv_INVOICEID.
            commandText += " left outer join [{0}].[{1}].[G_ORDER] o ON l.LINKID = o.LINKID and l.CONTID = o.CONTID and main.ACCREGID IN (1, 3) " + 
                " left outer join [{0}].[{1}].[G_CONTAC] c on l.CONTID = c.CONTID " + 
                " left outer join [{0}].[{1}].[G_MAINL] inv ON NOT main.ACCREGID IN (1, 3) AND inv.CONTID = l.CONTID AND inv.ACCID=1510 AND inv.INVOICEID IS NOT NULL AND inv.INVOICEID <> '' AND inv.INVOICEID = ISNULL(CAST(o.INVOICEID as nvarchar), CAST(l.INVOICEID as nvarchar)) AND inv.MAINID IN (SELECT MAINID FROM [{0}].[{1}].[G_MAIN] invmain WHERE ACCREGID IN (1,3) AND inv.MAINID = invmain.MAINID)" + 
                " left outer join [{0}].[{1}].[G_DELI] a ON a.SOURCEID = c.CONTID AND a.SourceType=1 AND a.ADRTYPE = 2 AND a.Standard=1 " + 
                " left outer join [{0}].[{1}].[G_COUNTRY] aCtry ON aCtry.COUNTRYID = a.DATA56" +
                "\tleft outer join [{0}].[{1}].[G_CLISYS] lang ON lang.NR = ISNULL(o.REPLANGUAGEID, c.DATA55) AND lang.ID=55 " + 
                "left outer join [{0}].[{1}].[G_CLISYS] dep ON dep.NR = ISNULL(o.DATA15, c.DATA15) AND dep.ID=15 " + 
                "left outer join [{0}].[{1}].[G_PAYTERML] p on p.PAYTERMLINEID = ISNULL(o.DATA4, l.DATA4) " + 
                "left outer join [{0}].[{1}].[G_CURRENCY] cur on cur.CURRENCYID = l.CURRENCYID ";

            // Supplier mode reads account 2410 lines that have a vendor id, and customer mode
            // reads account 1510 lines that have a customer id.
            if (Settings.UseSupplierTransactions)
            {
                commandText += "LEFT OUTER JOIN [{0}].[{1}].[G_BANKACC] b ON b.PK_BANKACCID = c.FK_BANKACC " +
                    "WHERE l.ACCID = 2410 and c.VENDID IS NOT NULL";
            }
            else
            {
                commandText += "WHERE l.ACCID = 1510 and c.CUSTID IS NOT NULL";
            }

            if (exportOpenOnly)
            {
                // For open items, the match group must have a non-zero sum and no closing line.
                commandText += " AND m.SUM <> 0 AND m.MAINLID_CLOSED IS NULL";
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " and (" + Settings.SqlFilter + ")";
            }

            if (filter != null)
            {
                commandText += " and (" + filter + ")";
            }

            // The temporary filter from FindOpenInterestNotes is added last, after the settings
            // and range filters.
            if (_customFilter != null)
            {
                commandText += " and (" + _customFilter + ")";
            }

            // Here StartDate limits only the accounting year, so every line in the start year is
            // included, however early in that year.
            if (Settings.StartDate.HasValue)
            {
                commandText += string.Format(" AND main.ACCYEAR >= {0}", Settings.StartDate.Value.Year);
            }

            commandText += " order by ISNULL(CAST(o.INVOICEID as nvarchar), CAST(main.TRANSID as nvarchar))";
            // The order key sorts the order invoice id when present, else the transaction id, both
            // as nvarchar text.
            commandText = string.Format(commandText, dbName, Settings.ObjectOwner);

            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// Builds the order-line query for the given invoices; it returns null when UseTransactions
        /// is on or GetInvoiceLines is off.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction,
            Invoice[] invoices)
        {
            if (Settings.UseTransactions)
            {
                return null;
            }
            

            if (!Settings.GetInvoiceLines)
            {
                return null;
            }

            var commandText = string.Format(@"SELECT 
                            o.INVOICEID InvoiceNumber,
                            o.LINKID,
                            l.PRODID ProductNumber,
                            l.QTYINV Quantity, 
                            l.PRODDESC Text,
                            l.PRODMEMO Text2, 
                            (CASE WHEN l.PRODUNIT = '(Ingen)' THEN NULL ELSE l.PRODUNIT END) UnitCode, 
                            l.CURR_PRICE NetUnitPrice, 
                            l.DISCOUNT DiscountPercentage, 
                            (CASE WHEN o.BRUTTO=1 THEN (l.CURR_SUM - l.CURR_VAT) ELSE l.CURR_SUM END) NetAmount, 
                            l.CURR_VAT VatAmount, 
                            (CASE WHEN o.BRUTTO=1 THEN l.CURR_SUM ELSE (l.CURR_SUM + l.CURR_VAT) END) Amount,
                            l.DATEDELIV Date,
                            l.ACCID SalesAccount,
                            l.VATRATE VatPercentage, 
                            l.LINKEDLINE LinkedLineId
                            FROM [{0}].[{1}].[G_ORDERL] l
                            INNER JOIN [{0}].[{1}].[G_ORDER] o ON o.LINKID = l.LINKID",
                connection.Database,
                Settings.ObjectOwner);

            // The IN list is built from each invoice's Number, so the invoices array must not be
            // empty for the SQL to be valid.
            commandText += string.Format(" WHERE o.INVOICEID > 0 AND o.INVOICEID IN ({0})", string.Join(",", invoices.Select(i => i.Number.ToString()).ToArray()));

            // Lines from different invoices come back mixed, sorted only by line number;
            // FindInvoiceByLine sends each one to its invoice by LINKID.
            commandText += " ORDER BY l.LINENUMBER";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// Looks up the invoice whose LINKID property equals the line's LINKID; SingleOrDefault
        /// returns null when none matches and throws if two invoices share a LINKID.
        /// </summary>
        protected override Invoice FindInvoiceByLine(IDataReader invoiceLineReader, IEnumerable<Invoice> invoices)
        {
            return invoices.SingleOrDefault(i => i.PropertiesDictionary.ContainsKey("Mamut.G_ORDER.LINKID") &&
                                        i.PropertiesDictionary["Mamut.G_ORDER.LINKID"] == invoiceLineReader.ReadString("LINKID"));
        }

        /// <summary>
        /// With GetPaymentLedgerTransactions, all rows of one payment voucher are merged into one
        /// payment that carries every row as a ledger transaction; otherwise the base payments pass
        /// through unchanged. Being an iterator, it runs nothing until enumerated.
        /// </summary>
        public override IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            if (Settings.GetPaymentLedgerTransactions)
            {
                // The base rows are converted to the service Invoice type, one per ledger line
                // that the BRUTTO query returned.
                var payments = base.FetchPaymentRanges(ranges).AsWcfVouchers(true, true);

                // Rows sharing NumberFormatted and Number belong to one voucher.
                foreach (var group in payments.GroupBy(p => new { p.NumberFormatted, p.Number }))
                {
                    var numberFormatted = group.Key.NumberFormatted;
                    var number = group.Key.Number;

                    // Rows with a Debtor are the customer lines; rows without one are treated as
                    // general-ledger lines.
                    var debtorSpecific = group.Where(v => v.Debtor != null).ToCollection();
                    // With exactly one customer line, that row becomes the payment. Otherwise a
                    // new Payment is built: with customer lines, their sum and latest date; with
                    // none, only positive rows are summed, so rows of +800 and -800 give 800.
                    var payment = debtorSpecific.Count == 1
                        ? debtorSpecific.Single()
                        : new Invoice
                        {
                            VoucherType = VoucherType.Payment,
                            NumberFormatted = numberFormatted,
                            Number = number,
                            Amount = debtorSpecific.Any() 
                                ? debtorSpecific.Sum()
                                : group.Where(v => v.Amount > 0).Sum(),
                            InvoiceNumber = debtorSpecific.TrySingleNotNullOrWhiteSpace(r => r.InvoiceNumber),
                            Date = debtorSpecific.Any() 
                                ? (from d in debtorSpecific select d.Date).Max() 
                                : (from v in @group select v.Date).Max(),
                            Currency = group.TrySingleNotNullOrWhiteSpace(r => r.Currency),
                            DateDue = (from d in debtorSpecific select d.DateDue).Max(),
                            Kid = debtorSpecific.TrySingleNotNullOrWhiteSpace(r => r.Kid)
                        };

                    // Every row of the group, including the one chosen as the payment, becomes a
                    // ledger transaction numbered with the voucher's formatted number.
                    payment.LedgerTransactions = (from v in @group
                                                  select new LedgerTransaction
                                                  {
                                                      Currency = v.Currency,
                                                      Date = v.Date,
                                                      DateDue = v.DateDue,
                                                      Kid = v.Kid,
                                                      VoucherType = v.VoucherType,
                                                      VoucherNumber = numberFormatted,
                                                      InvoiceNumber = v.InvoiceNumber,
                                                      Text = v.Text
                                                  }.Apply(t =>
                                                  {
                                                      // Customer rows post to the debtor's number in the
                                                      // debtor ledger.
                                                      if (v.Debtor != null)
                                                      {
                                                          t.AccountNumber = v.Debtor.Number;
                                                          t.LedgerType = LedgerType.Debtor;
                                                          t.Debtor = v.Debtor;
                                                      }
                                                      else
                                                      {
                                                          // Other rows post to the account saved by GetPayment
                                                          // in the GeneralLedgerAccountNumber property.
                                                          t.AccountNumber = v.Properties.TryGet("GeneralLedgerAccountNumber");
                                                          t.LedgerType = LedgerType.GeneralLedger;
                                                      }

                                                      // The signed amount is left for SetAmount to turn
                                                      // into debit or credit.
                                                      t.SetAmount(v.Amount);
                                                  })).ToArray();

                    // The helper property is removed from the outgoing payment; with null
                    // properties this stays null.
                    payment.Properties = payment.Properties?.Where(p => p.Key != "GeneralLedgerAccountNumber").ToArray();

                    // One payment is produced per group.
                    yield return payment;
                }
            }
            else
            {
                // Without ledger transactions, the base payments are yielded unchanged.
                foreach (var invoice in base.FetchPaymentRanges(ranges))
                {
                    yield return invoice;
                }
            }
        }

        /// <summary>
        /// Builds the payment query. The range is given as TRANSID, or as a nine-digit accounting
        /// year plus TRANSID value, and Amount is positive for credits in both modes.
        /// </summary>
        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
        {
            var commandText = "SELECT";

            // MaximumRows becomes a TOP clause, so any rows beyond it are never read.
            if (Settings.MaximumRows.HasValue)
            {
                commandText += " TOP " + Settings.MaximumRows.Value;
            }

            commandText +=
                " \r\n\r\nmain.LEADINGCHAR NumberPrefix, \r\nmain.TRANSID PaymentNumber, \r\nmain.ACCYEAR AccountingYear, \r\nl.MAINLID SourceEntryId,\r\nISNULL(l.PAYDATE,main.REGDATE) PaymentDate,\r\nl.INVOICEID InvoiceNumber,\r\nRTRIM(cur.ISOCODE) CurrencyCode, ";

            // Ledger mode reads every line's account and BKREDIT minus BDEBET; the other mode
            // negates CURRENCYSUM.
            if (Settings.GetPaymentLedgerTransactions)
            {
                commandText += "l.ACCID GeneralLedgerAccountNumber, (l.BKREDIT-l.BDEBET) Amount, ";
            }
            else
            {
                commandText += "-l.CURRENCYSUM Amount, ";
            }

            commandText += @"l.KID KID, 
RTRIM(l.DESCRIPTION) Text, 
RTRIM(c.Name) Name,
c.CUSTID CustomerNumber,
c.PHONE1 Phone, 
c.EMAIL Email
        FROM [{0}].[{1}].[G_MAINL] l
        INNER JOIN [{0}].[{1}].[G_MAIN] main ON main.MAINID = l.MAINID 
        LEFT OUTER JOIN [{0}].[{1}].G_CONTAC c on l.CONTID = c.CONTID
        left outer join [{0}].[{1}].G_CURRENCY cur on cur.CURRENCYID = l.CURRENCYID 
        WHERE ";

            // Ledger mode takes every BRUTTO line. The other mode takes paid account-1510 lines
            // unless their invoice id matches an order whose payment term id is outside (2,3).
            if (Settings.GetPaymentLedgerTransactions)
            {
                commandText += "l.BRUTTO = 1 ";
            }
            else
            {
                // The CASE turns INVOICEID into a number only when ISNUMERIC accepts it and it has
                // no dot or comma; any other value is compared as 0.
                commandText +=
                    @"l.PAYDATE IS NOT NULL AND l.ACCID = 1510 AND NOT EXISTS 
                                                        (SELECT o.INVOICEID FROM [{0}].[{1}].G_ORDER o 
                                                        left outer join [{0}].[{1}].[G_PAYTERML] p on o.DATA4 = p.PAYTERMLINEID
                                                        WHERE o.INVOICEID = (CASE WHEN ISNUMERIC(l.INVOICEID) = 1 AND l.INVOICEID NOT LIKE '%.%' AND l.INVOICEID NOT LIKE '%,%' THEN l.INVOICEID ELSE 0 END) AND p.PAYTERMID not in (2,3))";
            }

            // The number format with an empty argument gives the prefix, so "P{0}" limits
            // LEADINGCHAR to 'P'; quotes are doubled before the prefix is inlined.
            if (!string.IsNullOrEmpty(range.NumberFormat))
            {
                commandText += " and main.LEADINGCHAR = '" + EscapeSqlString(string.Format(range.NumberFormat, string.Empty)) + "'";
            }

            // A nine-digit lower bound such as 123400042 is split into year 1234 and number 42,
            // which gives "ACCYEAR > 1234 or (ACCYEAR = 1234 and TRANSID >= 42)".
            if (range.From.HasValue)
            {
                var rangeYear = GetPaymentRangeYear(range.From.Value);
                if (rangeYear.HasValue)
                {
                    commandText += string.Format(" and (main.ACCYEAR > {0} or (main.ACCYEAR = {0} and main.TRANSID >= {1}))", rangeYear, GetPaymentRangeNumber(range.From.Value));
                }
                else
                {
                    // Any other length, such as 42, bounds TRANSID alone across all years.
                    commandText += string.Format(" and main.TRANSID >= {0}", GetPaymentRangeNumber(range.From.Value));
                }
            }

            // The upper bound mirrors the lower one, using < and <=.
            if (range.To.HasValue)
            {
                var rangeYear = GetPaymentRangeYear(range.To.Value);
                if (rangeYear.HasValue)
                {
                    commandText += string.Format(" and (main.ACCYEAR < {0} or (main.ACCYEAR = {0} and main.TRANSID <= {1}))", rangeYear, GetPaymentRangeNumber(range.To.Value));
                }
                else
                {
                    commandText += string.Format(" and main.TRANSID <= {0}", GetPaymentRangeNumber(range.To.Value));
                }
            }

            if (!string.IsNullOrEmpty(Settings.SqlFilter))
            {
                commandText += " AND (" + Settings.SqlFilter + ") ";
            }

            // The start date applies to the registration date in ledger mode and to the pay date
            // otherwise, formatted with the invariant culture.
            if (Settings.StartDate.HasValue)
            {
                if (Settings.GetPaymentLedgerTransactions)
                {
                    commandText += string.Format(" AND main.REGDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    commandText += string.Format(" AND l.PAYDATE >= '{0}'", Settings.StartDate.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            // Rows are sorted by TRANSID only, so one number from several years appears together.
            commandText += " ORDER BY main.TRANSID";
            commandText = string.Format(commandText, connection.Database, Settings.ObjectOwner);

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// Returns the TRANSID part of a range value that GetPaymentRangeYear splits.
        /// </summary>
        private static long GetPaymentRangeNumber(long rangeNumber)
        {
            var number = rangeNumber.ToString("0", CultureInfo.InvariantCulture);

            // Only nine-character values are split, and the last five characters are the number:
            // 123400042 gives 42; any other length is returned unchanged.
            if (number.Length == 9)
            {
                return Convert.ToInt32(number.Substring(4));
            }

            return rangeNumber;
        }

        /// <summary>
        /// Returns the first four characters of a nine-character range value as the year (123400042
        /// gives 1234), or null for any other length.
        /// </summary>
        private static int? GetPaymentRangeYear(long rangeNumber)
        {
            var number = rangeNumber.ToString("0", CultureInfo.InvariantCulture);

            if (number.Length == 9)
            {
                return Convert.ToInt32(number.Substring(0, 4));
            }

            return null;
        }

        /// <summary>
        /// Doubles single quotes for inlining into SQL string literals: a'b becomes a''b, and null
        /// stays null.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Removes the vouchers whose NumberFormatted appears among the synchronization references
        /// parsed from booked ledger descriptions, searching only the years of the vouchers' dates.
        /// </summary>
        public IList<T> FilterOutBookedVouchers<T>(IDbConnection connection, IDbTransaction transaction, IList<T> vouchers) where T : IVoucher
        {
            if (vouchers == null)
            {
                throw new ArgumentNullException("vouchers");
            }

            var foundVouchers = new List<string>();
            // An empty list skips the database call and is returned as an empty copy.
            if (vouchers.Any())
            {
                foundVouchers.AddRange(GetExistingIcsVoucherNumbers(connection,
                                                                    transaction,
                                                                    vouchers.Select(v => v.NumberFormatted).ToArray(),
                                                                    vouchers.Select(v => v.Date.Year).ToArray()));
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug(foundVouchers.Count.ToString() + " vouchers are already booked");
            }

            // The comparison is exact and case-sensitive on NumberFormatted, and the result is a
            // new list.
            return vouchers.Where(v => !foundVouchers.Contains(v.NumberFormatted)).ToList();
        }

        /// <summary>
        /// Removes interest notes that are already booked; vouchers of every other type pass
        /// through unchecked.
        /// </summary>
        public IEnumerable<IMamutTransaction> FilterOutBookedInterestNotes(IEnumerable<IMamutTransaction> transactions)
        {
            // The input is materialised once, because it is filtered twice and enumerated again by
            // the caller.
            var allInterestNotes = transactions as IList<IMamutTransaction> ?? transactions.ToList();
            var interestNotes = allInterestNotes.Where(t => t.VoucherType == VoucherType.InterestNote).ToList();
            var foundInterestNotes = new List<string>();

            // A database connection is opened only when there is at least one interest note to
            // check.
            if (interestNotes.Any())
            {
                using (var connection = CreateConnection())
                {
                    connection.Open();

                    using (var transaction = BeginTransaction(connection))
                    {
                        foundInterestNotes.AddRange(GetExistingIcsVoucherNumbers(connection,
                                                                                 transaction,
                                                                                 interestNotes.Select(n => n.VoucherNumber).ToArray(),
                                                                                 interestNotes.Select(n => n.Date.Year).ToArray()));
                    }
                }
            }

            // The filter runs lazily over the materialised list when the caller enumerates it.
            return allInterestNotes.Where(t => t.VoucherType != VoucherType.InterestNote || !foundInterestNotes.Contains(t.VoucherNumber));
        }

        /// <summary>
        /// Returns the synchronization references of booked ledger lines whose description ends
        /// with "(ICS #number)" for one of the numbers, restricted to the given accounting years.
        /// </summary>
        private IEnumerable<string> GetExistingIcsVoucherNumbers(IDbConnection connection, IDbTransaction transaction, IEnumerable<string> vouchers, IEnumerable<int> years)
        {
            // Duplicate numbers and years are removed, so each condition and each year appears
            // once.
            var foundVouchers = vouchers.Distinct().ToArray();
            var distinctYears = years.Distinct().ToArray();

            // For number 123 this produces LIKE '%(ICS #123)', so the tag must come at the very
            // end of the description.
            var equalityChecks = foundVouchers.Select(number => "(l.DESCRIPTION LIKE '%(ICS #" + EscapeSqlString(number) + ")')").ToList();
            var result = new List<string>();

            // The conditions are sent in batches of 20 OR terms, one query per batch; an empty
            // list sends no query.
            foreach (var list in equalityChecks.Chunk(20))
            {
                var command = connection.CreateCommand();
                command.Transaction = transaction;

                try
                {
                    if (Settings.CommandTimeout.HasValue)
                    {
                        command.CommandTimeout = Settings.CommandTimeout.Value;
                    }

                    // GROUP BY collapses identical descriptions, so a tag that is repeated across
                    // lines is read once.
                    var commandText = "SELECT DESCRIPTION FROM [{0}].[{1}].[G_MAINL] l WHERE (" + string.Join(" OR ", list) +
                                      ") AND Accyear IN (" + string.Join(", ", distinctYears) + ") GROUP BY DESCRIPTION";
                    command.CommandText = string.Format(commandText, connection.Database, Settings.ObjectOwner);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string invoiceNumber;
                            string synchronizationReference;
                            VoucherType voucherType;
                            // A description that matches the LIKE pattern but that
                            // IsIcsBookedVoucher does not accept adds nothing.
                            if (LocalizationUtilities.IsIcsBookedVoucher(reader.ReadString("DESCRIPTION"), out invoiceNumber, out synchronizationReference, out voucherType))
                            {
                                result.Add(synchronizationReference);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown with the command text for diagnosis, keeping the
                    // original as the inner exception.
                    throw new Exception("Failed to filter out booked transactions " + Environment.NewLine + command.CommandText, ex);
                }
            }

            // The list may contain duplicates when several descriptions parse to the same
            // reference.
            return result;
        }

        /// <summary>
        /// Finds open interest-note ledger lines whose description contains " number (ICS #" for
        /// any of the given invoice numbers. The work is done in batches of 20 through the normal
        /// invoice fetch, with matching switched off.
        /// </summary>
        public List<Invoice> FindOpenInterestNotes(string[] invoiceNumbers)
        {
            // Each condition needs a space before the invoice number and the tag right after it,
            // so number 55 does not match text containing 155.
            var equalityChecks = invoiceNumbers.Select(invoiceNumber => "(l.DESCRIPTION LIKE '% " + EscapeSqlString(invoiceNumber) + " (ICS #%)')").ToList();
            var result = new List<Invoice>();

            foreach (var list in equalityChecks.Chunk(20))
            {
                // This instance state steers the next fetch, so this method must not run at the
                // same time as other reads on the same instance.
                this._customFilter = string.Join(" OR ", list.ToArray());
                this._disableMatching = true;

                // Only InterestNote results that carry an invoice number are kept; the finally
                // block clears the filter and the matching flag even when the fetch throws.
                try
                {
                    // Get all open transactions matching the invoice list
                    result.AddRange(this.FetchInvoices(new Range((long?)null, null), true).Cast<Invoice>().Where(i => i.VoucherType == VoucherType.InterestNote && string.IsNullOrEmpty(i.InvoiceNumber) == false));
                }
                finally
                {
                    this._customFilter = null;
                    this._disableMatching = false;
                }
            }

            Log.DebugFormat("Found " + result.Count + " interest notes for invoice numbers " + string.Join(", ", invoiceNumbers));

            return result;
        }

        /// <summary>
        /// Links ledger lines to one match: the first id is linked alone and returns a MatchId,
        /// then every other id is linked with that MatchId, all in one committed transaction.
        /// </summary>
        public void MatchLedgers(IEnumerable<string> sourceEntryIds)
        {
            using (var connection = CreateConnection())
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                {
                    // The input is materialised once because it is checked and then read twice.
                    var collection = sourceEntryIds as IList<string> ?? sourceEntryIds.ToList();

                    // Null or empty ids are rejected before any SQL runs; an empty collection
                    // makes First throw.
                    if (collection.Any(string.IsNullOrEmpty))
                    {
                        throw new Exception("SourceEntryId can not be null or empty");
                    }

                    // The first id's own link creates the match that the remaining ids join.
                    var master = collection.First();
                    var slaves = collection.Skip(1).ToList();

                    var command = connection.CreateCommand();
                    command.Transaction = transaction;
                    command.CommandText = string.Format("exec Acc_LedgerLink '{0}', null, null, 1; select MatchId from G_MAINL where Mainlid = '{0}';", EscapeSqlString(master));
                    // ExecuteScalar returns the first column of the first row of the batch's first
                    // result set, which is then written into each of the other ids' calls.
                    var matchId = command.ExecuteScalar();

                    if (slaves.Any())
                    {
                        command = connection.CreateCommand();
                        command.Transaction = transaction;
                        // All the other ids go out in one batch; with a single id this step is
                        // skipped.
                        command.CommandText = string.Join(";", slaves.Select(slave => string.Format("exec Acc_LedgerLink '{0}', {1}, null, 0; ", EscapeSqlString(slave), matchId)));
                        command.ExecuteScalar();
                    }

                    // Nothing is written unless every call succeeds and Commit is reached.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Finds the match group of the untagged invoice line on account 1510 that has the interest
        /// note's customer and invoice number.
        /// </summary>
        public int? MatchIdForInterestNote(IMamutTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }

            if (transaction.VoucherType != VoucherType.InterestNote)
            {
                throw new Exception("Invalid voucher type " + transaction.VoucherType);
            }

            // Returns null when the note opts out of matching or has no customer or vendor id.
            if (transaction.DisableMatching || transaction.Custvendid == null)
            {
                return null;
            }

            using (var connection = CreateConnection())
            {
                connection.Open();

                // TOP 1 with ascending MAINLID returns the line with the lowest MAINLID, and lines
                // carrying an "(ICS #" tag are skipped.
                var command = connection.CreateCommand();

                // Find MatchId for the last invoice transaction (non-interest note) matching the account and invoice number
                var commandText = "SELECT TOP 1 l.MATCHID FROM [{0}].[{1}].[G_MAINL] l WHERE l.CUSTVENDID = " + transaction.Custvendid + " AND l.INVOICEID = '" + EscapeSqlString(transaction.InvoiceNumber) + "' AND l.ACCID = '1510' AND NOT l.Description LIKE '%(ICS #%)'" +
                    "ORDER BY MAINLID";

                command.CommandText = string.Format(commandText, connection.Database, Settings.ObjectOwner);

                // A missing row or a value that converts to 0 both end up as 0 here.
                var matchId = command.ExecuteScalar().TryGet(s => s.ToString()).ToInt32Safe();
                // A zero match id is reported as null.
                var returnValue = matchId == 0 ? (int?)null : matchId;
                Log.DebugFormat("MatchIdForInterestNote returned {0} for voucher {1} on account {2}", returnValue?.ToString() ?? "null", transaction.VoucherNumber , transaction.AccountNumber);
                return returnValue;
            }
        }

        /// <summary>
        /// Books a batch of payments as one balanced voucher: a bank line for the total and one
        /// debtor line per payment, after removing payments already booked and resolving missing
        /// invoices by KID.
        /// </summary>
        protected override BookPaymentsResult DeliverVouchers(IEnumerable<IVoucher> vouchers, IDbConnection connection, IDbTransaction transaction)
        {
            // Converted to the service Invoice type so that KID matching can fill InvoiceNumber
            // and Debtor in place.
            IList<Invoice> payments = vouchers.Select(v => v.AsWcfVoucher(true, true)).ToList();

            // Every voucher must be a payment.
            if (payments.Any(v => v.VoucherType != VoucherType.Payment))
            {
                throw new NotSupportedException("Only payments are supported");
            }

            // Empty currencies are ignored, but at most one distinct non-empty currency is
            // accepted.
            if (payments.Select(v => v.Currency).Where(currency => !string.IsNullOrEmpty(currency)).Distinct().Count() > 1)
            {
                throw new Exception("Multiple currencies are not supported");
            }

            // Payments whose formatted number already appears in a booked ledger tag are dropped.
            payments = FilterOutBookedVouchers(connection, transaction, payments);

            if (payments.Count > 0)
            {
                // After this call, every payment that lacked an invoice number or debtor number
                // has both taken from the invoice with its KID.
                MatchPaymentsByKid(payments, connection, transaction);

                // For payments of 100 and 50 the total is 150: the bank line is credited 150, and
                // the two debtor lines are debited 100 and 50, so the voucher balances.
                var totalAmount = payments.Sum(v => v.Amount);

                // The bank line is dated with the latest payment date and carries no currency or
                // voucher number.
                var postings = new List<LedgerTransaction>
                {
                    new LedgerTransaction
                    {
                        VoucherType = VoucherType.Payment,
                        AccountName = Translations.Bank,
                        AccountNumber = "1930",
                        Currency = null,
                        VoucherNumber = null,
                        Date = payments.Max(v => v.Date),
                        LedgerType = LedgerType.GeneralLedger,
                        InvoiceNumber = null,
                        Text = Translations.BatchSum,
                        Kid = null,
                        ProjectCode = null,
                        DateDue = null,
                        VoucherTypeCode = null,
                        DepartmentCode = null,
                        AmountClass = AmountClass.Nothing,
                        Credit = totalAmount > 0 ? totalAmount : 0,
                        Debit = totalAmount < 0 ? -totalAmount : 0,
                        VatClass = VatClass.None,
                        TaxCode = null
                    }
                };

                // Each debtor line takes the opposite side to the bank line, so a negative payment
                // is credited to the debtor.
                foreach (var payment in payments)
                {
                    // Payment.Debtor must be set here; KID matching guarantees this only for
                    // payments it resolved.
                    postings.Add(new LedgerTransaction
                    {
                        VoucherType = payment.VoucherType,
                        AccountNumber = payment.Debtor.Number,
                        Date = payment.Date,
                        LedgerType = LedgerType.Debtor,
                        InvoiceNumber = payment.InvoiceNumber,
                        Text = Translations.PaymentInvoiceX.FormatString(payment.InvoiceNumber, payment.NumberFormatted),
                        Kid = payment.Kid,
                        ProjectCode = payment.ProjectCode,
                        DateDue = null,
                        Credit = payment.Amount < 0 ? -payment.Amount : 0,
                        Debit = payment.Amount > 0 ? payment.Amount : 0,
                        VoucherNumber = payment.NumberFormatted,
                        Currency = null,
                    });
                }

                // The postings are booked through the same BookTransactions path, which creates
                // the booking API.
                BookTransactions(postings, null);
            }

            // Always returns null.
            return null;
        }

        /// <summary>
        /// For invoice numbers that have one open invoice and at least one open interest note,
        /// either matches the interest notes alone or books three fee and interest lines. The
        /// choice depends on how the payments compare with the invoice remainder and with the
        /// total.
        /// </summary>
        [Obsolete("No longer needed with the Zentarex solution")]
        private void CleanUpAfterBookingPayments(IEnumerable<string> invoiceNumbers)
        {
            IVoucher[] invoices;
            try
            {
                // Matching is switched off for the fetch and restored in the finally block even
                // when the fetch throws.
                _disableMatching = true;
                // The full open-item range is read, and only vouchers whose invoice number is in
                // the given list are kept.
                invoices = FetchOpenInvoices(new List<Range>
                {
                    new Range((long?)null, null)
                })
                .Where(o => invoiceNumbers.Any(invoiceNumber => invoiceNumber == o.InvoiceNumber))
                .ToArray();
            }
            finally
            {
                _disableMatching = false;
            }

            // Only invoice numbers that have more than one open voucher are considered.
            foreach (var invoiceGroup in invoices.GroupBy(e => e.InvoiceNumber).Where(g => g.Count() > 1))
            {
                // The steps below run only when exactly one voucher is an Invoice and at least one
                // is an InterestNote.
                var originalInvoices = invoiceGroup.Where(i => i.VoucherType == VoucherType.Invoice).ToArray();
                var interestNotes = invoiceGroup.Where(i => i.VoucherType == VoucherType.InterestNote).ToArray();

                // only interest not is processed and impacted
                if (originalInvoices.Count() == 1 && interestNotes.Any())
                {
                    // Remainders are used where present and amounts otherwise; payments are
                    // negated, so an open payment of -1050 counts as 1050.
                    var postDate = invoiceGroup.Max(v => v.Date);
                    // With an invoice remainder of 1000 and interest notes of 60 and 40, the total
                    // is 1100 and the interest total is 100.
                    var totalAmount = originalInvoices.Concat(interestNotes).Sum(i => i.Remainder.GetValueOrDefault(i.Amount));
                    var totalInterestAmount = interestNotes.Sum(i => i.Remainder.GetValueOrDefault(i.Amount));
                    var lastInterestNoteWithHighestVoucherNumber = interestNotes.OrderBy(i => i.SynchronizationReference, new NumberSortComparer()).Last();
                    var originalInvoiceAmount = originalInvoices.Single().Remainder.GetValueOrDefault(originalInvoices.Single().Amount);
                    // A payment sum equal to the invoice remainder leads to matching; a payment
                    // sum above it and no higher than the total leads to the three postings.
                    var payments =
                        -invoiceGroup.Where(i => i.VoucherType == VoucherType.Payment).Sum(i => i.Remainder.GetValueOrDefault(i.Amount));

                    // Operation was a pure swap operation, management wants this to be accounted for in 1510 as original
                    if (payments == originalInvoiceAmount)
                    {
                        // Simply generate a match for the entire group and call it a day, only linking the interest note will probably not work
                        foreach (var interestNote in interestNotes)
                        {
                            // Each interest note is linked on its own, so each call creates a
                            // separate match for one line.
                            MatchLedgers(new[] { interestNote.SourceEntryId });
                        }
                    }
                    else if (payments <= totalAmount && payments > originalInvoiceAmount)
                    {
                        // Continuing the example, payments of 1050 fall between 1000 and 1100, so
                        // the three postings are built here.
                        var transactions = new List<ILedgerTransaction>();

                        // Special case when payments triggers a fee and not all of the fee is reimbursed
                        // Copy the original invoice line to balance things out
                        var originalInvoice = originalInvoices.Single();
                        // The first posting is credited the full interest total when positive, and
                        // is debited the negated amount when negative.
                        transactions.Add(new MamutTransactionWrapper(new LedgerTransaction
                        {
                            InvoiceNumber = originalInvoice.InvoiceNumber,
                            VoucherType = VoucherType.Payment,
                            LedgerType = LedgerType.Debtor,
                            AccountNumber = originalInvoice.Debtor.Number,
                            Credit = totalInterestAmount > 0 ? totalInterestAmount : 0,
                            Debit = totalInterestAmount < 0 ? -totalInterestAmount : 0,
                            Currency = originalInvoice.Currency,
                            Date = postDate,
                            Text = Translations.FeeAndInterestInvoiceX.FormatString(originalInvoice.InvoiceNumber, "-" + lastInterestNoteWithHighestVoucherNumber.SynchronizationReference)
                        }.AsLedgerTransaction(), null, null, null));

                        // This uses the invoice's Amount rather than its remainder: with an amount
                        // of 1000 and payments of 1050, the amount here is 50.
                        var amountForTheInterestNote = payments - originalInvoice.Amount;
                        transactions.Add(new MamutTransactionWrapper(new LedgerTransaction
                        {
                            InvoiceNumber = originalInvoice.InvoiceNumber,
                            VoucherType = VoucherType.Payment,
                            LedgerType = LedgerType.Debtor,
                            AccountNumber = originalInvoice.Debtor.Number,
                            Credit = amountForTheInterestNote > 0 ? amountForTheInterestNote : 0,
                            Debit = amountForTheInterestNote < 0 ? -amountForTheInterestNote : 0,
                            Currency = originalInvoice.Currency,
                            Date = postDate,
                            Text = Translations.FeeAndInterestInvoiceX.FormatString(originalInvoice.InvoiceNumber, "-" + lastInterestNoteWithHighestVoucherNumber.SynchronizationReference)
                        }.AsLedgerTransaction(), null, null, null)
                        {
                            // The match id is taken from the group containing the original
                            // invoice; when no group contains it, FirstOrDefault gives key 0.
                            MatchId = _invoicesByMatchId.Where(v => v.Value.Any(u => u.VoucherType == VoucherType.Invoice &&
                                                                                    u.InvoiceNumber == originalInvoice.InvoiceNumber)).Select(i => i.Key).FirstOrDefault()
                        });

                        // The remaining interest, 100 minus 50 in the example, goes on the debit
                        // side when positive.
                        var remainingAmount = totalInterestAmount - amountForTheInterestNote;
                        transactions.Add(new MamutTransactionWrapper(new LedgerTransaction
                        {
                            InvoiceNumber = originalInvoice.InvoiceNumber,
                            VoucherType = VoucherType.Payment,
                            LedgerType = LedgerType.Debtor,
                            AccountNumber = originalInvoice.Debtor.Number,
                            Credit = remainingAmount < 0 ? -remainingAmount : 0,
                            Debit = remainingAmount > 0 ? remainingAmount : 0,
                            Currency = originalInvoice.Currency,
                            Date = postDate,
                            Text = Translations.FeeAndInterestInvoiceX.FormatString(originalInvoice.InvoiceNumber, lastInterestNoteWithHighestVoucherNumber.SynchronizationReference)
                        }.AsLedgerTransaction(), null, null, null));

                        // Make sure the amount posted balances - if there is a diff the tool author did something wrong
                        if (transactions.Sum(t => t.GetAmount()) != 0)
                        {
                            throw new Exception("Transactions generated for invoice " + invoiceGroup.Key + " were not balanced");
                        }

                        // Booking runs only after the GetAmount total of the postings has been
                        // checked to be zero.
                        BookTransactions(transactions, null);
                    }
                }
            }
        }

        /// <summary>
        /// Fills InvoiceNumber and Debtor for payments missing either of them by finding the
        /// customer ledger invoice with the same KID, ten KIDs per query.
        /// </summary>
        private void MatchPaymentsByKid(IList<Invoice> payments, IDbConnection connection, IDbTransaction transaction)
        {
            // Every payment must have a KID, even one that is not looked up.
            CheckKidIsSet(payments);

            // Only payments lacking an invoice number or a debtor number are looked up.
            foreach (var paymentsByKid in payments
                .Where(p => String.IsNullOrEmpty(p.InvoiceNumber) || string.IsNullOrEmpty(p.Debtor.TryGet(d => d.Number)))
                .Chunk(10))
            {
                // Quotes in KIDs are doubled before they are placed in the IN list.
                var commandFilter = "l.KID IN ('" + string.Join("','", paymentsByKid.Select(p => EscapeSqlString(p.Kid))) + "')";

                // The ledger-line query is used without the open-only restriction, so all account
                // 1510 lines with those KIDs are read.
                var connectedInvoicesCommand = CreateSelectInvoicesFromTransactionsCommand(
                    connection,
                    transaction,
                    commandFilter,
                    false);

                // This ReadInvoices call is not an open-item read, so it resets _invoicesByMatchId
                // to null.
                var invoices = ReadInvoices(connectedInvoicesCommand, null, false).ToArray();
                foreach (var payment in paymentsByKid)
                {
                    // SingleOrDefault throws when two read rows share the KID, and a missing row
                    // gets the custom error below along with the SQL.
                    var invoice = invoices.SingleOrDefault(i => i.Kid == payment.Kid);
                    if (invoice == null)
                    {
                        throw new Exception("Invoice with KID " + payment.Kid + " was not found" + Environment.NewLine +
                            connectedInvoicesCommand.CommandText);
                    }

                    // The invoice's formatted number becomes the payment's invoice number, so the
                    // debtor posting in DeliverVouchers refers to it.
                    payment.InvoiceNumber = invoice.NumberFormatted;
                    payment.Debtor = invoice.Debtor;
                }
            }
        }

        /// <summary>
        /// Throws for the first voucher with a null or empty KID, using that voucher's ToString in
        /// the message.
        /// </summary>
        private static void CheckKidIsSet(IEnumerable<IVoucher> vouchers)
        {
            var itemWithoutKid = vouchers.FirstOrDefault(v => string.IsNullOrEmpty(v.Kid));
            if (itemWithoutKid != null)
            {
                throw new Exception("KID is not set on " + itemWithoutKid);
            }
        }

        /// <summary>
        /// Reports whether any contact has the given customer id, using a dedicated connection.
        /// </summary>
        public bool Exists(string debtorNumber)
        {
            using (var connection = CreateConnection())
            {
                connection.Open();

                var cmd = connection.CreateCommand();
                // The id is compared as a quoted string, with its quotes doubled first.
                var query = "SELECT TOP 1 CUSTID FROM [{0}].[{1}].[G_CONTAC] WHERE CUSTID = '" + EscapeSqlString(debtorNumber) + "'";
                cmd.CommandText = string.Format(query, connection.Database, Settings.ObjectOwner);

                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        // The first row returns true; no row falls through to false after the
                        // connection is disposed.
                        while (reader.Read())
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to check if customer exists with query '" + cmd.CommandText + "'", ex);
                }
            }

            return false;
        }
    }
}
