/*
 * Turns a batch of vouchers into one UniMicro import file and writes it to a stream. Write first
 * rejects the batch if any voucher type is unsupported. It then emits one customer or supplier
 * record per actor gathered from the vouchers and their ledger transactions. Next, for each
 * invoice it emits a voucher record followed by its line records, and then a record for each
 * ledger transaction of every voucher. One running counter numbers all records in the order they
 * are created. The three export flags decide which of these sections appear, and two of them
 * conflict.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats.UniMicro
{
    public class UniMicroFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// When true, only actor records are written: invoices and ledger transactions are skipped.
        /// Combined with DoNotExportCustomers it makes Write throw.
        /// </summary>
        public bool ExportCustomersOnly { get; set; }

        /// <summary>
        /// When false, every voucher must carry a non-null LedgerTransactions collection, or Write
        /// throws.
        /// </summary>
        public bool DoNotExportLedgerTransactions { get; set; }                

        public bool DoNotExportCustomers { get; set; }

        /// <summary>
        /// Country passed to VAT rate mapping for invoice lines, with "NO" given as the fallback to
        /// GetValueOrDefault.
        /// </summary>
        public string CreditorCountryCode { get; set; }

        /// <summary> Convert KID to UniMicro avtalegiro status if set. </summary>
        public AvtalegiroStatusFieldMappingOption AvtalegiroStatusFieldMapping { get; set; } = AvtalegiroStatusFieldMappingOption.Default;

        public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
        {
            // Nothing is written to the stream unless every step succeeds, because the file is
            // only written at the end.
            if (vouchers == null) throw new ArgumentNullException("vouchers");

            // Materialised once, because the vouchers are enumerated several times below.
            ICollection<IVoucher> invoices = vouchers.ToCollection();

            // A single unsupported voucher rejects the whole batch before any record is built.
            if (invoices.Any(i => !this.SupportedVoucherTypes.Contains(i.VoucherType)))
            {
                throw new NotSupportedException("Supported voucher types are " + string.Join(", ", this.SupportedVoucherTypes));
            }

            var file = new UniMicroFile();

            // Shared by every record kind and pre-incremented, so the first record created gets 1.
            int lineIndex = 0;

            // Deferred query, run only when customers are exported. Vouchers are grouped by debtor
            // object and supplier flag. Bank account, currency and credit days come from
            // MostFrequent over each group. Customers take currency and credit days from
            // invoice-type vouchers only, while suppliers use all their vouchers. Credit days are
            // the whole days from date to due date, so a 1 March invoice due on 15 March gives 14.
            IEnumerable<UniMicroActorInfo> allCustomersSuppliers = invoices
                .Where(v => v?.Debtor != null)
                .GroupBy(v => new { v.Debtor, IsSupplier = v.VoucherType.IsSupplier() })
                .Select(g => new UniMicroActorInfo(
                    g.Key.Debtor,
                    g.Select(v => v.CreditorBankAccountNumber)
                        .Where(n => !string.IsNullOrEmpty(n))
                        .MostFrequent(),
                    g.Key.IsSupplier,
                    g.Where(i => !i.Currency.IsNullOrEmpty() && (g.Key.IsSupplier || i.VoucherType.IsInvoice()))
                        .MostFrequent(i => i.Currency),
                    g.Where(i => i.DateDue != null && (g.Key.IsSupplier || i.VoucherType.IsInvoice())).MostFrequent(i => i.DateDue != null ? (int?)Convert.ToInt32((i.DateDue - i.Date).Value.TotalDays) : 0)))
                .Union(invoices
                    .SelectMany(v => v.LedgerTransactions ?? Enumerable.Empty<ILedgerTransaction>()).Where(t => t.Debtor != null)
                    .GroupBy(t => new { t.Debtor, IsSupplier = t.VoucherType.IsSupplier() })
                    .Select(g => new UniMicroActorInfo(
                        g.Key.Debtor,
                        null,
                        g.Key.IsSupplier,
                        g.Where(t => !t.Currency.IsNullOrEmpty() && (g.Key.IsSupplier || t.VoucherType.IsInvoice()))
                            .MostFrequent(t => t.Currency),
                        g.Where(i => i.DateDue != null && (g.Key.IsSupplier || i.VoucherType.IsInvoice())).MostFrequent(i => i.DateDue != null ? Convert.ToInt32((i.DateDue.Value - i.Date).TotalDays) : 0)
                                          )
                                  )
                                  )
                .Distinct();

            // The conflict check sits in the else branch, so it runs only when customers are
            // skipped and ExportCustomersOnly would leave nothing to write.
            if (DoNotExportCustomers == false)
            {
                foreach (UniMicroActorInfo a in allCustomersSuppliers)
                {
                    IDebtor debtor = a.Actor;

                    if (a.IsSupplier)
                    {
                        // Supplier records carry the bank account picked above; customer records
                        // instead carry a category and credit days.
                        var supplier = new UniMicroSupplierFileRecord(++lineIndex)                                               
                        {
                            AccountNumber = debtor.Number,
                            Name = debtor.Name,
                            Address1 = debtor.Address?.Address1,
                            Address2 = debtor.Address?.Address2,
                            City = debtor.Address?.City,
                            ZipCode = debtor.Address?.ZipCode,
                            BankAccountNumber = a.CreditorBankAccountNumber,
                            Phone = debtor.Phone,
                            CountryCode = debtor.Address?.CountryCode,
                            Country = debtor.Address?.Country,
                            CurrencyCode = a.Currency,
                            OrganisationNumber = debtor.OrganisationNumber
                        };

                        file.Records.Add(supplier);
                    }
                    else
                    {
                        file.Records.Add(new UniMicroCustomerFileRecord(++lineIndex)
                        {
                            Number = debtor.Number,
                            Name = debtor.Name,
                            Address1 = debtor.Address?.Address1,
                            Address2 = debtor.Address?.Address2,
                            Category = debtor.CustomerGroup.IsNumber() ? debtor.CustomerGroup.ToInt32Nullable() : null,
                            City = debtor.Address?.City,
                            ZipCode = debtor.Address?.ZipCode,
                            Country = debtor.Address?.Country,
                            CountryCode = debtor.Address?.CountryCode,
                            VatNumber = debtor.OrganisationNumber,
                            Phone = debtor.Phone,
                            CurrencyCode = a.Currency,
                            CreditDays = a.CreditDays
                        });
                    }
                }
            }
            else if (ExportCustomersOnly)
            {
                throw new Exception("ExportCustomersOnly and DoNotExportCustomers can not be true at the same time");
            }

            if (ExportCustomersOnly == false)
            {
                foreach (IVoucher invoice in invoices)
                {
                    try
                    {
                        // An invoice record is written only for invoice voucher types that have
                        // lines whose net plus VAT sums to non-zero. If the lines net out to 0, no
                        // invoice record is written, but the voucher's ledger transactions still
                        // are.
                        if (invoice.VoucherType.IsInvoice() && invoice.Lines != null && invoice.Lines.Sum(l => l.NetAmount.GetValueOrDefault() + l.VatAmount.GetValueOrDefault()) != 0)
                        {
                            var unimicroLines = new List<UniMicroInvoiceLineFileRecord>();

                            // Additional-cost lines are never exported as invoice lines.
                            foreach (IInvoiceLine line in invoice.Lines.Where(l => l.InvoiceLineType != InvoiceLineType.AdditionalCost))
                            {
                                try
                                {
                                    decimal quantity = line.Quantity.GetValueOrDefault();
                                    // A missing or zero quantity becomes the sign of the amount,
                                    // so an amount of -250 gives -1 and an amount of 0 gives 0.
                                    // This keeps the price-times-quantity result pointing the
                                    // right way.
                                    if (quantity == 0m)
                                    {
                                        quantity = line.Amount == 0m ? 0m : (line.Amount < 0 ? -1 : 1);
                                    }

                                    // An explicit discount percentage wins. Otherwise
                                    // TryGetDiscountPercentage derives one from unit price,
                                    // quantity and net amount, and 0 is used if that yields
                                    // nothing.
                                    decimal discount = (line.DiscountPercentage ?? InvoiceLineExtensions.TryGetDiscountPercentage(line.NetUnitPrice, quantity, line.NetAmount)) ?? 0;

                                    decimal price;

                                    // A line with no amounts at all and no unit price is exported
                                    // at price 0.
                                    if (line.Amount.IsNullOrZero() && line.VatAmount.IsNullOrZero() && line.NetAmount.IsNullOrZero() && line.NetUnitPrice == null)
                                    {
                                        price = 0;
                                    }
                                    else if (discount < 0) // If discount percentage is negative, dont reverse effects of discount percentage.
                                    {
                                        discount = 0;
                                        // The given unit price is ignored here and the price is
                                        // rebuilt from the amounts with no discount, so a negative
                                        // percentage never inflates the price.
                                        price = InvoiceLineExtensions.GetNetUnitPrice(null, line.Amount, line.NetAmount, quantity, 0);
                                    }
                                    else
                                    {
                                        price = InvoiceLineExtensions.GetNetUnitPrice(line.NetUnitPrice, line.Amount, line.NetAmount, quantity, discount);
                                    }

                                    var unimicroLine = new UniMicroInvoiceLineFileRecord(++lineIndex)
                                    {
                                        Price = price,
                                        Discount = discount,
                                        CustomerNumber = invoice.Debtor.Number,
                                        ProductNumber = line.ProductNumber,
                                        ProductText = line.Text,
                                        Quantity = quantity,
                                        AccountNumber = line.SalesAccount
                                    };

                                    // The VAT code is chosen in order. A zero or missing net
                                    // amount means VatFree. Otherwise, a sales account matching an
                                    // invoice-type ledger transaction takes the VAT class from the
                                    // ledger. Failing both, the VAT rate is inferred from the net
                                    // and VAT amounts at the invoice date.
                                    if (line.NetAmount.GetValueOrDefault(0m) == 0m)
                                    {
                                        unimicroLine.VatCode = UniMicroInvoiceLineVatCode.VatFree;
                                    }
                                    else if (!string.IsNullOrEmpty(line.SalesAccount) &&
                                             invoice.LedgerTransactions != null &&
                                             invoice.LedgerTransactions.Any(t => t.LedgerType == LedgerType.Invoice && t.AccountNumber.EqualText(line.SalesAccount)))
                                    {
                                        VatClass vatClass = line.GetVatClassFromLedgerTransactions(invoice.LedgerTransactions);

                                        if (vatClass == VatClass.NormalExcluded || vatClass == VatClass.PublicTransportExcluded)
                                        {
                                            unimicroLine.VatCode = UniMicroInvoiceLineVatCode.HighVatExcluded;
                                        }
                                        else if (vatClass == VatClass.LowExcluded)
                                        {
                                            unimicroLine.VatCode = UniMicroInvoiceLineVatCode.LowVatExcluded;
                                        }
                                        else if (vatClass == VatClass.ZeroExempt)
                                        {
                                            unimicroLine.VatCode = UniMicroInvoiceLineVatCode.Exempt;
                                        }
                                        else if (vatClass == VatClass.ZeroFree)
                                        {
                                            unimicroLine.VatCode = UniMicroInvoiceLineVatCode.VatFree;
                                        }
                                        else if (vatClass == VatClass.NoBasis)
                                        {
                                            unimicroLine.VatCode = UniMicroInvoiceLineVatCode.None;
                                        }
                                        else
                                        {
                                            // An unmapped class or rate throws, and the catch
                                            // below adds the line's amounts and account to the
                                            // message.
                                            throw new NotImplementedException("Not yet implemented for VAT class " + vatClass.ToString());
                                        }
                                    }
                                    else
                                    {
                                        if (line.NetAmount == null || line.VatAmount == null)
                                        {
                                            // Rate inference divides VAT by net in effect, so both
                                            // amounts must be present.
                                            throw new InvalidOperationException($"Net and Vat amount is required on invoice lines");
                                        }

                                        VatRate vatRate = VatRateMapping.GetVatRate(line.NetAmount.Value, line.VatAmount.Value, invoice.Date, CreditorCountryCode.GetValueOrDefault("NO"));

                                        if (vatRate == VatRate.High)
                                        {
                                            unimicroLine.VatCode = UniMicroInvoiceLineVatCode.HighVatExcluded;
                                        }
                                        else if (vatRate == VatRate.Mid)
                                        {
                                            unimicroLine.VatCode = UniMicroInvoiceLineVatCode.MidVatExcluded;
                                        }
                                        else if (vatRate == VatRate.Low)
                                        {
                                            unimicroLine.VatCode = UniMicroInvoiceLineVatCode.LowVatExcluded;
                                        }
                                        else if (vatRate == VatRate.Free)
                                        {
                                            unimicroLine.VatCode = UniMicroInvoiceLineVatCode.VatFree;
                                        }
                                        else
                                        {
                                            throw new NotImplementedException("Not yet implemented for VAT rate " + vatRate.ToString());
                                        }
                                    }

                                    unimicroLines.Add(unimicroLine);
                                }
                                catch (Exception ex)
                                {
                                    // Each failure is wrapped at three levels: ledger transaction
                                    // or line, then invoice, with every original cause kept as an
                                    // inner exception.
                                    throw new Exception(
                                        "Failed to add invoice line with amount " + line.Amount.ToAmountString() +
                                        ", net " + line.NetAmount.ToAmountString() + ", sales account " +
                                        line.SalesAccount,
                                        ex);
                                }
                            }

                            // Built after its lines so that it can hold them, which gives the
                            // header a higher number than its lines. For example, after three
                            // actor records, two lines get 4 and 5 and the header gets 6, yet the
                            // header is still added to the file first.
                            file.Records.Add(new UniMicroVoucherFileRecord(++lineIndex)
                            {
                                Status = invoice.CashInvoice == true ? UniMicroInvoiceStatus.CashSale : UniMicroInvoiceStatus.OpenInvoice,
                                Address1 = invoice.Debtor.Address?.Address1,
                                Address2 = invoice.Debtor.Address?.Address2,
                                Amount = invoice.Amount,
                                City = invoice.Debtor.Address?.City,
                                CustomerName = invoice.Debtor.Name,
                                InvoiceNumber = invoice.NumberFormatted.ToInt32(),
                                CustomerNumber = invoice.Debtor.Number,
                                InvoiceDate = invoice.Date,
                                DueDate = invoice.DateDue.GetValueOrDefault(invoice.Date),
                                DebtorReference = invoice.DebtorReference,
                                SalesPersonNumber = invoice.SalesPerson.IsNumber() ? invoice.SalesPerson.ToInt32Nullable() : null,
                                Lines = unimicroLines,
                                VatAmount = invoice.VatAmount,
                                ZipCode = invoice.Debtor.Address?.ZipCode,
                                AvtalegiroStatus = GetAvtalegiroStatus(invoice),
                                ProjectCode = invoice.ProjectCode,
                                DepartmentCode = invoice.DepartmentCode
                            });

                            file.Records.AddRange(unimicroLines);
                        }

                        // Ledger transactions are written for every supported voucher, not only
                        // for invoices that produced an invoice record.
                        if (DoNotExportLedgerTransactions == false)
                        {
                            if (invoice.LedgerTransactions == null)
                            {
                                throw new NotSupportedException("Ledger transactions are required");
                            }

                            foreach (ILedgerTransaction transaction in invoice.LedgerTransactions)
                            {
                                try
                                {
                                    // From 2017 onward, net-amount transactions are rejected;
                                    // earlier years pass.
                                    if (transaction.Date.Year >= 2017 && transaction.AmountClass == AmountClass.Net)
                                    {
                                        throw new Exception("Net transactions are not allowed from 2017. Use gross transactions with tax code.");
                                    }

                                    // An explicit tax code wins. Only when it is missing, and the
                                    // transaction is an invoice posting to a standard sales
                                    // account, is a code derived from its VAT class and amount
                                    // class.
                                    int? vatCode = transaction.TaxCode.ToInt32Nullable();

                                    if (vatCode == null &&
                                        NorwegianAccountingStandards.Matches(transaction, NorwegianAccountingStandards.AllSalesAccounts, LedgerType.Invoice))
                                    {
                                        vatCode = (int?)transaction.VatClass.ToUniMicro(transaction.AmountClass);
                                    }

                                    file.Records.Add(new UniMicroTransactionVoucherRecord(++lineIndex)
                                    {
                                        RecordAmount = transaction.GetAmount(),
                                        Currency = transaction.Currency,
                                        Date = transaction.Date,
                                        DateDue = transaction.DateDue.GetValueOrDefault(transaction.Date),
                                        InvoiceNumber = transaction.InvoiceNumber.ToInt64Safe(),
                                        RecordVoucherNumber = transaction.VoucherNumber.ToInt64(),
                                        VatCode = vatCode,
                                        Period = transaction.Date.ToString("MM", System.Globalization.CultureInfo.InvariantCulture).ToInt32(),
                                        Text = GetUniMicroLedgerTransactionText(transaction),
                                        AccountNumber = transaction.AccountNumber,
                                        DepartmentNumber = transaction.DepartmentCode.ToInt32NullableSafe(),
                                        ProjectNumber = transaction.ProjectCode.ToInt32NullableSafe()
                                    });
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Failed to add ledger transaction (Type=" + transaction.LedgerType + ",Account=" + transaction.AccountNumber + ",Amount=" + transaction.GetAmount() + ",VatClass=" + transaction.VatClass + ")", ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The invoice number is added on top of any line or transaction error, so
                        // the whole chain shows which voucher failed.
                        throw new Exception("Failed to write invoice " + invoice.NumberFormatted, ex);
                    }
                }
            }

            // Records are written in the order they were added: actors, then per invoice the
            // header, its lines and its transactions.
            file.WriteTo(stream);
        }

        /// <summary>
        /// For debit vouchers whose text IsInterestAndFees recognises, the extracted method and
        /// date are placed into the translated short template. Any other text passes through
        /// unchanged.
        /// </summary>
        private static string GetUniMicroLedgerTransactionText(ILedgerTransaction transaction)
        {
            if (transaction.VoucherType == VoucherType.Debit && transaction.Text.IsInterestAndFees(out string method, out string date))
            {
                return string.Format(Translations.FeeAndInterestInvoiceXShort, method, date); 
            }
            else
            {
                return transaction.Text;
            }
        }

        /// <summary>
        /// With the Kid option the voucher's KID fills the avtalegiro status field; with Default
        /// the field stays empty.
        /// </summary>
        private string GetAvtalegiroStatus(IVoucher v)
        {
            if (AvtalegiroStatusFieldMapping == AvtalegiroStatusFieldMappingOption.Kid)
            {
                return v.Kid;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Protected so that a subclass can widen or narrow the accepted types; Write checks every
        /// voucher against this array.
        /// </summary>
        protected VoucherType[] SupportedVoucherTypes = new[]
        {
            VoucherType.CustomerInvoice,
            VoucherType.Supplier,
            VoucherType.Debit,
            VoucherType.InternalDebit,
            VoucherType.CustomerInterimInvoice,
            VoucherType.CustomerCreditNote,
            VoucherType.CustomerCreditInvoice,
            VoucherType.SupplierCreditNote
        };

        /// <summary>
        /// One exported actor with the values picked for its record. Identity is the debtor number
        /// plus the supplier flag, so the same number can appear once as a customer and once as a
        /// supplier.
        /// </summary>
        private class UniMicroActorInfo
        {
            public UniMicroActorInfo(IDebtor actor, string creditorBankAccountNumber, bool isSupplier, string currency, int? creditDays)
            {
                this.Actor = actor;
                this.CreditorBankAccountNumber = creditorBankAccountNumber;
                this.IsSupplier = isSupplier;
                this.Currency = currency;
                this.CreditDays = creditDays;
            }

            public IDebtor Actor { get; }

            public string CreditorBankAccountNumber { get; }

            public bool IsSupplier { get; }

            public string Currency { get; }

            public int? CreditDays { get; }

            /// <summary>
            /// IsSupplier is left out of the hash, so a customer and a supplier with the same
            /// number share a bucket and are told apart only by Equals.
            /// </summary>
            public override int GetHashCode()
            {
                // The hash uses the debtor number, like Equals, so two debtor objects with the
                // same number collapse.
                return (this.Actor?.Number)?.GetHashCode() ?? 0;
            }

            /// <summary>
            /// Bank account, currency and credit days are ignored, so whichever entry comes first
            /// in Union or Distinct keeps its values.
            /// </summary>
            public override bool Equals(object obj)
            {
                var uniMicroActorInfo = obj as UniMicroActorInfo;

                if (uniMicroActorInfo != null)
                {
                    return uniMicroActorInfo.Actor?.Number == this.Actor?.Number && uniMicroActorInfo.IsSupplier == this.IsSupplier;
                }

                return false;
            }
        }

        /// <summary>
        /// Selects what GetAvtalegiroStatus writes: nothing by default, or the voucher's KID.
        /// </summary>
        public enum AvtalegiroStatusFieldMappingOption 
        {
            Default,
            Kid
        }
    }
}
