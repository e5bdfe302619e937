/*
 * Exports invoice and credit note vouchers to an Excel 2007 workbook. The output is one header row
 * followed by one row per sales ledger transaction, and the workbook is saved to the stream at the
 * end. Each voucher is validated before its rows are written. Any failure is wrapped first with
 * the transaction and then with the voucher name, which aborts the whole export before Save, so
 * nothing is written to the stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Infragistics.Documents.Excel;

namespace Galsarix.Ics.FileFormats.Sage
{
    public class SageInvoiceFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Country code passed to GetVatAmount when the net and tax columns are computed for every
        /// row.
        /// </summary>
        public String CreditorCountryCode { get; set; }

        /// <summary>
        /// Used only for transactions that have no tax code and VAT class NoVat. When it is empty,
        /// such transactions fail in ToSageVatCode.
        /// </summary>
        [Description("VAT code for NoVat")]
        public String VatCodeNoVat { get; set; }

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (vouchers == null) throw new ArgumentNullException(nameof(vouchers));

            var workbook = new Workbook(WorkbookFormat.Excel2007);
            var worksheet = workbook.Worksheets.Add(Translations.Payments);

            // The row counter is shared across all vouchers. The header takes row 0 and each
            // written transaction takes the next row, so data rows are contiguous.
            var row = 0;
            var rowProperties = worksheet.Rows[row++].Cells;
            var p = -1;
            rowProperties[++p].Value = "Sage No";
            rowProperties[++p].Value = "Account ID";
            rowProperties[++p].Value = "AccountCode";
            rowProperties[++p].Value = "AccountName";
            rowProperties[++p].Value = "InvoiceDate";
            rowProperties[++p].Value = "InvoiceNumber";
            rowProperties[++p].Value = "TotalWithoutTax";
            rowProperties[++p].Value = "Tax";
            rowProperties[++p].Value = "TaxRateCode";
            rowProperties[++p].Value = "ContactName";


            foreach (IVoucher voucher in vouchers)
            {
                try
                {
                    if (!voucher.VoucherType.IsInvoice())
                        throw new Exception("Only invoices and credit notes are supported");

                    var transactions = voucher.LedgerTransactions.Where(t => t.LedgerType == LedgerType.Sales).ToCollection();
                    // The summed amount of sales transactions must equal the summed contra amount
                    // of the debtors transactions, otherwise the voucher is rejected.
                    if (transactions.GetAmount() != voucher.LedgerTransactions.Where(t => t.LedgerType == LedgerType.Debtors).GetContraAmount())
                        throw new Exception("Expected the sum of sales transactions to match the sum of debtor transactions");
                    if (voucher.Debtor == null)
                        throw new Exception("Debtor must be specified");

                    // Zero-amount transactions are dropped only when at least one sales
                    // transaction is non-zero. For example, amounts 0 and 100 write one row, while
                    // 0 and 0 write both rows so the voucher still appears.
                    var skipZeroTransactions = transactions.Any(t => t.GetAmount() != 0);
                    foreach (var transaction in transactions.Where(t => !skipZeroTransactions || t.GetAmount() != 0))
                    {
                        try
                        {
                            // The sign comes from the transaction's own voucher type, not the
                            // voucher's. A credit note negates both the net and tax columns.
                            var factor = transaction.VoucherType == VoucherType.CreditNote ? -1 : 1;
                            var r = worksheet.Rows[row++].Cells;
                            var c = -1;
                            // When the voucher has no type code, SI or SC is derived from the
                            // voucher type.
                            r[++c].Value = voucher.VoucherTypeCode.GetValueOrDefault(() => GetDefaultVoucherTypeCode(voucher));
                            r[++c].Value = voucher.Debtor.Number;
                            r[++c].Value = transaction.AccountNumber;
                            r[++c].Value = transaction.AccountName;
                            r[++c].Value = transaction.Date;
                            // The format applies to the date cell just written, because c is not
                            // advanced here.
                            r[c].CellFormat.FormatString = "dd-MM-yyyy";
                            r[++c].Value = transaction.InvoiceNumber;
                            // Net equals contra amount minus VAT. For example, contra 120 with VAT
                            // 20 writes 100 and 20, and a credit note writes -100 and -20.
                            r[++c].Value = factor*(transaction.GetContraAmount() - transaction.GetVatAmount(CreditorCountryCode));
                            r[++c].Value = factor*transaction.GetVatAmount(CreditorCountryCode);
                            r[++c].Value = ToSageVatCode(transaction);
                            r[++c].Value = voucher.Debtor.Name;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Failed to write sales transaction " + transaction, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to write " + voucher.GetName(), ex);
                }
            }

            workbook.Save(stream);
        }

        /// <summary>
        /// Only Invoice and CreditNote have a default code; any other type throws.
        /// </summary>
        private static string GetDefaultVoucherTypeCode(IVoucher voucher)
        {
            if (voucher.VoucherType == VoucherType.Invoice)
                return "SI";
            if (voucher.VoucherType == VoucherType.CreditNote)
                return "SC";
            throw new NotSupportedException(voucher.VoucherType + " is not supported");
        }

        /// <summary>
        /// Codes are chosen in priority order: an explicit tax code first, then T1 for Vat, T9 for
        /// VatReversed, and the configured no-VAT code for NoVat. Any other case throws.
        /// </summary>
        public String ToSageVatCode(ILedgerTransaction transaction)
        {
            if (!transaction.TaxCode.IsNullOrEmpty())
                return transaction.TaxCode;
            if (transaction.VatClass == VatClass.Vat)
                return "T1";
            if (transaction.VatClass == VatClass.VatReversed)
                return "T9";
            if (transaction.VatClass == VatClass.NoVat && VatCodeNoVat.IsNotNullOrEmpty())
                return VatCodeNoVat;
            throw new NotImplementedException("This is not implemented for VAT class " + transaction.VatClass);
        }
    }
}
