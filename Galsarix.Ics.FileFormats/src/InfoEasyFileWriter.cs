/*
 * Writes vouchers in the InfoEasy import format using Windows-1252 encoding. It first rejects the
 * whole batch if any voucher type falls outside the supported list. It then writes one account
 * record per debtor group, followed by item records built from each voucher's ledger transactions.
 * Item records are grouped by calendar month, and each month shares a period code. A tax code
 * missing on a transaction is filled in from its ledger type and VAT class by GetDefaultTaxCode.
 */
namespace Galsarix.Ics.FileFormats
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using InfoEasy;
    using Library;
    using Contracts;

    
    public class InfoEasyFileWriter : IVoucherFileWriter
    {
        private readonly VoucherType[] _supportedVoucherTypes = new[]
            {
                VoucherType.Invoice,
                VoucherType.Credit,
                VoucherType.Payment,
                VoucherType.Contra,
                VoucherType.Additional
            };


        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // This check runs before the stream writer is created, so an unsupported type leaves
            // the stream untouched. The message lists each offending type once.
            var unsupportedtypes = vouchers.Select(v => v.VoucherType).Where(v => !_supportedVoucherTypes.Contains(v)).Distinct().ToArray();
            if (unsupportedtypes.Any())
                throw new NotSupportedException("The following voucher types are not supported: " + string.Join(", ", unsupportedtypes.Select(v => v.ToString()).ToArray()));

            using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
            {
                // accounts
                foreach (var grouped in vouchers.Where(v => v.Debtor != null).GroupBy(v => v.Debtor, new NumberComparer<IDebtor>()))
                {
                    // GroupBy takes the key from the first voucher in the group, so name, address
                    // and phone come from that voucher's debtor.
                    var debtor = grouped.Key;
                    var account = new AccountRecord
                        {
                            IsUpdate = null,
                            Number = debtor.Number,
                            Name = debtor.Name,
                            Reference = null,
                            Address1 = debtor.Address.Address1,
                            Address2 = debtor.Address.Address2,
                            ZipCode = debtor.Address.ZipCode,
                            City = debtor.Address.City,
                            Country = debtor.Address.Country,
                            Phone = debtor.Phone,
                            Phone2 = debtor.PrivatePhone,
                            Telefax = null,
                            CellPhone = debtor.CellPhone,
                            Email = debtor.Email,
                            Sorting = null,
                            FreeField = null,
                            OrganisationNumber = debtor.OrganisationNumber,
                            OwnerNumber = null,
                            GiroType = null,
                            GiroNumber = null,
                            ContactPerson = null,
                            DebtorLedgerGroup = null,
                            SortCode = null,
                            CollectionOrRemittanceSetting = null,
                            LastPaymentDate = null,
                            CardNumber = null,
                            CurrencyCode = grouped.MostFrequent(g => g.Currency),
                            DebtorLedgerType = '0',
                            ActiveStatus = 'J'
                        };
                    // Every account record is written before any item record.
                    writer.WriteLine(account.Record);
                }

                // items
                foreach (var group in vouchers.GroupBy(v => new DateTime(v.Date.Year, v.Date.Month, 1)))
                {
                    var period = group.Key.ToString("yy") + group.Max(m => m.Date).DayOfYear.ToString("000");
                    foreach (var voucher in group)
                    {
                        if (voucher.LedgerTransactions == null) throw new NotSupportedException("Ledger transactions were not set on " + voucher);

                        foreach (var ledgerTransaction in voucher.LedgerTransactions)
                        {
                            // AmountNok and Amount both take GetAmount, with CurrencyRate 1 and
                            // Currency defaulting to "NOK", so amounts are written without
                            // conversion.
                            var record = new ItemRecord(period, group.Key)
                                {
                                    VoucherNumber = ledgerTransaction.VoucherNumber,
                                    EntryNumber = ledgerTransaction.InvoiceNumber,
                                    Date = ledgerTransaction.Date,
                                    DueDate = ledgerTransaction.DateDue,
                                    TaxCode = ledgerTransaction.TaxCode.GetValueOrDefault(() => GetDefaultTaxCode(ledgerTransaction)),
                                    LedgerType = ledgerTransaction.LedgerType,
                                    AccountNumber = ledgerTransaction.AccountNumber,
                                    DimensionA = null,
                                    DimensionB = null,
                                    DimensionC = null,
                                    DimensionD = null,
                                    IdNumber = null,
                                    RevisionArea = null,
                                    ContraLedgerType = null,
                                    ContraAccountNumber = null,
                                    AmountNok = ledgerTransaction.GetAmount(),
                                    Currency = ledgerTransaction.Currency.GetValueOrDefault("NOK"),
                                    CurrencyRate = 1,
                                    Amount = ledgerTransaction.GetAmount(),
                                    Text = ledgerTransaction.Text,
                                    MainProjectNumber = 0,
                                    ProjectNumber = 0,
                                    TurnoverOrCostType = 0,
                                    ReferenceInboundInvoice = null,
                                    Kid = ledgerTransaction.Kid
                                };

                            // A non-empty VoucherTypeCode on the transaction takes precedence, and
                            // VoucherType is used only when it is missing.
                            if (!string.IsNullOrEmpty(ledgerTransaction.VoucherTypeCode))
                                record.VoucherTypeCode = ledgerTransaction.VoucherTypeCode;
                            else
                                record.VoucherType = ledgerTransaction.VoucherType;

                            writer.WriteLine(record.Record);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// A P ledger or an Additional voucher gives "0". A K ledger gives "3" for Revenue and "0"
        /// for None, Exempt or Outside. Any other combination throws, which aborts the write
        /// partway through.
        /// </summary>
        private string GetDefaultTaxCode(ILedgerTransaction transaction)
        {
            if (transaction.LedgerType == LedgerType.P || transaction.VoucherType == VoucherType.Additional)
                return "0";

            if (transaction.LedgerType == LedgerType.K)
            {
                switch (transaction.VatClass)
                {
                    case VatClass.Revenue:
                        return "3";
                    case VatClass.None:
                    case VatClass.Exempt:
                    case VatClass.Outside:
                        return "0";
                }
            }

            throw new NotSupportedException(string.Format("VatClass {0} and LedgerType {1} not supported", transaction.VatClass, transaction.LedgerType));
        }
    }
}
