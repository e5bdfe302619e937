/*
 * Converts the interface-based invoice model (IVoucher, IInvoiceLine, ITotalLine,
 * ILedgerTransaction, IDebtor, IAddress, IAttachment, IBankAccount, ICreditor) into the concrete
 * data-contract classes that are serialized. AsWcfVoucher is the main entry point: it builds an
 * Invoice and calls the smaller converters for the debtor, addresses, lines, attachments, totals
 * and ledger transactions, and the debtor converter in turn calls the address converter. The line,
 * total, ledger-transaction and voucher converters return their input unchanged when it is already
 * the concrete type, so no copy is made in that case. The file also declares the InvoiceLine,
 * property, range-result and return-data contracts. None of the converters keeps state, so they
 * can be called in any order.
 */
namespace Galsarix.Ics.ServiceContracts
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.Serialization;
    using Galsarix.Ics.FileFormats;
    using Galsarix.Ics.Library;

    /// <summary>
    ///     The extension methods for conversion between <see cref="IInvoiceBase" /> (and all inherited interfaces) and
    ///     <see cref="InvoiceBase" />.
    /// </summary>
    public static class InvoiceExtensionMethods
    {
        /// <summary>
        ///     A creditor info.
        /// </summary>
        /// <param name="creditor">
        ///     The creditor to act on.
        /// </param>
        /// <returns>
        ///     A <see cref="CreditorInfo" />.
        /// </returns>
        public static CreditorInfo AsWcfCreditor(this ICreditor creditor)
        {
            // A null creditor gives null, so callers can chain conversions without checking first.
            if (creditor == null)
                return null;

            // Address and bank account go through their own converters, which both return null for
            // null input. Every other member is copied by value or by reference as it stands.
            return new CreditorInfo
            {
                Address = creditor.Address.AsWcfAddress(),
                BankAccount = creditor.BankAccount.AsWcfBankAccount(),
                Email = creditor.Email,
                Name = creditor.Name,
                OrganisationNumber = creditor.OrganisationNumber,
                Number = creditor.Number,
                DefaultCurrencyCode = creditor.DefaultCurrencyCode,
                BillingEmail = creditor.BillingEmail,
                Phone = creditor.Phone,
                CultureName = creditor.CultureName
            };
        }

        /// <summary>
        ///     Creates a <see cref="Invoice" /> from a <see cref="IVoucher" />.
        /// </summary>
        /// <param name="vouchers">
        ///     The vouchers.
        /// </param>
        /// <param name="requireTotals">
        ///     (Optional) Indicates whether this <see cref="Invoice" /> requires totals.
        /// </param>
        /// <param name="requireLedgerTransactions">
        ///     (Optional) Indicates whether this <see cref="Invoice" /> requires ledger
        ///     transactions.
        /// </param>
        /// <returns>
        ///     This <see cref="Invoice" />.
        /// </returns>
        [return: NotNull]
        public static IEnumerable<Invoice> AsWcfVouchers(
            this IEnumerable<IVoucher> vouchers,
            bool requireTotals = true,
            bool requireLedgerTransactions = true)
        {
            // Select is deferred, so no voucher is converted until the result is enumerated.
            // Conversion errors appear during enumeration, not at this call. Enumerating twice
            // converts twice and creates new Invoice objects for any voucher that is not already
            // an Invoice. A null sequence makes Select throw ArgumentNullException.
            return vouchers.Select(v => v.AsWcfVoucher(requireTotals, requireLedgerTransactions));
        }

        /// <summary>
        ///     Creates a <see cref="Invoice" /> from a <see cref="IVoucher" />.
        /// </summary>
        /// <param name="invoice">
        ///     The <see cref="IVoucher" />.
        /// </param>
        /// <param name="requireTotals">
        ///     (Optional) Indicates whether this <see cref="Invoice" /> requires totals.
        /// </param>
        /// <param name="requireLedgerTransactions">
        ///     (Optional) Indicates whether this <see cref="Invoice" /> requires ledger
        ///     transactions.
        /// </param>
        /// <returns>
        ///     This <see cref="Invoice" />.
        /// </returns>
        public static Invoice AsWcfVoucher(
            this IVoucher invoice,
            bool requireTotals = true,
            bool requireLedgerTransactions = true)
        {
            // Unlike most converters here, a null voucher throws instead of returning null.
            if (invoice == null)
                throw new ArgumentNullException(nameof(invoice));

            // An existing Invoice is returned as the same instance, so the caller shares it and
            // later changes affect both. requireTotals and requireLedgerTransactions are not
            // checked on this path.
            if (invoice is Invoice i)
                return i;

            // Any failure while building the result is wrapped in one Exception naming the voucher
            // and its type. This includes the totals and ledger errors that are rethrown below.
            try
            {
                // Collections become arrays, or null when the source collection is null. A null
                // element in Lines reaches AsWcfInvoiceLine, which does not check for null, and
                // the outer catch wraps the resulting exception. ProjectName is copied into
                // Project, and each property pair becomes a new InvoiceProperty.
                Invoice invoiceResult = new Invoice
                {
                    Debtor = invoice.Debtor.AsWcfDebtor(),
                    VoucherType = invoice.VoucherType,
                    InvoiceNumber = invoice.InvoiceNumber,
                    SourceEntryId = invoice.SourceEntryId,
                    SynchronizationReference = invoice.SynchronizationReference,
                    Amount = invoice.Amount,
                    Rounding = invoice.Rounding,
                    Remainder = invoice.Remainder,
                    Currency = invoice.Currency,
                    Date = invoice.Date,
                    DateDue = invoice.DateDue,
                    DebtorReference = invoice.DebtorReference,
                    Kid = invoice.Kid,
                    LanguageCode = invoice.LanguageCode,
                    NetAmount = invoice.NetAmount,
                    Number = invoice.Number,
                    NumberFormatted = invoice.NumberFormatted,
                    SalesPerson = invoice.SalesPerson,
                    Department = invoice.Department,
                    Text = invoice.Text,
                    VatAmount = invoice.VatAmount,
                    CreditInvoiceNumber = invoice.CreditInvoiceNumber,
                    CashInvoice = invoice.CashInvoice,
                    NoMonitoring = invoice.NoMonitoring,
                    PrintedInvoice = invoice.PrintedInvoice.AsWcfAttachment(),
                    Lines = invoice.Lines?.Select(AsWcfInvoiceLine).ToArray(),
                    DeliveryAddress = invoice.DeliveryAddress.AsWcfAddress(),
                    DeliveryDate = invoice.DeliveryDate,
                    VoucherTypeCode = invoice.VoucherTypeCode,
                    DepartmentCode = invoice.DepartmentCode,
                    ProjectCode = invoice.ProjectCode,
                    Project = invoice.ProjectName,
                    BankAccountNumber = invoice.BankAccountNumber,
                    CreditorBankAccountNumber = invoice.CreditorBankAccountNumber,
                    Attachments = invoice.Attachments?.Select(AsWcfAttachment).ToArray(),
                    PaymentMethod = invoice.PaymentMethod,
                    PaymentMethodCode = invoice.PaymentMethodCode,
                    Properties = invoice.Properties?.Select(
                        p => new InvoiceProperty
                        {
                            Key = p.Key,
                            Value = p.Value
                        }).ToArray(),
                    OrderNumber = invoice.OrderNumber,
                    CashPayments = invoice.CashPayments?.AsWcfCashPayments().ToArray()
                };

                // Totals are converted outside the initializer so a failure can be tolerated. When
                // requireTotals is false and conversion throws, Totals stays unset and the rest of
                // the invoice is still returned. ToArray forces the lazy Select to run inside this
                // try.
                try
                {
                    invoiceResult.Totals = invoice.Totals?.Select(AsWcfTotalLine).ToArray();
                }
                catch (Exception)
                {
                     // ignored

                    if (requireTotals)
                        throw;
                }

                // Same pattern as the totals block. AsWcfLedgerTransactions is lazy, so ToArray is
                // what runs the conversion inside the try. With requireLedgerTransactions false, a
                // failure leaves LedgerTransactions unset.
                try
                {
                    invoiceResult.LedgerTransactions = invoice.LedgerTransactions?.AsWcfLedgerTransactions().ToArray();
                }
                catch (Exception)
                {
                     // ignored

                    if (requireLedgerTransactions)
                        throw;
                }

                return invoiceResult;
            }
            catch (Exception exception)
            {
                // The message is built from GetName and the unversioned qualified type name of the
                // source. The original exception is kept as InnerException.
                throw new Exception("Failed to create WcfInvoice from " + invoice.GetName() + " (" + invoice.GetType().GetUnversionedQualifiedName() + ")", exception);
            }
        }

        /// <summary>
        ///     Creates a <see cref="InvoiceLine" /> from the given <see cref="IInvoiceLine" />.
        /// </summary>
        /// <param name="l">
        ///     The <see cref="IInvoiceLine" />.
        /// </param>
        /// <returns>
        ///     This <see cref="InvoiceLine" />.
        /// </returns>
        public static InvoiceLine AsWcfInvoiceLine(this IInvoiceLine l)
        {
            // An existing InvoiceLine is returned as the same instance. There is no null check, so
            // a null line fails on the first member access below.
            if (l is InvoiceLine result)
                return result;

            // All members are copied one to one. Properties are copied pair by pair from the
            // interface's dictionary view into new InvoiceLineProperty objects, or left null when
            // that view is null.
            return new InvoiceLine
            {
                Amount = l.Amount,
                NetAmount = l.NetAmount,
                VatAmount = l.VatAmount,
                Text = l.Text,
                ProductNumber = l.ProductNumber,
                Quantity = l.Quantity,
                UnitCode = l.UnitCode,
                Date = l.Date,
                EndDate = l.EndDate,
                DiscountPercentage = l.DiscountPercentage,
                NetUnitPrice = l.NetUnitPrice,
                SalesAccount = l.SalesAccount,
                SalesAccountName = l.SalesAccountName,
                TaxCode = l.TaxCode,
                InvoiceLineType = l.InvoiceLineType,
                TotalCostPrice = l.TotalCostPrice,
                Project = l.Project,
                ProjectCode = l.ProjectCode,
                ProductCategoryName = l.ProductCategoryName,
                ProductCategoryNumber = l.ProductCategoryNumber,
                DefaultUnitPrice = l.DefaultUnitPrice,
                DepartmentCode = l.DepartmentCode,
                Department = l.Department,
                SupplierProductNumber = l.SupplierProductNumber,
                SourceEntryId = l.SourceEntryId,
                Properties = l.Properties?.Select(
                    p => new InvoiceLineProperty
                    {
                        Key = p.Key,
                        Value = p.Value
                    }).ToArray(),
                VatPercentage = l.VatPercentage
            };
        }

        /// <summary>
        /// Converts a total line, returning the same instance when it is already a TotalLine. A
        /// null argument fails when its first member is read, because there is no null check.
        /// </summary>
        public static TotalLine AsWcfTotalLine(this ITotalLine total)
        {
            if (total is TotalLine result)
                return result;

            return new TotalLine
            {
                NetAmount = total.NetAmount,
                Rounding = total.Rounding,
                VatAmount = total.VatAmount,
                GeneralLedgerAccount = total.GeneralLedgerAccount,
                GeneralLedgerAccountName = total.GeneralLedgerAccountName,
                ProjectCode = total.ProjectCode,
                DepartmentCode = total.DepartmentCode,
                FromDate = total.FromDate,
                ToDate = total.ToDate,
                VatClass = total.VatClass,
                TaxCode = total.TaxCode
            };
        }

        /// <summary>
        /// Returns null for a null address. Otherwise it always builds a new Address, even when the
        /// input already has the concrete type.
        /// </summary>
        [return: MaybeNull]
        public static Address AsWcfAddress([MaybeNull] this Galsarix.Ics.Contracts.IAddress address)
        {
            if (address == null)
                return null;

            return new Address
            {
                Name = address.Name,
                Address1 = address.Address1,
                Address2 = address.Address2,
                ZipCode = address.ZipCode,
                City = address.City,
                CountryCode = address.CountryCode,
                Country = address.Country
            };
        }

        /// <summary>
        /// Returns null for a null debtor. Otherwise it always builds a new Debtor, with no
        /// concrete-type shortcut. The nested address goes through AsWcfAddress.
        /// </summary>
        public static Debtor AsWcfDebtor(this Galsarix.Ics.Contracts.IDebtor debtor)
        {
            if (debtor == null)
                return null;

            // Properties are copied into new DebtorProperty objects, or left null when the source
            // has none.
            return new Debtor
            {
                Address = debtor.Address.AsWcfAddress(),
                CellPhone = debtor.CellPhone,
                CustomerGroup = debtor.CustomerGroup,
                Email = debtor.Email,
                Name = debtor.Name,
                NoMonitoring = debtor.NoMonitoring,
                Number = debtor.Number,
                OrganisationNumber = debtor.OrganisationNumber,
                PersonNumber = debtor.PersonNumber,
                Phone = debtor.Phone,
                PrivatePhone = debtor.PrivatePhone,
                Title = debtor.Title,
                FirstName = debtor.FirstName,
                LastName = debtor.LastName,
                DebtorReference = debtor.DebtorReference,
                Properties = debtor.Properties?.Select(
                        p => new DebtorProperty
                        {
                            Key = p.Key,
                            Value = p.Value
                        })
                    .ToArray()
            };
        }

        /// <summary>
        /// A null sequence gives null rather than an empty sequence. A non-null sequence is
        /// converted lazily, each time it is enumerated.
        /// </summary>
        [return: MaybeNull]
        public static IEnumerable<Attachment> AsWcfAttachments(
            [MaybeNull] this IEnumerable<IAttachment> attachments)
        {
            if (attachments == null)
                return null;

            // Null elements become null Attachment entries, because AsWcfAttachment returns null
            // for them.
            return attachments.Select(AsWcfAttachment);
        }

        /// <summary>
        /// Always creates a new Attachment. Attachment properties become plain StringProperty
        /// items, unlike the typed property classes used for invoices and lines.
        /// </summary>
        public static Attachment AsWcfAttachment(this IAttachment attachment)
        {
            if (attachment == null)
                return null;

            return new Attachment
            {
                ContentType = attachment.ContentType,
                File = attachment.File,
                Name = attachment.Name,
                Properties = attachment.Properties?.Select(s => new StringProperty { Key = s.Key, Value = s.Value }).ToArray()
            };
        }

        /// <summary>
        ///     Converts a <see cref="ILedgerTransaction" /> to a <see cref="LedgerTransaction" />.
        /// </summary>
        /// <param name="t">
        ///     The <see cref="ILedgerTransaction" />.
        /// </param>
        /// <returns>
        ///     A <see cref="LedgerTransaction" />.
        /// </returns>
        public static LedgerTransaction AsWcfLedgerTransaction(this ILedgerTransaction t)
        {
            // A null transaction gives null here, while AsWcfLedgerTransactionClone throws for
            // null.
            if (t == null)
                return null;

            // An existing LedgerTransaction is returned as the same instance, not copied.
            if (t is LedgerTransaction a)
                return a;

            // Any other implementation is copied member by member.
            return t.AsWcfLedgerTransactionClone();
        }

        /// <summary>
        ///     Converts a <see cref="ILedgerTransaction" /> to a <see cref="LedgerTransaction" />.
        /// </summary>
        /// <param name="t">
        ///     The <see cref="ILedgerTransaction" />.
        /// </param>
        /// <returns>
        ///     A <see cref="LedgerTransaction" />.
        /// </returns>
        public static LedgerTransaction AsWcfLedgerTransactionClone(this ILedgerTransaction t)
        {
            // This variant always produces a new object and rejects null. Call it directly to get
            // a copy even of a LedgerTransaction.
            if (t == null)
                throw new ArgumentNullException(nameof(t));

            try
            {
                // The Debtor is converted through AsWcfDebtor, which may return null. Properties
                // become LedgerTransactionProperty items.
                return new LedgerTransaction
                {
                    AccountNumber = t.AccountNumber,
                    AmountClass = t.AmountClass,
                    Credit = t.Credit,
                    Debit = t.Debit,
                    LedgerType = t.LedgerType,
                    Date = t.Date,
                    InvoiceNumber = t.InvoiceNumber,
                    Currency = t.Currency,
                    Text = t.Text,
                    DateDue = t.DateDue,
                    DeliveryDate = t.DeliveryDate,
                    VatClass = t.VatClass,
                    VoucherType = t.VoucherType,
                    Kid = t.Kid,
                    VoucherNumber = t.VoucherNumber,
                    VoucherTypeCode = t.VoucherTypeCode,
                    DepartmentCode = t.DepartmentCode,
                    TaxCode = t.TaxCode,
                    ProjectCode = t.ProjectCode,
                    ProjectName = t.ProjectName,
                    AccountName = t.AccountName,
                    Debtor = t.Debtor.AsWcfDebtor(),
                    CostsBearer = t.CostsBearer,
                    FromDate = t.FromDate,
                    EndDate = t.EndDate,
                    CreditInvoiceNumber = t.CreditInvoiceNumber,
                    Properties = t.Properties?.Select(
                        p => new LedgerTransactionProperty
                        {
                            Key = p.Key,
                            Value = p.Value
                        }).ToArray()
                };
            }
            catch (Exception exception)
            {
                // Concatenating t calls its ToString, so the message text depends on how the
                // source type formats itself.
                throw new Exception("Failed to create WcfLedgerTransaction from " + t, exception);
            }
        }

        /// <summary>
        ///     Converts each of the collection of <see cref="ILedgerTransaction" /> to a collection of <see cref="LedgerTransaction" />.
        /// </summary>
        /// <param name="transactions">
        ///     The <see cref="ILedgerTransaction" />.
        /// </param>
        public static IEnumerable<LedgerTransaction> AsWcfLedgerTransactions(
            this IEnumerable<ILedgerTransaction> transactions)
        {
            // A null sequence gives null. AsWcfVoucher guards this call with the null-conditional
            // operator before calling ToArray.
            if (transactions == null)
                return null;

            // Deferred, so each enumeration converts again. Null elements map to null entries
            // through AsWcfLedgerTransaction.
            return transactions.Select(t => t.AsWcfLedgerTransaction());
        }

        /// <summary>
        ///     Creates a <see cref="BankAccount" />  from a <see cref="IBankAccount" />.
        /// </summary>
        /// <param name="b">
        ///     The <see cref="IBankAccount" />.
        /// </param>
        /// <returns>
        ///     The <see cref="BankAccount" />.
        /// </returns>
        public static BankAccount AsWcfBankAccount(this Galsarix.Ics.FileFormats.IBankAccount b)
        {
            // Returns null for a null bank account and otherwise copies its three members into a
            // new BankAccount.
            if (b == null)
                return null;

            return new BankAccount
            {
                AccountNumber = b.AccountNumber,
                Bank = b.Bank,
                Owner = b.Owner
            };
        }
    }

    /// <summary>
    /// Serializable invoice line. It stores its properties as an array for the data contract and
    /// exposes them to IInvoiceLine callers as a dictionary.
    /// </summary>
    [DataContract]
    public class InvoiceLine : IInvoiceLine
    {
        [DataMember]
        public decimal? TotalCostPrice { get; set; }

        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public decimal? VatAmount { get; set; }

        [DataMember]
        public decimal? VatPercentage { get; set; }

        [DataMember]
        public string SourceEntryId { get; set; }

        [DataMember]
        public decimal? DefaultUnitPrice { get; set; }

        [DataMember]
        public decimal? NetUnitPrice { get; set; }

        [DataMember]
        public decimal? DiscountPercentage { get; set; }

        [DataMember]
        public decimal? NetAmount { get; set; }

        [DataMember]
        public decimal? Amount { get; set; }

        [DataMember]
        public string ProductNumber { get; set; }

        [DataMember]
        public string ProductCategoryNumber { get; set; }

        [DataMember]
        public string ProductCategoryName { get; set; }

        [DataMember]
        public string SupplierProductNumber { get; set; }

        [DataMember]
        public string UnitCode { get; set; }

        [DataMember]
        public decimal? Quantity { get; set; }

        [DataMember]
        public DateTime? Date { get; set; }

        [DataMember]
        public DateTime? EndDate { get; set; }

        [DataMember]
        public string SalesAccount { get; set; }

        [DataMember]
        public string SalesAccountName { get; set; }

        [DataMember]
        public string TaxCode { get; set; }

        [DataMember]
        public Library.InvoiceLineType InvoiceLineType { get; set; }

        [DataMember]
        public string ProjectCode { get; set; }

        [DataMember]
        public string Project { get; set; }

        [DataMember]
        public string DepartmentCode { get; set; }

        [DataMember]
        public string Department { get; set; }

        /// <summary>
        /// This array is the serialized form and the only stored copy of the line's properties.
        /// </summary>
        [DataMember]
        public InvoiceLineProperty[] Properties { get; set; }

        /// <summary>
        /// Explicit interface implementation, so code working through IInvoiceLine sees the
        /// read-only dictionary instead of the array.
        /// </summary>
        IReadOnlyDictionary<string, string> IInvoiceLine.Properties => PropertiesDictionary;

        /// <summary>
        /// Rebuilt on every access, so repeated reads in a loop create a new dictionary each time.
        /// It is null when Properties is null. ToDictionary throws ArgumentException on a duplicate
        /// key, and it also throws on a null key.
        /// </summary>
        public IReadOnlyDictionary<string, string> PropertiesDictionary => 
			Properties?.ToDictionary(a => a.Key, a => a.Value);

        /// <summary>
        /// Builds a short display text from quantity, unit, product number, text and amount. For
        /// example, Quantity 2, UnitCode "pcs", ProductNumber "A1", Text "Widget" and Amount 10
        /// give "2.00 pcsA1 Widget, 10.00". Without a unit the same line gives "2.00x A1 Widget,
        /// 10.00". The "0.00" format uses the current culture, so the decimal separator can be a
        /// comma.
        /// </summary>
        public override string ToString()
        {
            string text = "";

            // A quantity of zero, a negative quantity or no quantity adds nothing.
            if (Quantity.HasValue && Quantity.Value > 0)
            {
                if (!string.IsNullOrEmpty(UnitCode))
                    text += Quantity.Value.ToString("0.00") + " " + UnitCode;
                else
                    text += Quantity.Value.ToString("0.00") + "x ";
            }

            if (!string.IsNullOrEmpty(ProductNumber))
                text += ProductNumber + " ";

            // A null Text adds nothing, because string concatenation treats null as empty.
            text += Text;

            // Only a positive amount is appended, so zero and credit amounts are left out.
            if (Amount.HasValue && Amount.Value > 0)
                text += ", " + Amount.Value.ToString("0.00");

            return text;
        }
    }

    /// <summary>
    /// Empty subclasses of StringProperty give invoice-line and invoice properties their own data
    /// contract types. The extension methods rely on these distinct types to pick their overloads.
    /// </summary>
    [DataContract]
    public class InvoiceLineProperty : StringProperty { }

    [DataContract]
    public class InvoiceProperty : StringProperty { }

    /// <summary>
    /// Command result that carries number-range information for a source and a number-series
    /// information set.
    /// </summary>
    [DataContract]
    public class InvoiceRangeInformationResult : CommandResult
    {
        /// <summary>
        ///     Gets or sets the source identifier.
        /// </summary>
        /// <value>
        ///     The source identifier.
        /// </value>
        [DataMember]
        public long? SourceId { get; set; }

        /// <summary>
        ///     Gets or sets the number series information set identifier.
        /// </summary>
        /// <value>
        ///     The number series information set identifier.
        /// </value>
        [DataMember]
        public long? NumberSeriesInformationSetId { get; set; }

        /// <summary>
        ///     Gets or sets the ranges.
        /// </summary>
        /// <value>
        ///     The ranges.
        /// </value>
        [DataMember]
        public Range[] Ranges { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this InvoiceRangeInformationResult will keep the next number after the last
        ///     assigned.
        /// </summary>
        [DataMember]
        public bool Compact { get; set; }

        /// <summary>
        /// The error is carried as text rather than as an exception object.
        /// </summary>
        [DataMember]
        public string Exception { get; set; }
    }

    /// <summary>
    /// Data contract for data returned about one invoice. Number and Date are non-nullable, so they
    /// always serialize a value, and an unset Date is the default DateTime.
    /// </summary>
    [DataContract]
    public class InvoiceReturnData : IInvoiceReturnData
    {
        [DataMember]
        public int Number { get; set; }

        [DataMember]
        public string VoucherNumber { get; set; }

        [DataMember]
        public string DebtorNumber { get; set; }

        [DataMember]
        public string InvoiceNumber { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        /// Nullable, so "no fee" is kept distinct from a fee of zero.
        /// </summary>
        [DataMember]
        public decimal? AccruedFee { get; set; }

        [DataMember]
        public string Currency { get; set; }
    }
}
