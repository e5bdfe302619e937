/*
 * Flattens the ledger transactions of all vouchers into one Excel 2007 worksheet, with a bold
 * heading row followed by one row per transaction, then saves the workbook to the stream. Each
 * optional column is included only if at least one transaction has data for it. The heading block
 * and the row block check the same flags in the same order, each with its own running column
 * index, and that is what keeps every value under its heading.
 */
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using System.ComponentModel;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;
using System.IO;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats
{
    public class ExcelLedgerTransactionsFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// When true, one signed column filled from GetAmount replaces the separate Debit and
        /// Credit columns, in the headings and in every row.
        /// </summary>
        public bool UseAmountColumn { get; set; }

        [Description("Even on sales transactions, write debtor number and name from voucher")]
        public bool WriteDebtorOnAllLines { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            var workbook = new Workbook(WorkbookFormat.Excel2007);

            var vouchers2 = vouchers.ToReadOnlyCollection();
            var transactions = vouchers2.SelectMany(v =>
            {
                // If any voucher has null LedgerTransactions, the whole write stops with an
                // exception naming that voucher, and the workbook is never saved to the stream.
                if (v.LedgerTransactions == null)
                    throw new System.Exception("LedgerTransactions was null on " + v.GetName());
                return v.LedgerTransactions;
            }).ToReadOnlyCollection();

            var hasVouchType = transactions.Any(t => !t.VoucherTypeCode.IsNullOrEmpty());
            // The customer and supplier columns depend on LedgerType rather than on a value being
            // present, because those lines carry their number in AccountNumber.
            var hasCustomerNumber = transactions.Any(t => t.LedgerType == LedgerType.Customer);
            var hasSupplierNumber = transactions.Any(t => t.LedgerType == LedgerType.Supplier);
            var hasTaxCode = transactions.Any(t => !t.TaxCode.IsNullOrEmpty());
            var hasDepartmentCode = transactions.Any(t => !t.DepartmentCode.IsNullOrEmpty());
            var hasProjectCode = transactions.Any(t => !t.ProjectCode.IsNullOrEmpty());
            var hasProjectName = transactions.Any(t => !t.ProjectName.IsNullOrEmpty());
            var hasCostsBearer = transactions.Any(t => !t.CostsBearer.IsNullOrEmpty());
            var hasAccountName = transactions.Any(t => !t.AccountName.IsNullOrEmpty());
            var hasKid = transactions.Any(t => !t.Kid.IsNullOrEmpty());
            var hasCreditInvoice = transactions.Any(t => !t.CreditInvoiceNumber.IsNullOrEmpty());
            var hasDateDue = transactions.Any(t => t.DateDue != null);
            var hasInvoice = transactions.Any(t => t.InvoiceNumber.IsNotNullOrEmpty());
            // With WriteDebtorOnAllLines set, the Name column appears even when no transaction has
            // a debtor name.
            var writeDebtor = WriteDebtorOnAllLines || transactions.Any(t => t.Debtor?.Name.IsNotNullOrEmpty() == true);

            var worksheet = workbook.Worksheets.Add(Translations.LedgerTransactions);
            var row = worksheet.Rows[0].Cells;

            // i starts at -1 and is incremented before each use, so it ends as the index of the
            // last column. A new column must go in the same position, under the same flag, here
            // and in the row block, or every later value shifts by one.
            var i = -1;
            row[++i].Value = Translations.VoucherType;
            if (hasVouchType)
                row[++i].Value = Translations.VoucherTypeCode;
            row[++i].Value = Translations.VoucherNumber;
            row[++i].Value = Translations.AccountNumber;
            if (hasAccountName)
                row[++i].Value = Translations.AccountName;
            if (hasCustomerNumber)
                row[++i].Value = Translations.CustomerNumber;
            if (hasSupplierNumber)
                row[++i].Value = Translations.SupplierNumber;
            if (UseAmountColumn)
                row[++i].Value = Translations.Amount;
            else
            {
                row[++i].Value = Translations.Debit;
                row[++i].Value = Translations.Credit;
            }
            row[++i].Value = Translations.Currency;
            if (hasInvoice)
                row[++i].Value = Translations.InvoiceNumber;
            if (hasCreditInvoice)
                row[++i].Value = Translations.CreditInvoiceNumber;
            row[++i].Value = Translations.Date;
            if (hasDateDue)
                row[++i].Value = Translations.DueDate;
            if (writeDebtor)
                row[++i].Value = Translations.Name;
            row[++i].Value = Translations.Description;
            if (hasKid)
                row[++i].Value = Translations.KID;
            if (hasTaxCode)
                row[++i].Value = Translations.TaxCode;
            if (hasDepartmentCode)
                row[++i].Value = Translations.Department;
            if (hasProjectCode)
                row[++i].Value = Translations.ProjectCode;
            if (hasProjectName)
                row[++i].Value = Translations.Project;
            if (hasCostsBearer)
                row[++i].Value = Translations.CostsBearer;

            // The loop runs to i inclusive because i is the last used index, so 9 headings give i
            // = 8.
            for (var c = 0; c <= i; c++)
            {
                row[c].CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
                row[c].CellFormat.BottomBorderColorInfo = System.Drawing.Color.Black;
                row[c].CellFormat.BottomBorderStyle = CellBorderLineStyle.Thick;
            }

            // Row 0 holds the headings, so the first transaction lands in row 1. Rows follow
            // voucher order, then transaction order, with no gaps.
            var n = 0;
            // The loop walks the vouchers rather than the flat list so that a row can fall back to
            // its voucher's Debtor.
            foreach (var v in vouchers2)
            {
                foreach (var t in v.LedgerTransactions)
                {
                    row = worksheet.Rows[++n].Cells;
                    var j = -1;
                    row[++j].Value = t.VoucherType.Translate();
                    if (hasVouchType)
                        row[++j].Value = t.VoucherTypeCode;
                    row[++j].Value = t.VoucherNumber;
                    // Only Company ledger lines fill this column; customer and supplier lines
                    // leave it blank and put their AccountNumber in their own column.
                    row[++j].Value = t.LedgerType == LedgerType.Company ? t.AccountNumber : null;
                    if (hasAccountName)
                        row[++j].Value = t.AccountName;
                    if (hasCustomerNumber)
                        row[++j].Value = t.LedgerType == LedgerType.Customer ? t.AccountNumber : WriteDebtorOnAllLines ? v.Debtor?.Number : null;
                    if (hasSupplierNumber)
                        row[++j].Value = t.LedgerType == LedgerType.Supplier ? t.AccountNumber : null;
                    if (UseAmountColumn)
                        row[++j].Value = t.GetAmount();
                    else
                    {
                        // Zero amounts become empty cells, so Debit 0 and Credit 150 gives a blank
                        // debit cell and 150 in credit.
                        row[++j].Value = t.Debit == 0 ? (decimal?)null : t.Debit;
                        row[++j].Value = t.Credit == 0 ? (decimal?)null : t.Credit;
                    }
                    row[++j].Value = t.Currency;
                    if (hasInvoice)
                        row[++j].Value = t.InvoiceNumber;
                    if (hasCreditInvoice)
                        row[++j].Value = t.CreditInvoiceNumber;
                    // .Date drops the time of day.
                    row[++j].Value = t.Date.Date;
                    if (hasDateDue)
                        row[++j].Value = t.DateDue?.Date;
                    if (writeDebtor)
                        row[++j].Value = t.Debtor?.Name ?? (WriteDebtorOnAllLines ? v.Debtor?.Name : null);
                    row[++j].Value = t.Text;
                    if (hasKid)
                        row[++j].Value = t.Kid;
                    if (hasTaxCode)
                        row[++j].Value = t.TaxCode;
                    if (hasDepartmentCode)
                        row[++j].Value = t.DepartmentCode;
                    if (hasProjectCode)
                        row[++j].Value = t.ProjectCode;
                    if (hasProjectName)
                        row[++j].Value = t.ProjectName;
                    if (hasCostsBearer)
                        row[++j].Value = t.CostsBearer;
                }
            }

            workbook.Save(stream);
        }
    }
}
