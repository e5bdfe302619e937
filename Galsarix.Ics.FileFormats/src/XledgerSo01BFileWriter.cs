/*
 * Turns a set of vouchers into a semicolon-separated CSV for Xledger's SO01B invoice import and
 * writes it to a stream. The three-argument Write builds a GenericCsvFile in memory. It starts
 * with a header row, then adds, for each voucher, one record per invoice line followed by one
 * record per cash payment. All records of a voucher share the same debtor, address and
 * voucher-level fields. The settings properties are read inside the loop to choose products,
 * texts, prices and batch numbers. Nothing reaches the stream until every voucher has been turned
 * into records, so an exception partway leaves the stream unwritten by this method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.Xledger;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats
{
    /// <summary>
    /// Implements the Xledger SO01B (base transactions with subledger) CSV format and puts in in stream
    /// </summary>
    /// <seealso cref="Galsarix.Ics.FileFormats.IVoucherFileWriter" />
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    [DisplayName("Xledger SO01b File Writer (Invoice Base Transactions with Subledger)")]
    public class XledgerSo01BFileWriter : IVoucherFileWriter
    {
        /// <summary>
        /// Copied into EntityCode on every line and cash payment record.
        /// </summary>
        public int? CompanyId { get; set; }

        /// <summary>
        /// When true, lines whose InvoiceLineType is not UserProduct get DummyMaterialNumber as
        /// Product. UserProduct lines still take their own ProductNumber.
        /// </summary>
        [Description("Use dummy instead of real material number. So that the import won't fail if the material number doesn't exist in Xledger.")]
        public bool AlwaysUseDummyMaterialNumber { get; set; }

        /// <summary>
        /// Used as Product for non-UserProduct lines when AlwaysUseDummyMaterialNumber is on. It is
        /// also the fallback given to GetValueOrDefault for a line's ProductNumber.
        /// </summary>
        public string DummyMaterialNumber { get; set; }

        /// <summary>
        /// When false, UserProduct lines are written with a null Text. Every other line type keeps
        /// its Text regardless of this flag.
        /// </summary>
        public bool TextDescriptionOnSalaryLines { get; set; }

        /// <summary>
        /// When true, a parseable "Line.GrossUnitPrice" property (invariant culture) replaces
        /// NetUnitPrice as UnitPrice. Such a line must also carry "Xledger.TaxRule", or the write
        /// fails.
        /// </summary>
        [Description("If Gross Unit Price is used, you must specify a GrossUnitPrice-TaxRule, either as a custom property or at the product level in Xledger.")]
        public bool UseGrossUnitPriceIfAvailable { get; set; }

        /// <summary>
        /// When false, a voucher with a null Debtor aborts the whole write. When true, a substitute
        /// debtor numbered "0" is used for it.
        /// </summary>
        [Description("Set Debtor Number to 0 which is \"Unknown Customer\" in Xledger")]
        public bool AllowImportWithoutDebtor { get; set; }

        /// <summary>
        /// Falls back to "14008" through GetValueOrDefault. Every "null" substring is then removed,
        /// so a configured value of "null" becomes an empty string.
        /// </summary>
        public string InvoiceDeliveryMethodCode { get; set; }

        /// <summary>
        /// When true, each line record's InvoiceBatch is the voucher's 1-based position in the
        /// input. When false, it is null. Cash payment records never set InvoiceBatch.
        /// </summary>
        [Description("Enable this if multiple invoices per debtor should not be grouped")]
        public bool DoNotGroupInvoicesPerDebtor { get; set; }

        /// <summary>
        /// Writes the vouchers.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="vouchersEnumerable">The vouchers.</param>
        /// <exception cref="System.ArgumentNullException">
        /// stream
        /// or
        /// vouchersEnumerable
        /// </exception>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchersEnumerable)
        {
            // Delegates with a no-op validation so both overloads share one code path.
            Write(stream, vouchersEnumerable, v => {});
        }
        
        /// <summary>
        /// Writes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="vouchersEnumerable">The vouchers enumerable.</param>
        /// <param name="validationFunc">The validation function.</param>
        /// <exception cref="System.ArgumentNullException">
        /// stream
        /// or
        /// vouchersEnumerable
        /// </exception>
        /// <exception cref="System.NotSupportedException">Debtor is null and AllowImportWithoutDebtor is not activated.</exception>
        /// <exception cref="Exception">Failed to write line {line} for {voucher.GetName()}
        /// or
        /// Failed to write cash payment {cashPayment} for {voucher.GetName()}</exception>
        public void Write(Stream stream, IEnumerable<IVoucher> vouchersEnumerable, Action<IVoucher> validationFunc)
        {
            // Both argument checks run before the input is enumerated or any record is built.
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (vouchersEnumerable == null) throw new ArgumentNullException(nameof(vouchersEnumerable));
            // Uses "\n" line endings, no trailing blank line, and UTF-8 for the whole output.
            var csvFile = new GenericCsvFile
            {
                Newline = "\n", EndWithBlankLine = false, Encoding = System.Text.Encoding.UTF8
            };
            // A single counter numbers the header and every record across all vouchers. The header
            // takes 1, so the first record is 2.
            var lineNo = 0;
            // The ToCollection result is used both for the emptiness check and for the loop. An
            // empty input throws rather than producing a header-only file.
            var vouchers = vouchersEnumerable.ToCollection();
            if (!vouchers.Any())
                throw new Exception("No vouchers provided");
            // Starts at 1 and is incremented once per voucher at the end of the loop. Three
            // vouchers get batches 1, 2 and 3, even if one of them has no lines.
            var invoiceBatch = 1;
            csvFile.Add(new CsvLine(++lineNo, "Entity Code;ImpSystem;ImpSystemRef;Invoice Batch;Order No;Line No;Date;Customer No (Imp);Invoice Template;Ready To Invoice;Work Order;Project;Object;Object Value;Posting 1;Posting 2;XGL;Currency;Product;Product Item;XLG;Tekst (imp);Pricelist;Price Group;Invoice Rule;Unit;Quantity;Cost Price;Unit Price;Discount % Imp;Discount Imp;TaxRule;"
                                              + "Pre Paid To Bank;Pre Paid Date;Payment Ref;XIdentifier (KID);External Order Ref;Kundenavn (imp);Company No;Customer Group (Imp);BankAccount;Payment Terms;Address Flag;Street Address 1;Street Address 2;Postnr (imp);Place;State;Country;Street Address 2 1;Street Address 2 2;Postnr 2 (imp);Place 2;State 2;Country 2;Phone;E-mail;Language;Invoice Delivery Method;Invoice Layout;Your Ref;Ordered By;Our Sales Tmp;Our Ref Tmp;Contract;Extern GL;Period Start Tmp;Period Start Offset;No of Periods;"
                                              + "Service Type;Tax Amount (Vat);Warehouse;Location;Header Info;Footer Info;Header Text Tmp;"
                                              + "Footer Text Tmp;"
                                              + "Dummy1;"
                                              + "Dummy2;"
                                              + "Dummy3;"
                                              + "Dummy4;"
                                              + "Dummy5;" + "EOL", ";"));
            foreach (var voucher in vouchers)
            {
                // Runs before the debtor check, so the validator also sees vouchers with a null
                // Debtor. Its exceptions propagate unwrapped because this call is outside the
                // per-line try blocks.
                validationFunc?.Invoke(voucher);
                
                // This check happens before any record of the voucher is added, so the failing
                // voucher contributes no lines.
                if (!AllowImportWithoutDebtor && voucher.Debtor == null)
                    throw new NotSupportedException("Debtor is null and AllowImportWithoutDebtor is not activated.");
                
                // The substitute debtor only has Number "0" and a translated name. All its other
                // fields are read from whatever AsDebtor produces.
                var debtor = (voucher.Debtor ?? new Debtor
                {
                    Number = "0",
                    Name = Translations.UnknownDebtor
                }).AsDebtor();
                // Guarantees a non-null Address, so the Address1…Country reads in both record
                // builders cannot throw on a debtor without an address.
                debtor.Address ??= new Address();

                // Restarts at 0 for each voucher and is shared by lines and cash payments. Two
                // lines and one payment get LineNo 1, 2 and 3.
                int lineInVoucherCounter = 0;
                // Computed once per voucher and reused for every line and payment record.
                var deliveryMethodCode = InvoiceDeliveryMethodCode.GetValueOrDefault("14008").Replace("null", "");

                // A null Lines collection is treated as empty.
                foreach (var line in voucher.Lines ?? Array.Empty<IInvoiceLine>())
                {
                    // Any failure while building a line, including the missing-TaxRule rule just
                    // below, is caught and rethrown with the line and voucher named.
                    try
                    {
                        // Gross unit price
                        decimal? UnitPriceGross = UseGrossUnitPriceIfAvailable
                            ? line.Properties.TryGet("Line.GrossUnitPrice")?.ToDecimalNullable(System.Globalization.CultureInfo.InvariantCulture)
                            : null;

                        // Try to use tax rule in properties
                        if (UnitPriceGross.HasValue && !line.Properties.ContainsKey("Xledger.TaxRule"))
                            throw new NotSupportedException("If UseGrossUnitPriceIfAvailable is enabled, a custom property 'Xledger.TaxRule' must be set on lines that have Gross Unit Price set by property 'Line.GrossUnitPrice'. Default TaxRule for GrossAmount+HighVat is 2. It can also be set to null to use the product's TaxRule defined in Xledger.");

                        // CostPrice is TotalCostPrice divided by Quantity, e.g. 150 / 3 = 50. A
                        // quantity of 0 gives null instead of a division error. ProjectCode falls
                        // back to the voucher's code, but DepartmentCode comes only from the line.
                        // A UnitCode of "0" is written as null. TaxRule is the raw line property,
                        // so a line without it gets null.
                        csvFile.Add(new So01BFileRecord(++lineNo)
                        {
                            EntityCode = CompanyId,
                            InvoiceBatch = DoNotGroupInvoicesPerDebtor
                                ? (int?)invoiceBatch
                                : (int?)null
,
                            DebtorReference = voucher.DebtorReference,
                            DebtorNumber = debtor.Number,
                            Address1 = debtor.Address.Address1,
                            Address2 = debtor.Address.Address2,
                            ZipCode = debtor.Address.ZipCode,
                            City = debtor.Address.City,
                            Country = debtor.Address.Country,
                            DebtorOrganisationNumber = debtor.OrganisationNumber,
                            DebtorEmailAddress = EmailAddress.TryParse(debtor.Email),
                            DebtorPhoneNumber = debtor.Phone,
                            CustomerGroup = debtor.CustomerGroup,
                            OrderNumber = voucher.GetDisplayNumber(),
                            Currency = voucher.Currency,
                            LineNo = ++lineInVoucherCounter,
                            Text = TextDescriptionOnSalaryLines || line.InvoiceLineType != Library.InvoiceLineType.UserProduct
                                ? line.Text
                                : null,
                            Date = voucher.Date,
                            Product = AlwaysUseDummyMaterialNumber && line.InvoiceLineType != Library.InvoiceLineType.UserProduct
                                ? DummyMaterialNumber
                                : line.ProductNumber.GetValueOrDefault(DummyMaterialNumber),
                            ProjectCode = line.ProjectCode.GetValueOrDefault(voucher.ProjectCode),
                            DepartmentCode = line.DepartmentCode,
                            Unit = line.UnitCode.IsNullOrDefault("0", StringComparison.Ordinal) ? null : line.UnitCode,
                            Quantity = line.Quantity,
                            CostPrice = line.Quantity == 0 ? (decimal?)null : line.TotalCostPrice / line.Quantity, //ignore the result if null or zero
                            UnitPrice = UnitPriceGross ?? line.NetUnitPrice,
                            DiscountPercentage = line.DiscountPercentage,
                            Kid = voucher.Kid,
                            ExternalOrderReference = voucher.OrderNumber,
                            DebtorName = debtor.Name,
                            HeaderInfo = voucher.Text,
                            PaymentTerms = voucher.PaymentMethodCode,
                            BankAccount = voucher.BankAccountNumber,
                            InvoiceDeliveryMethod = deliveryMethodCode,
                            UpdateAddress = false,
                            //DueDate sætter vi utelukkende i Xledger efter regler for fakturering
                            OurReference = voucher.Properties.TryGet("OurReference"),
                            TaxRule = line.Properties.TryGet("Xledger.TaxRule")
                        });
                    }
                    catch( Exception ex )
                    {
                        // The original exception is kept as the inner exception.
                        throw new Exception($"Failed to write line {line} for {voucher.GetName()}", ex );
                    }
                }
                // write cash payments
                foreach (var cashPayment in voucher.CashPayments ?? Array.Empty<ICashPayment>())
                {
                    // Failures for a single payment are wrapped the same way as line failures,
                    // naming the payment and voucher.
                    try
                    {
                        // A payment becomes a pseudo line with Quantity ±1 and UnitPrice equal to
                        // the absolute amount. For example, −250 gives Quantity −1 and UnitPrice
                        // 250, a total of −250. A null Amount gives Quantity 1 and UnitPrice 0.
                        // Text falls back from Text to PaymentMethodName to PaymentMethodCode.
                        // Product falls back from PaymentMethodCode to AccountNumber.
                        csvFile.Add(new So01BFileRecord(++lineNo)
                        {
                            EntityCode = CompanyId, 
                            DebtorReference = voucher.DebtorReference,
                            DebtorNumber = debtor.Number,
                            Address1 = debtor.Address.Address1, 
                            Address2 = debtor.Address.Address2, 
                            ZipCode = debtor.Address.ZipCode, 
                            City = debtor.Address.City, 
                            Country = debtor.Address.Country,
                            DebtorOrganisationNumber = debtor.OrganisationNumber, 
                            DebtorEmailAddress = EmailAddress.TryParse(debtor.Email), 
                            DebtorPhoneNumber = debtor.Phone,
                            CustomerGroup = debtor.CustomerGroup, 
                            OrderNumber = voucher.GetDisplayNumber(), 
                            Currency = voucher.Currency,
                            LineNo = ++lineInVoucherCounter,
                            Text = cashPayment.Text.GetValueOrDefault(cashPayment.PaymentMethodName).GetValueOrDefault(cashPayment.PaymentMethodCode),
                            Date = voucher.Date,
                            Product = cashPayment.PaymentMethodCode.GetValueOrDefault(cashPayment.AccountNumber), //16238
                            ProjectCode = voucher.ProjectCode,
                            DepartmentCode = voucher.DepartmentCode,
                            Unit = null,
                            DiscountPercentage = null,
                            Quantity = cashPayment.Amount < 0 ? -1 : 1,
                            CostPrice = null,
                            UnitPrice = Math.Abs(cashPayment.Amount ?? 0),
                            Kid = voucher.Kid,
                            ExternalOrderReference = voucher.OrderNumber,
                            DebtorName = debtor.Name,
                            HeaderInfo = voucher.Text,
                            PaymentTerms = voucher.PaymentMethodCode,
                            BankAccount = voucher.BankAccountNumber,
                            InvoiceDeliveryMethod = deliveryMethodCode,
                            UpdateAddress = false,
                            //DueDate sætter vi utelukkende i Xledger efter regler for fakturering
                            OurReference = voucher.Properties.TryGet("OurReference"),
                            TaxRule = null // Was empty before refactoring
                        });
                    }
                    catch (Exception ex)
                    {
                        // The original exception is kept as the inner exception.
                        throw new Exception($"Failed to write cash payment {cashPayment} for {voucher.GetName()}", ex);
                    }
                }
                // Incremented whether or not the voucher produced any records, so batch numbers
                // follow input positions.
                invoiceBatch++;
            }

            // Reached only after every voucher has been converted. The complete CSV is then
            // written in one call.
            csvFile.WriteTo(stream);
            
        }

    }
}
