/*
 * Reads invoices, payments, batches and ledger lines straight from the ERP's SQL Server tables and
 * hands them to the shared SQL pipeline. Bookings are delegated to the file-import implementation.
 * The base class asks this class for commands (CreateSelect…Command), then calls back per row
 * (GetVoucherType, GetAddress, OnInvoiceRead) and per batch (AddLinesToInvoice).
 * FetchInvoiceRanges then post-processes the collected vouchers. Most behaviour is driven by
 * Settings: UseOrderModule picks order documents over customer transactions, and UseBundles
 * switches to batch and ledger queries. The voucher-type lists parsed in the constructor decide
 * both which rows are queried and how each row is classified.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Galsarix.Ics.Client.Api.VismaBusiness;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Client.Files;
using Galsarix.Ics.Client.Sql.SqlServer;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Sql
{
	public class VismaBusinessImplementation : SqlImplementationBase<VismaBusinessSettings>
	{
		/// <summary>
		/// Only passed on to the file-import implementation in BookTransactions; never used for
		/// reading.
		/// </summary>
		private readonly ICommandProcessor _commandProcessor;
	    private readonly LanguageCodes _languageCodes;
	    /// <summary>
	    /// These four lists hold voucher type codes and are built once in the constructor.
	    /// GetVoucherType tests them in a fixed order, so a code listed in several of them is
	    /// classed by the first match.
	    /// </summary>
	    private readonly ICollection<string> _invoiceVoucherTypes;
	    private readonly ICollection<string> _paymentVoucherTypes;
	    private readonly ICollection<string> _cashInvoicePaymentVoucherTypes;
        private readonly ICollection<string> _interestNoteVoucherTypes;
	    /// <summary>
	    /// Bit mask tested against the customer's CustPref value; 32 is a single bit (binary
	    /// 100000).
	    /// </summary>
	    private const int CustPrefNoReminders = 32;

        public VismaBusinessImplementation(VismaBusinessSettings settings, ICommandProcessor commandProcessor, LanguageCodes languageCodes) : base(settings)
		{
			_commandProcessor = commandProcessor;
	        // languageCodes is required and checked here; commandProcessor and settings are not
	        // checked.
	        _languageCodes = languageCodes ?? throw new ArgumentNullException("languageCodes");
	        // Each setting is a comma-separated list that is split, trimmed and stripped of empty
	        // items, and a null setting gives an empty list. Example: " 1, 2,,3" becomes
	        // {"1","2","3"}.
	        _invoiceVoucherTypes = (settings.VoucherTypes ?? "").Split(new[] { ',' }).Select(v => v.Trim()).Where(v => !v.IsNullOrEmpty()).ToCollection();
            _cashInvoicePaymentVoucherTypes = (settings.CashInvoicePaymentVoucherTypes ?? "").Split(new[] { ',' }).Select(v => v.Trim()).Where(v => !v.IsNullOrEmpty()).ToCollection();
            _paymentVoucherTypes = (settings.PaymentVoucherTypes ?? "").Split(new[] { ',' }).Select(v => v.Trim()).Where(v => !v.IsNullOrEmpty()).ToCollection();
	        _interestNoteVoucherTypes = (settings.InterestNoteVoucherTypes ?? "").Split(new[] { ',' }).Select(v => v.Trim()).Where(v => !v.IsNullOrEmpty()).ToCollection();
        }

        protected override bool RequiresFirstAndLastWithSameDigits => true;

        /// <summary>
        /// The base reads every range first, and the result is materialised so it can be sorted and
        /// filtered again below.
        /// </summary>
        protected override IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges, bool exportOpenOnly)
	    {
	        var invoices = base.FetchInvoiceRanges(ranges, exportOpenOnly).ToCollection();

	        // Order-module reads already return one row per order document, so that non-open path
	        // skips deduplication.
	        if (exportOpenOnly || !Settings.UseOrderModule)
	        {
	            // Rows are sorted by number with NumberSortComparer, then by whether the type is a
	            // cash-invoice payment. Since false sorts before true, an ordinary invoice comes
	            // before a cash payment that shares its number.
	            invoices = new Deduplicator(
	                                invoices.OrderBy(v => v.NumberFormatted, new NumberSortComparer())
	                                        .ThenBy(v => _cashInvoicePaymentVoucherTypes.Contains(v.VoucherTypeCode))
	            )
	            {
                    // Payment receipts are matched by KID, and the voucher type code is not used
                    // as a key.
                    UseKid = v => v.VoucherType == VoucherType.PaymentReceipt,
	                UseVoucherTypeCode = false
	            }.Where(v => exportOpenOnly || !_cashInvoicePaymentVoucherTypes.Contains(v.VoucherTypeCode)).ToCollection();
	        }

            // Open-items exports keep only vouchers with a non-zero remainder. Full exports are
            // matched to printed documents using PrintedDocumentPathFormat.
            return exportOpenOnly ? invoices.Where(v => v.GetRemainder() != decimal.Zero) : FileInvoiceReader.GetPrintedDocuments(invoices, Settings.PrintedDocumentPathFormat);
	    }

	    /// <summary>
	    /// Runs once per invoice row after the base has filled the standard fields. It fills gaps
	    /// from fallback columns and clears fields that only repeat the voucher's own number.
	    /// </summary>
	    protected override void OnInvoiceRead(IDataReader reader, Invoice invoice, IList<InvoiceProperty> properties, Range range)
		{
            var languageName = ReadString(reader, "LanguageName");
            if (!String.IsNullOrEmpty(languageName))
            {
                // An unknown language name is ignored, leaving LanguageCode unchanged, but the raw
                // name is still stored as a property.
                try
                {
                    invoice.LanguageCode = _languageCodes.GetTwoLetterLanguageCodeByName(ReadString(reader, "LanguageName"));
                }
                catch (Exception)
                {
                }
                invoice.Properties = invoice.Properties.AddArray("LanguageName", languageName);
            }

            if (Settings.UseOrderModule)
            {
                // DueDate2 is only selected by the order-module query, where it is worked out from
                // the document date and payment terms.
                if (!invoice.DateDue.HasValue)
                {
                    invoice.DateDue = ReadDate(reader, "DueDate2");
                }
            }

            if (String.IsNullOrEmpty(invoice.Currency))
            {
                // An empty currency is treated as NOK, which also enables the Amount2 fallback
                // below.
                invoice.Currency = "NOK";
            }

            // Amount2 (CustTr.Am) is only read for NOK invoices whose currency amount came back as
            // zero.
            if (invoice.Amount == 0 && invoice.Currency == "NOK")
            {
                invoice.Amount = ReadDecimal(reader, "Amount2").GetValueOrDefault();
            }

            // Remainder2 (CustTr.RAm) is only selected by the open-items query and fills in a
            // remainder of zero or null.
            if (invoice.Remainder.GetValueOrDefault() == 0)
            {
                invoice.Remainder = ReadDecimal(reader, "Remainder2");
            }

            if (invoice.VoucherType == VoucherType.InterestNote)
            {
                string invoiceNumber;
                string synchronizationReference;

                // An interest note's text may name the invoice it charges for. When it does, the
                // invoice number and synchronization reference are taken from that text.
                if (LocalizationUtilities.IsInterestAndFees(invoice.Text, out invoiceNumber, out synchronizationReference))
                {
                    invoice.InvoiceNumber = invoiceNumber;
                    invoice.SynchronizationReference = synchronizationReference;
                }
            }
            else if (invoice.VoucherType != VoucherType.CreditInvoice)
            {
                // The credit-invoice reference is kept only on credit invoices and interest notes.
                invoice.CreditInvoiceNumber = null;
            }

            // A payment receipt whose invoice number equals its own voucher number has no real
            // invoice reference, so it is cleared.
            if (invoice.VoucherType == VoucherType.PaymentReceipt && !String.IsNullOrEmpty(invoice.InvoiceNumber) && invoice.InvoiceNumber.EqualText(invoice.NumberFormatted))
            {
                invoice.InvoiceNumber = null;
            }

            // CustPref is selected by both the order-module and customer-transaction queries.
            UseCustomerNoRemindersFlag(ReadInt(reader, "CustPref"), invoice);

            if (!String.IsNullOrEmpty(invoice.DebtorReference) && invoice.DebtorReference == invoice.NumberFormatted)
            {
                invoice.DebtorReference = null;
            }
            
            // Codes made only of zeros mean no project. For example, "000" trims to empty and is
            // cleared, while "0010" trims to "1" and is kept.
            if (!String.IsNullOrEmpty(invoice.ProjectCode) && String.IsNullOrEmpty(invoice.ProjectCode.Trim('0')))
            {
                invoice.ProjectCode = null;
            }

            if (!String.IsNullOrEmpty(invoice.Project) && String.IsNullOrEmpty(invoice.Project.Trim('0')))
            {
                invoice.Project = null;
            }
        }

        /// <summary>
        /// The base builds the address, then the four ERP address lines are folded into two. Any
        /// line switched off in Settings is read as null.
        /// </summary>
        protected override Address GetAddress(IDataReader reader)
        {
            var address = base.GetAddress(reader);

            var address1 = Settings.DoNotUseAddress1 ? null : ReadString(reader, "Address1");
            var address2 = Settings.DoNotUseAddress2 ? null : ReadString(reader, "Address2");
            var address3 = Settings.DoNotUseAddress3 ? null : ReadString(reader, "Address3");
            var address4 = Settings.DoNotUseAddress4 ? null : ReadString(reader, "Address4");

            var address5 = address2.Append(address3).Append(address4);

            if (Settings.DoNotUseAddress1)
            {
                address.Address1 = address5;
                address.Address2 = null;
            }
            else
            {
                address.Address1 = address1;
                address.Address2 = address5;
            }

            return address;
        }

	    /// <summary>
	    /// Public so it can be called per invoice. It does nothing unless
	    /// UseCustomerNoRemindersFlag is set.
	    /// </summary>
	    public void UseCustomerNoRemindersFlag(int custPref, Invoice invoice)
	    {
	        if (Settings.UseCustomerNoRemindersFlag)
	        {
	            var ucustPref = custPref;

	            // Example: custPref 40 is binary 101000, and 40 & 32 = 32, so no-reminders is
	            // true. For 8 (binary 1000), 8 & 32 = 0, so it is false.
	            var noReminders = (ucustPref & CustPrefNoReminders) == CustPrefNoReminders;
	            // An invoice without a debtor still gets both properties, but there is no debtor
	            // to flag.
	            if (noReminders && invoice.Debtor != null)
	            {
	                invoice.Debtor.NoMonitoring = true;
	            }
                // The raw value is stored in binary form, such as "101000" for 40.
                invoice.Properties = invoice.Properties.AddArray("Actor.CustPref", Convert.ToString(ucustPref, 2));
                invoice.Properties = invoice.Properties.AddArray("Actor.CustPref.NoReminders", noReminders.ToString());
            }
        }

	    protected override VoucherType GetVoucherType(IDataReader reader, Invoice invoice)
	    {
	        // In bundle mode every row is a batch from WaBnd, which has no VoTp column.
	        if (Settings.UseBundles)
	        {
	            return VoucherType.InvoiceBatch;
	        }

	        var voucherTypeCode = ReadString(reader, "VoTp");

	        if (voucherTypeCode != null)
	        {
	            // Invoice codes are tested first, so a code listed as both invoice and payment is
	            // classed as an invoice.
	            if (_invoiceVoucherTypes.Contains(voucherTypeCode))
	            {
	                return base.GetVoucherType(reader, invoice);
	            }
	            if (_paymentVoucherTypes.Contains(voucherTypeCode) || _cashInvoicePaymentVoucherTypes.Contains(voucherTypeCode))
	            {
                    return VoucherType.PaymentReceipt;
	            }
	            if (_interestNoteVoucherTypes.Contains(voucherTypeCode))
	            {
                    return VoucherType.InterestNote;
	            }
	            // A VoTp found in none of the configured lists stops the read with an exception
	            // naming the voucher.
	            throw new Exception("Unknown voucher type " + voucherTypeCode + " for voucher " + invoice.NumberFormatted + " " + invoice.Text);
            }

	        // A null VoTp (no such value in the row) falls back to the base classification.
	        return base.GetVoucherType(reader, invoice);
	    }

        /// <summary>
        /// Returning null tells the base not to load lines. Otherwise one query fetches the order
        /// lines of every invoice in the batch.
        /// </summary>
        protected override IDbCommand CreateSelectInvoiceLinesCommand(IDbConnection connection, IDbTransaction transaction, Invoice[] invoices)
        {
            if (!Settings.GetInvoiceLines)
            {
                return null;
            }

            // VatAmount and Amount are worked out from the net line amount and the VAT rate in
            // percent. For example, net 100 at rate 25 gives VAT 25 and amount 125.
            var sql = $@"SELECT
                        l.InvoNo InvoiceNumber, 
                        l.Descr Text, 
                        l.InvoSF NetAmount,
                        ((l.InvoSF*l.VatRt)/100) VatAmount, 
                        l.InvoSF+((l.InvoSF*l.VatRt)/100) Amount, 
                        l.ProdNo ProductNumber,
                        l.NoInvo Quantity,
                        l.DelDt Date
                        FROM [{connection.Database}].[{Settings.ObjectOwner}].[OrdDocLn] l
                        WHERE OrdNo > 0 AND LnNo > 0";
            // Each number is quoted as a string literal with any single quote doubled. A null
            // number becomes an empty literal.
            sql += $" AND InvoNo IN ('{string.Join("','", invoices.Select(i => (i.NumberFormatted ?? "").Replace("'", "''")).ToArray())}')";
            // Lines are grouped by invoice in line order, which the base relies on when attaching
            // them.
            sql += " ORDER BY InvoNo, LnNo ";

            var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            return command;
        }

        protected override void AddLinesToInvoice(IList<InvoiceLine> lines, Invoice invoice)
        {
            if (lines.Any())
            {
                // Any part of the invoice total not covered by its lines, after rounding, becomes
                // an extra fee line. Example: amount 1000, lines summing to 950 and rounding 0.2
                // give a 49.8 fee line.
                var remainder = (invoice.Amount - lines.Sum(l => l.Amount.GetValueOrDefault())) - invoice.Rounding.GetValueOrDefault();
                if (remainder != 0)
                {
                    // A null invoice VAT or net amount makes the difference null, which is then
                    // set to 0.
                    var remainderVat = (invoice.VatAmount - lines.Sum(l => l.VatAmount.GetValueOrDefault())) ?? 0;
                    var remainderNet = (invoice.NetAmount - lines.Sum(l => l.NetAmount.GetValueOrDefault())) ?? 0;

                    lines.Add(new InvoiceLine
                    {
                        Amount = remainder,
                        NetAmount = remainderNet,
                        VatAmount = remainderVat,
                        Text = Translations.Fee
                    });
                }
            }

            // The base attaches the lines, including any added fee line.
            base.AddLinesToInvoice(lines, invoice);
        }

        /// <summary>
        /// Picks one of three queries. Order documents are used when UseOrderModule is set and this
        /// is not an open-items export, batches when UseBundles is set, and customer transactions
        /// otherwise.
        /// </summary>
        protected override IDbCommand CreateSelectInvoicesCommand(IDbConnection connection, IDbTransaction transaction, bool exportOpenOnly, Range range)
	    {
	        if (range == null)
	        {
	            throw new ArgumentNullException("range");
	        }

	        const string stringDateFormat = "yyyyMMdd";

	        var command = connection.CreateCommand();
	        command.Transaction = transaction;

	        // Open-items exports always use the customer-transaction query, because order
	        // documents carry no remainder.
	        if (Settings.UseOrderModule && !exportOpenOnly)
	        {
	            var sql = "SELECT ";
	            if (Settings.MaximumRows.HasValue)
	            {
	                // MaximumRows limits the result with TOP.
	                sql += "TOP " + Settings.MaximumRows.Value + " ";
	            }
	            if (!String.IsNullOrEmpty(Settings.CashInvoiceCriteria))
	            {
	                // Each optional criterion is a raw SQL condition turned into a 0/1 flag column
	                // named for the base reader.
	                sql += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
	            }
                if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
	            {
	                sql += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
	            }
                if (!String.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
	            {
	                sql += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
	            }
	            if (!String.IsNullOrEmpty(Settings.ProjectDimension))
	            {
	                // ProjectDimension and DepartmentDimension name a column of OrdDoc. The same
	                // name is used as the lookup table for the Pr/Dep joins below.
	                sql += String.Format("od.{0} ProjectCode, pr.Nm Project, ", Settings.ProjectDimension);
	            }
	            if (!String.IsNullOrEmpty(Settings.DepartmentDimension))
	            {
	                sql += String.Format("od.{0} DepartmentCode, dep.Nm Department, ", Settings.DepartmentDimension);
	            }
                
	            // Name and address come from the order document when the invoice customer is the
	            // order customer, and from the customer record otherwise. DueDate2 turns the
	            // yyyyMMdd document date into a datetime, adds the credit months and then the days
	            // of the payment terms, and formats the result as yyyyMMdd again.
	            sql += @"od.InvoNo InvoiceNumber,
od.InvoRef CreditInvoiceNumber, 
a.custno CustomerNumber,
od.YrRef Reference,
CASE WHEN od.invocust = od.custno THEN od.Nm ELSE a.Nm END Name,
CASE WHEN od.invocust = od.custno THEN od.Ad1 ELSE a.Ad1 END Address1,
CASE WHEN od.invocust = od.custno THEN od.Ad2 ELSE a.Ad2 END Address2,
CASE WHEN od.invocust = od.custno THEN od.Ad3 ELSE a.Ad3 END Address3,
CASE WHEN od.invocust = od.custno THEN od.Ad4 ELSE a.Ad4 END Address4,
CASE WHEN od.invocust = od.custno THEN od.PNo ELSE a.PNo END ZipCode,
CASE WHEN od.invocust = od.custno THEN od.PArea ELSE a.PArea END City,
Ctry.ISO CountryCode, 
Cur.ISO CurrencyCode,
a.privph PrivatePhone,
a.phone Phone,
a.MobPh CellPhone,
a.MailAd Email, 
a.CustPref CustPref,
od.DocDt InvoiceDate,
od.DueDt DueDate,
CONVERT(varchar(8), dateadd(day, p.CrDy, dateadd(month, p.CrMth, CONVERT(datetime, CAST(od.DocDt as varchar), 112))), 112)  DueDate2,
od.M1 - od.VatAm - od.Trunc NetAmount,
od.VatAm VatAmount,
od.Trunc Rounding, 
a.BsNo OrganisationNumber,
od.M1 Amount,
'' Text,
Lang.Nm LanguageName, 
od.cid KID, 
od.SelBuy SalesPerson, 
sp.Nm SalesPersonName ";
                
	            // Placeholders are {0} database, {1} owner, {2} project dimension and {3}
	            // department dimension. An unused join is null and so adds nothing when
	            // concatenated.
	            var projectJoin = Settings.ProjectDimension.IsNullOrEmpty() ? null : "left join [{0}].[{1}].[{2}] Pr on Pr.RNo = od.{2} ";
	            var departmentJoin = Settings.DepartmentDimension.IsNullOrEmpty() ? null : "left join [{0}].[{1}].[{3}] Dep on Dep.RNo = od.{3} ";
                // An invoice customer of 0 means the order customer is billed. DocTp = 1 limits
                // the rows to invoiced order documents.
                sql += String.Format(@" from [{0}].[{1}].[OrdDoc] od LEFT JOIN [{0}].[{1}].PmtTrm AS p ON od.PmtTrm = p.PmtTrmNo INNER join [{0}].[{1}].actor a on a.custno = (CASE WHEN od.invocust = 0 THEN od.CustNo ELSE od.invocust END) left join [{0}].[{1}].Lang Lang on Lang.LangNo = a.Lang left join [{0}].[{1}].Ctry Ctry on Ctry.CtryNo = od.Ctry left join [{0}].[{1}].Cur Cur on Cur.CurNo = od.Cur left join [{0}].[{1}].Actor sp ON sp.EmpNo = od.SelBuy AND sp.EmpNo <> 0 " + projectJoin + departmentJoin +
	                                    "where (od.DocTp = 1)", connection.Database, Settings.ObjectOwner, Settings.ProjectDimension, Settings.DepartmentDimension);
                
	            if (!String.IsNullOrEmpty(Settings.SqlFilter))
	            {
	                sql += " and (" + Settings.SqlFilter + ")";
	            }

	            // A null filter means the range puts no limit on invoice numbers.
	            var filter = new AlphaNumericSqlRangeFilterBuilder("od.invono").Get(range);

                if (filter != null)
	            {
	                sql += " and (" + filter + ")";
	            }
	            if (Settings.StartDate.HasValue)
	            {
	                // Document dates are stored as yyyyMMdd numbers, so the start date is compared
	                // in that form.
	                sql += string.Format(" AND od.DocDt >= {0}", Settings.StartDate.Value.ToString(stringDateFormat));
	            }
                
	            sql += " order by InvoiceNumber";

                command.CommandText = sql;
                return command;
	        }

	        // Bundles never support an open-items export.
	        if (Settings.UseBundles)
	        {
                if (exportOpenOnly)
                {
                    throw new NotSupportedException("UseBundles and exportOpenOnly is not supported");
                }

	            return CreateSelectBundlesCommand(connection, transaction, range);
	        }

	        var sql2 = "SELECT ";
	        if (Settings.MaximumRows.HasValue)
	        {
	            sql2 += "TOP " + Settings.MaximumRows.Value + " ";
	        }
	        if (!String.IsNullOrEmpty(Settings.CashInvoiceCriteria))
	        {
	            sql2 += "CASE WHEN (" + Settings.CashInvoiceCriteria + ") THEN 1 ELSE 0 END CashInvoice, ";
	        }
            if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
	        {
	            sql2 += "CASE WHEN (" + Settings.NoInvoiceMonitoringCriteria + ") THEN 1 ELSE 0 END NoMonitoring, ";
	        }
            if (!String.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
	        {
	            sql2 += "CASE WHEN (" + Settings.NoDebtorMonitoringCriteria + ") THEN 1 ELSE 0 END NoDebtorMonitoring, ";
	        }
	        if (!String.IsNullOrEmpty(Settings.ProjectDimension))
	        {
                // The transaction's own dimension is used unless it is 0, in which case the linked
                // order document's value is used.
                sql2 += String.Format("CASE WHEN CustTr.{0} = 0 THEN od.{0} ELSE CustTr.{0} END ProjectCode, pr.Nm Project, ", Settings.ProjectDimension);
	        }
	        if (!String.IsNullOrEmpty(Settings.DepartmentDimension))
	        {
                sql2 += String.Format("CASE WHEN CustTr.{0} = 0 THEN od.{0} ELSE CustTr.{0} END DepartmentCode, dep.Nm Department, ", Settings.DepartmentDimension);
            }
            
	        // VatAmount is only selected for currency number 47 and is NULL otherwise. The
	        // remainder columns exist only in an open-items export, which is why OnInvoiceRead's
	        // Remainder2 fallback only applies then.
	        sql2 += "CustTr.CustNo CustomerNumber, CustTr.InvoNo InvoiceNumber, CustTr.VoNo VoucherNumber, CustTr.Ref Reference, CustTr.VoTp VoTp, CustTr.VoTp VoucherTypeCode, CustTr.Txt Text, Actor.Nm Name, Actor.Ad1 Address1, Actor.Ad2 Address2, Actor.Ad3 Address3, Actor.Ad4 Address4, Actor.PNo ZipCode, Actor.PArea City, Ctry.ISO CountryCode, Cur.ISO CurrencyCode, Actor.PrivPh PrivatePhone, Actor.Phone Phone, Actor.MobPh CellPhone, Actor.MailAd Email, Actor.BsNo OrganisationNumber, Actor.CustPref CustPref, CustTr.VoDt InvoiceDate, CustTr.DueDt DueDate, case when CustTr.Cur = 47 then CustTr.VatAm else NULL end VatAmount, CustTr.CurAm Amount, CustTr.Am Amount2, " + (exportOpenOnly ? "CustTr.RCurAm Remainder, " : ""  ) + (exportOpenOnly ? "CustTr.RAm Remainder2, " : ""  ) + "CustTr.CID KID, Lang.Nm LanguageName, od.SelBuy SalesPerson, sp.Nm SalesPersonName ";
	        var projectJoin2 = Settings.ProjectDimension.IsNullOrEmpty() ? null : "left join [{0}].[{1}].[{3}] Pr on Pr.RNo = (CASE WHEN CustTr.{3} = 0 THEN od.{3} ELSE CustTr.{3} END) ";            
	        var departmentJoin2 = Settings.DepartmentDimension.IsNullOrEmpty() ? null : "left join [{0}].[{1}].[{4}] Dep on Dep.RNo = (CASE WHEN CustTr.{4} = 0 THEN od.{4} ELSE CustTr.{4} END) ";            
	        // {2} becomes "op" for open-items exports, which reads opCustTr instead of CustTr.
	        // Here the dimensions are {3} and {4}.
	        sql2 +=
	            String.Format(
	                @" from [{0}].[{1}].[{2}CustTr] CustTr inner join [{0}].[{1}].Actor on CustTr.CustNo = Actor.CustNo left join [{0}].[{1}].Ctry Ctry on Ctry.CtryNo = Actor.Ctry left join [{0}].[{1}].Lang Lang on Lang.LangNo = Actor.Lang left join [{0}].[{1}].Cur Cur on Cur.CurNo = CustTr.Cur left join [{0}].[{1}].OrdDoc od ON od.DocTp = 1 AND od.CustNo = CustTr.CustNo AND od.InvoNo = CustTr.InvoNo left join [{0}].[{1}].Actor sp ON sp.EmpNo = od.SelBuy AND sp.EmpNo <> 0 " + projectJoin2 + departmentJoin2 +
	                "where 1=1", connection.Database, Settings.ObjectOwner, exportOpenOnly ? "op" : string.Empty
	                , Settings.ProjectDimension, Settings.DepartmentDimension
	            );

	        if (exportOpenOnly)
	        {
	            // Open-items exports select every row with a remaining amount, whatever its
	            // voucher type.
	            sql2 += " and CustTr.RAm <> 0";
	        }
	        else
	        {
	            // Full exports select invoice and cash-invoice payment types, joined into the IN
	            // list as written in Settings.
	            sql2 += " and CustTr.VoTp in (" + String.Join(",", _invoiceVoucherTypes.Concat(_cashInvoicePaymentVoucherTypes)) + ")";
	        }

            if (!String.IsNullOrEmpty(Settings.SqlFilter))
	        {
	            sql2 += " and (" + Settings.SqlFilter + ") ";
	        }

	        var filter2 = new AlphaNumericSqlRangeFilterBuilder("CustTr.InvoNo").Get(range);

            if (filter2 != null)
	        {
	            sql2 += " and (" + filter2 + ")";
	        }

	        if (Settings.StartDate.HasValue)
	        {
	            sql2 += $" AND CustTr.VoDt >= {Settings.StartDate.Value:yyyyMMdd}";
	        }

	        // Rows are ordered by voucher number, not invoice number as in the order-module query.
	        sql2 += " order by CustTr.VoNo";

	        command.CommandText = sql2;
	        return command;
	    }

	    /// <summary>
	    /// Reads batch headers from WaBnd. That table has no columns for the flag criteria, so
	    /// setting any of them raises an error.
	    /// </summary>
	    private IDbCommand CreateSelectBundlesCommand(IDbConnection connection, IDbTransaction transaction, Range range)
	    {
	        if (!String.IsNullOrEmpty(Settings.CashInvoiceCriteria))
	        {
	            throw new NotSupportedException("CashInvoiceCriteria not supported");
	        }

            if (!String.IsNullOrEmpty(Settings.NoInvoiceMonitoringCriteria))
            {
                throw new NotSupportedException("NoInvoiceMonitoringCriteria not supported");
            }

	        if (!String.IsNullOrEmpty(Settings.NoDebtorMonitoringCriteria))
	        {
	            throw new NotSupportedException("NoDebtorMonitoringCriteria not supported");
	        }

	        var command = connection.CreateCommand();
	        command.Transaction = transaction;

	        var sql = "SELECT WaBnd.BndNo VoucherNumber, WaBnd.Descr Text, WaBnd.SmDb Amount, WaBnd.ValDt InvoiceDate ";
	        sql += string.Format(" from [{0}].[{1}].[WaBnd] WaBnd where 1=1", connection.Database, Settings.ObjectOwner);

	        if (!String.IsNullOrEmpty(Settings.SqlFilter))
	        {
	            sql += " and (" + Settings.SqlFilter + ") ";
	        }

	        var filter = new AlphaNumericSqlRangeFilterBuilder("WaBnd.BndNo").Get(range);

	        if (filter != null)
	        {
	            sql += " and (" + filter + ")";
	        }

	        if (Settings.StartDate.HasValue)
	        {
                // A ValDt of 0 (no value date) is kept whatever the start date.
                sql += string.Format(" AND (WaBnd.ValDt = 0 OR WaBnd.ValDt >= {0})", Settings.StartDate.Value.ToString(StringDateFormat));
	        }

	        sql += " order by WaBnd.BndNo";
        
	        command.CommandText = sql;
	        return command;
	    }

	    /// <summary>
	    /// Ledger lines are only read in bundle mode. Each voucher's NumberFormatted is used as a
	    /// batch number in the BndNo IN list.
	    /// </summary>
	    protected override IDbCommand CreateSelectLedgerTransactionsCommand(IDbConnection connection, IDbTransaction transaction, IEnumerable<Invoice> bulk)
	    {
	        if (!Settings.UseBundles)
	        {
	            return null;
	        }

	        var invoices = string.Join(",", bulk.Select(n => n.NumberFormatted).ToArray());

            var command = connection.CreateCommand();
	        command.Transaction = transaction;

            // Account class 1 marks a debtor line and class 3 a sales line. A line uses its debit
            // account when DbAcNo > 0 and its credit account otherwise. CurAm goes to Debit or
            // Credit by the same test, so a line that has both accounts shows the amount on both
            // sides.
            var sql = "SELECT WaVo.BndNo BatchNumber, WaVo.VoNo VoucherNumber, WaVo.InvoNo InvoiceNumber, WaVo.VoDt Date, WaVo.VoTp VoucherTypeCode, WaVo.Txt Text, (CASE WHEN DbAcCl = 1 OR CrAcCl = 1 THEN 1 ELSE 0 END) IsDebtorRecord, (CASE WHEN DbAcCl = 3 OR CrAcCl = 3 THEN 1 ELSE 0 END) IsSalesRecord, (CASE WHEN DbAcNo > 0 THEN DbAcNo ELSE CrAcNo END) AccountNumber, (CASE WHEN DbAcNo > 0 THEN CurAm ELSE 0 END) Debit, (CASE WHEN CrAcNo > 0 THEN CurAm ELSE 0 END) Credit, (CASE WHEN DbAcNo > 0 THEN DbTxCd ELSE CrTxCd END) TaxCode, Actor.CustNo CustomerNumber, Actor.Nm Name, Actor.Ad1 Address1, Actor.Ad2 Address2, Actor.Ad3 Address3, Actor.Ad4 Address4, Actor.PNo ZipCode, Actor.PArea City, Ctry.ISO CountryCode, Cur.ISO CurrencyCode, Actor.PrivPh PrivatePhone, Actor.Phone Phone, Actor.MobPh CellPhone, Actor.MailAd Email ";
            // Customer data is joined only for debtor lines, where the account number is the
            // customer number.
            sql += String.Format("FROM [{0}].[{1}].[WaVo] WaVo LEFT OUTER JOIN [{0}].[{1}].[Actor] Actor ON ((WaVo.DbAcCl = 1 OR WaVo.CrAcCl = 1) AND Actor.CustNo = (CASE WHEN WaVo.DbAcNo > 0 THEN WaVo.DbAcNo ELSE WaVo.CrAcNo END)) LEFT OUTER JOIN [{0}].[{1}].Ctry Ctry on Ctry.CtryNo = Actor.Ctry LEFT OUTER JOIN [{0}].[{1}].Cur Cur on Cur.CurNo = WaVo.Cur ", connection.Database, Settings.ObjectOwner);
            sql += String.Format(" WHERE WaVo.BndNo IN ({0})", invoices) + " ORDER BY WaVo.BndNo, WaVo.LnNo";

            command.CommandText = sql;
            return command;
        }

        /// <summary>
        /// Dates are compared as yyyyMMdd numbers. The bundle and payment queries use this format.
        /// </summary>
        protected override string StringDateFormat => "yyyyMMdd";

        protected override IDbCommand CreateSelectPaymentsCommand(IDbConnection connection, IDbTransaction transaction, Range range)
	    {
	        if (range == null)
	        {
	            throw new ArgumentNullException("range");
	        }

            var command = connection.CreateCommand();
	        command.Transaction = transaction;

	        // Payments are taken from AllAcTr for the configured payment types, and only for
	        // vouchers that also have a CustTr row. For class 3 rows the amount keeps its sign,
	        // and for all others it is negated. A blank AgRef falls back to the AgRef of the first
	        // CustTr row with the same voucher number.
	        command.CommandText = string.Format(@"select AllAcTr.VoNo PaymentNumber, AllAcTr.VoTp VoucherTypeCode, (CASE WHEN AllAcTr.AcCl=3 THEN AllAcTr.CurAm ELSE -AllAcTr.CurAm END) Amount, AllAcTr.CustNo CustomerNumber, (CASE WHEN RTRIM(LTRIM(ISNULL(AllAcTr.AgRef,''))) = '' THEN (select TOP 1 CustTr.AgRef FROM [{0}].[{1}].[CustTr] WHERE VoNo = AllAcTr.VoNo) ELSE AllAcTr.AgRef END) InvoiceNumber, Actor.Nm Name, Actor.Ad1 Address1, Actor.Ad2 Address2, Actor.PNo ZipCode, Actor.PArea City, Ctry.ISO CountryCode, Cur.ISO CurrencyCode, Actor.PrivPh PrivatePhone, Actor.Phone Phone, AllAcTr.VoDt PaymentDate, AllAcTr.Txt Text, AllAcTr.CID KID from [{0}].[{1}].[AllAcTr] AllAcTr left join [{0}].[{1}].Actor on AllAcTr.CustNo = Actor.CustNo and AllAcTr.CustNo <> 0 left join [{0}].[{1}].Ctry Ctry on Ctry.CtryNo = Actor.Ctry left join [{0}].[{1}].Cur Cur on Cur.CurNo = AllAcTr.Cur where AllAcTr.VoTp in ({2}) and exists (select TOP 1 vono FROM [{0}].[{1}].[CustTr] WHERE VoNo = AllAcTr.VoNo) ",
	            connection.Database, Settings.ObjectOwner, Settings.PaymentVoucherTypes);

	        if (!String.IsNullOrEmpty(Settings.SqlFilter))
	        {
	            command.CommandText += " and (" + Settings.SqlFilter + ")";
	        }

	        // Unlike the invoice queries, the payment range is applied as plain numeric bounds on
	        // the voucher number.
	        if (range.From.HasValue)
	        {
	            command.CommandText += " and (AllAcTr.VoNo >= " + range.From + ")";
	        }

	        if (range.To.HasValue)
	        {
	            command.CommandText += " and (AllAcTr.VoNo <= " + range.To + ")";
	        }

	        if (Settings.StartDate.HasValue)
	        {
	            command.CommandText += string.Format(" AND AllAcTr.VoDt >= {0}", Settings.StartDate.Value.ToString(StringDateFormat));
	        }

	        command.CommandText += " order by AllAcTr.VoNo, CustomerNumber";
	        return command;
	    }

		/// <summary>
		/// Reading is SQL-based but booking goes through the file import. Only client, executable,
		/// extenders, row limit and credentials are copied into its settings.
		/// </summary>
		public override void BookTransactions(IEnumerable<ILedgerTransaction> transactions, IEnumerable<IDebtor> debtors)
		{
            var settings = new VismaBusinessFileImportSettings
			{
                ClientNumber = Settings.ClientNumber,
				ExecutablePath = Settings.ExecutablePath,
				Extenders = Settings.Extenders,
				MaximumRows = Settings.MaximumRows,
				Username = Settings.Username,
                Password = Settings.Password
			};
            new VismaBusinessFileImportImplementation(settings, _commandProcessor).BookTransactions(transactions, debtors);
        }
    }
}
