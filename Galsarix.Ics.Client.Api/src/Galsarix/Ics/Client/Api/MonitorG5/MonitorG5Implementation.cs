/*
 * Reads invoices from a remote accounting API through a MonitorG5Context and turns them into
 * Voucher objects, each with lines, a debtor, addresses, properties and attachments.
 * FetchInvoiceRanges builds a context from Settings and blocks on GetInvoiceVouchers. That method
 * loads the VAT rate, delivery term and currency tables once, then queries the receivables of each
 * range and hands them to ToVouchers. ToVouchers gathers related records in batches, each query a
 * "contains(...)" filter over a list of ids, matches them in memory for each invoice, and calls
 * ToVoucherLines and ToVoucherLine to price the lines. Credit invoices are sign-flipped with a
 * factor of -1, and translated phrases and countries are read through the shared context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using Galsarix.Ics.ServiceContracts;
using Address = Galsarix.Ics.FileFormats.Address;
using Attachment = Galsarix.Ics.FileFormats.Attachment;
using Debtor = Galsarix.Ics.FileFormats.Debtor;
using InvoiceLine = Galsarix.Ics.FileFormats.InvoiceLine;

namespace Galsarix.Ics.Client.Api.MonitorG5
{

    /// <summary>
    /// Only FetchInvoiceRanges does real work; FetchOpenInvoices always throws. All the query and
    /// mapping helpers are static and take the context as an argument, so they can also be called
    /// without an instance.
    /// </summary>
    public class MonitorG5Implementation : IInvoiceRangeFetcher<MonitorG5Settings>
    {
        /// <summary>
        /// Fallback translation group used by GetTranslation when no phrase exists for the
        /// customer's own language id.
        /// </summary>
        private const long DefaultLanguageId = 1;

        /// <summary>
        /// Read again by Initialize on every fetch, so changed settings apply to the next call.
        /// </summary>
        public MonitorG5Settings Settings { get; }

        // ReSharper disable once UnusedMember.Global
        public MonitorG5Implementation(MonitorG5Settings settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        /// Blocks the calling thread until the whole async pipeline has finished. A fresh context
        /// is built for each call, so nothing is carried over between fetches. Exceptions from
        /// GetInvoiceVouchers surface here, for example on an empty range list or a missing
        /// customer, currency or VAT rate.
        /// </summary>
        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            return GetInvoiceVouchers(Initialize(), ranges).WaitForResult();
        }

        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            throw new NotImplementedException("Only fetching invoices is implemented");
        }

        /// <summary>
        /// Maps Settings onto the context constructor by position. The sixth and eighth arguments
        /// are fixed at null and true; every other argument comes from Settings.
        /// </summary>
        private MonitorG5Context Initialize()
        {
            var baseAdress = Settings.BaseUrl;
            var username = Settings.Username;
            var password = Settings.Password;
            var companyNumber = Settings.CompanyNumber;
            return new MonitorG5Context(baseAdress,
                                        username,
                                        password,
                                        Settings.LanguageCode,
                                        companyNumber,
                                        null,
                                        Settings.ForceRelogin,
                                        true,
                                        Settings.CharacterPositionOfCustomerDeliveryOption,
                                        Settings.CharacterPositionOfOrderNoFactoring,
                                        Settings.StartDate);
        }

        /// <summary>
        /// Throws ArgumentException when ranges is null or empty. Each range is queried on its own
        /// and the results are appended without de-duplication, so an invoice that falls inside two
        /// overlapping ranges is returned once per range.
        /// </summary>
        public static async Task<IEnumerable<IVoucher>> GetInvoiceVouchers(MonitorG5Context context, List<Range> ranges)
        {
            if (ranges.IsNullOrEmpty())
                throw new ArgumentException("ranges is null or empty.");

            // These three tables are loaded once, before the loop, and shared by every range and
            // invoice in the call.
            var vatRates = await GetVatRates(context).ConfigureAwait();
            var deliveryTerms = await GetDeliveryTerms(context).ConfigureAwait();
            var currencies = await GetCurrencies(context).ConfigureAwait();

            var vouchers = new List<IVoucher>();
            foreach (var range in ranges)
            {
                var invoices = await GetAccountReceivablesByRange(context, range);
                // A range with no receivables skips ToVouchers, and with it the whole set of batch
                // queries.
                if (invoices.IsNotNullOrEmpty())
                    vouchers.AddRange(await ToVouchers(context, vatRates, deliveryTerms, currencies, invoices.ToReadOnlyCollection()).ConfigureAwait());
            }

            return vouchers;
        }

        /// <summary>
        /// Looks up the order invoices whose LedgerId equals the Id of a receivable; this is the
        /// link ToVouchers uses to join the two records. For ids {5, 9} the filter becomes
        /// "contains(LedgerId,5,9)". An empty id array returns early, so the filter never holds an
        /// empty list.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5CustomerOrderInvoice>> GetCustomerOrderInvoicesByLedgerIds(MonitorG5Context context, long[] ledgerIds)
        {
            if (ledgerIds.IsNullOrEmpty())
                return Array.Empty<MonitorG5CustomerOrderInvoice>();

            const string orderInvoiceSelect = "DeliveryRows,InvoiceAddress,DeliveryAddress,CommunicationAddresses,DeliveryNoteNumber";
            string filter = "contains(LedgerId," + string.Join(",", ledgerIds) + ")";
            // The string goes in the third position, the same slot GetCustomers uses for its
            // expand list. Delivery rows, addresses and the delivery note number therefore arrive
            // inline with each invoice.
            var m = await context.PostQuery<MonitorG5CustomerOrderInvoice>("Sales/CustomerOrderInvoices", filter, orderInvoiceSelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Same query as GetCustomerOrderInvoicesByLedgerIds, but keyed on the invoice's own Id.
        /// GenerateAdvancePartialInvoiceLine uses it to load one earlier invoice at a time.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5CustomerOrderInvoice>> GetCustomerOrderInvoicesById(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5CustomerOrderInvoice>();

            const string orderInvoiceSelect = "DeliveryRows,InvoiceAddress,DeliveryAddress,CommunicationAddresses,DeliveryNoteNumber";
            string filter = "contains(Id," + string.Join(",", ids) + ")";
            var m = await context.PostQuery<MonitorG5CustomerOrderInvoice>("Sales/CustomerOrderInvoices", filter, orderInvoiceSelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Communication addresses and the external comment come inline. ToDebtor falls back to the
        /// addresses for an email, and GenerateVoucherText reads the comment.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5CustomerOrder>> GetCustomerOrders(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5CustomerOrder>();

            const string customeOrderSelect = "CommunicationAddresses,ExternalComment";
            string filter = "contains(Id," + string.Join(",", ids) + ")";
            var m = await context.PostQuery<MonitorG5CustomerOrder>("Sales/CustomerOrders", filter, customeOrderSelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Has no filter and loads every country. It is handed to context.GetCountry as the loader,
        /// rather than called directly by ToAddress.
        /// </summary>
        public static async Task<IEnumerable<MonitorG5Country>> LoadCountries(MonitorG5Context context)
        {
            return await context.PostQuery<MonitorG5Country>("Common/Countries", select: "Id,Code,Description,IsActive").ConfigureAwait();
        }

        public static async Task<IReadOnlyCollection<MonitorG5Project>> GetProjects(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5Project>();

            const string projectSelect = "Id,Code,Description";
            string filter = "contains(Id," + string.Join(",", ids) + ")";
            var m = await context.PostQuery<MonitorG5Project>("Common/Projects", filter, select: projectSelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// The expand list pulls in the navigation data that ToDebtor reads: extra fields for the
        /// GLN, language, invoice address, communication addresses and default reference. Those
        /// names are repeated in the select list.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5Customer>> GetCustomers(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5Customer>();

            const string customerExpand = "ExtraFields,Language,InvoiceAddress,CommunicationAddresses,DefaultReference";
            const string customerSelect = "Id,Name,Code,CorporationIdentificationNumber,VatNumber,DefaultReferenceId,CategoryString,ExtraFields,Language,InvoiceAddress,CommunicationAddresses,DefaultReference";
            string filter = "contains(Id," + string.Join(",", ids) + ")";
            var m = await context.PostQuery<MonitorG5Customer>("Sales/Customers", filter, customerExpand, customerSelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// BalanceChange on these records becomes the line quantity in ToVoucherLine.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5QuantityChange>> GetQuantityChanges(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5QuantityChange>();

            string filter = "contains(Id," + string.Join(",", ids) + ")";
            var m = await context.PostQuery<MonitorG5QuantityChange>("Inventory/QuantityChanges", filter).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Filtered on CustomerOrderId. ToVouchers matches these rows against order.Id.ToString(),
        /// so the field is compared as a string there.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5CustomerOrderPaymentPlanRow>> GetCustomerOrderPaymentPlanRows(MonitorG5Context context, long[] orderIds)
        {
            if (orderIds.IsNullOrEmpty())
                return Array.Empty<MonitorG5CustomerOrderPaymentPlanRow>();

            string filter = "contains(CustomerOrderId," + string.Join(",", orderIds) + ")";
            var m = await context.PostQuery<MonitorG5CustomerOrderPaymentPlanRow>("Sales/CustomerOrderPaymentPlanRows", filter).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Handed to context.GetTranslations as the loader that GetTranslation relies on.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5FormReportTranslation>> LoadFormReportTranslations(MonitorG5Context context, long[] phraseIds)
        {
            if (phraseIds.IsNullOrEmpty())
                return Array.Empty<MonitorG5FormReportTranslation>();

            string filter = "contains(PhraseId," + string.Join(",", phraseIds) + ")";
            var m = await context.PostQuery<MonitorG5FormReportTranslation>("Common/FormReportTranslations", filter).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Part is expanded so that ToVoucherLine can read the part number, description and GS1
        /// code without another query.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5CustomerOrderRow>> GetOrderRowsbyIds(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5CustomerOrderRow>();

            const string orderRowSelect = "Id,Part,FreeText,Price,Position,OrderRowType,PartId,ShowFreeTextIn,AdditionalRowDescription,RowIndex";
            const string orderRowExpand = "Part";
            string filter = "contains(Id," + string.Join(",", ids) + ")";

            var m = await context.PostQuery<MonitorG5CustomerOrderRow>("Sales/CustomerOrderRows", filter, orderRowExpand, orderRowSelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Returns every delivery row of the given orders, including rows already invoiced on other
        /// invoices or not invoiced yet. ToVoucherLines uses InvoiceId to separate rows on the
        /// current invoice from earlier partial invoices. InvoiceRow is expanded because it carries
        /// the price, discount and VAT rate id.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5CustomerOrderDeliveryRow>> GetCustomerOrderDeliveryRows(MonitorG5Context context, long[] orderIds)
        {
            if (orderIds.IsNullOrEmpty())
                return Array.Empty<MonitorG5CustomerOrderDeliveryRow>();

            const string deliveryRowExpand = "InvoiceRow";
            string filter = "contains(CustomerOrderId," + string.Join(",", orderIds) + ")";
            var m = await context.PostQuery<MonitorG5CustomerOrderDeliveryRow>("Sales/CustomerOrderDeliveryRows", filter, deliveryRowExpand).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        public static async Task<IReadOnlyCollection<MonitorG5Person>> GetPersons(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5Person>();

            const string personSelect = "Id,FirstName,LastName";
            string filter = "contains(Id," + string.Join(",", ids) + ")";
            var m = await context.PostQuery<MonitorG5Person>("Common/Persons", filter, select: personSelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        public static async Task<IReadOnlyCollection<MonitorG5DeliveryMethod>> GetDeliveryMethods(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5DeliveryMethod>();

            string filter = "contains(Id," + string.Join(",", ids) + ")";
            var m = await context.PostQuery<MonitorG5DeliveryMethod>("Common/DeliveryMethods", filter).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Filtered only by part id and not by customer. The lookup in ToVoucherLines therefore
        /// takes the first link whose PartId matches.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5CustomerPartLink>> GetCustomerPartLinks(MonitorG5Context context, long[] partIds)
        {
            if (partIds.IsNullOrEmpty())
                return Array.Empty<MonitorG5CustomerPartLink>();

            string filter = "contains(PartId," + string.Join(",", partIds) + ")";
            string select = "Id,CustomerPartNumber,Gs1Code,PartId";

            var m = await context.PostQuery<MonitorG5CustomerPartLink>("Sales/CustomerPartLinks", filter, select: select).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Loads every delivery term, since the filter, expand and select arguments are all null.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5DeliveryTerm>> GetDeliveryTerms(MonitorG5Context context)
        {
            var m = await context.PostQuery<MonitorG5DeliveryTerm>("Common/DeliveryTerms", null, null, null).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        public static async Task<IReadOnlyCollection<MonitorG5Currency>> GetCurrencies(MonitorG5Context context)
        {
            var currencySelect = "Id,Code";
            var m = await context.PostQuery<MonitorG5Currency>("Common/Currencies", null, null, currencySelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        public static async Task<IReadOnlyCollection<MonitorG5VatRate>> GetVatRates(MonitorG5Context context)
        {
            const string vatrateSelect = "Id,Percentage";
            var m = await context.PostQuery<MonitorG5VatRate>("Common/VatRates", null, null, vatrateSelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Builds the filter step by step. For From=100 and To=200 the result is "InvoiceType eq 1
        /// AND InvoiceNumber Ge 100 AND  InvoiceNumber Le 200". With only To=200 it becomes
        /// "InvoiceType eq 1  AND  InvoiceNumber Le 200". With neither bound, only the InvoiceType
        /// condition remains and every such receivable is fetched.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5AccountsReceivable>> GetAccountReceivablesByRange(MonitorG5Context context, Range range)
        {
            const string accountReceivebleSelect = "Id,InvoiceNumber,InvoiceDate,DueDate,InvoiceAmount,VatAmount,CurrencyId,VatAmountCurrencyId,VatAmountInCompanyCurrency,VatAmountInCompanyCurrencyCurrencyId,ExchangeRate,IsCredit";
            string filter = "InvoiceType eq 1 " + (range.From.HasValue ? $"AND InvoiceNumber Ge {range.From}" : "");
            // The filter is never empty at this point, because it always starts with the
            // InvoiceType clause. The " AND " therefore depends only on range.To.
            filter += filter.IsNotNullOrEmpty() && range.To.HasValue ? " AND " : "";
            filter += range.To.HasValue ? $" InvoiceNumber Le {range.To}" : "";

            var m = await context.PostQuery<MonitorG5AccountsReceivable>("Accounting/AccountsReceivables", filter, null, accountReceivebleSelect).ConfigureAwait();
            // The StartDate cut-off is applied after the download. Older receivables are
            // transferred, then dropped here.
            return m.Where(acc => acc.InvoiceDate >= context.StartDate).ToReadOnlyCollection();
        }

        /// <summary>
        /// Applies the same StartDate filter as the range query. An advance invoice dated before
        /// StartDate therefore comes back empty, and GenerateAdvancePartialInvoiceLine then returns
        /// null.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5AccountsReceivable>> GetAccountReceivablesByIds(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5AccountsReceivable>();

            const string accountReceivebleSelect = "Id,InvoiceNumber,InvoiceDate,DueDate,InvoiceAmount,VatAmount,CurrencyId,VatAmountCurrencyId,VatAmountInCompanyCurrency,VatAmountInCompanyCurrencyCurrencyId,ExchangeRate,IsCredit";
            string filter = "contains(Id," + string.Join(",", ids) + ")";

            var m = await context.PostQuery<MonitorG5AccountsReceivable>("Accounting/AccountsReceivables", filter, null, accountReceivebleSelect).ConfigureAwait();
            return m.Where(acc => acc.InvoiceDate >= context.StartDate).ToReadOnlyCollection();
        }

        public static async Task<IReadOnlyCollection<MonitorG5Part>> GetParts(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5Part>();

            const string partSelect = "Id,PartNumber,Description,Gs1Code";
            string filter = "contains(Id," + string.Join(",", ids) + ")";

            var m = await context.PostQuery<MonitorG5Part>("Inventory/Parts", filter, select: partSelect).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// FileLinks are expanded so that GetAttachments can build file paths from them.
        /// </summary>
        public static async Task<IReadOnlyCollection<MonitorG5Comment>> GetComments(MonitorG5Context context, long[] ids)
        {
            if (ids.IsNullOrEmpty())
                return Array.Empty<MonitorG5Comment>();

            const string expand = "FileLinks";
            string filter = "contains(Id," + string.Join(",", ids) + ")";

            var m = await context.PostQuery<MonitorG5Comment>("Common/Comments", filter, expand).ConfigureAwait();
            return m.ToReadOnlyCollection();
        }

        /// <summary>
        /// Runs one batch query for each kind of related record across all invoices of a range,
        /// then joins them in memory for each invoice. Orders must load before persons and
        /// comments, and order invoices before nearly everything else, because their ids feed those
        /// queries.
        /// </summary>
        public static async Task<IEnumerable<IVoucher>> ToVouchers(MonitorG5Context context,
            IReadOnlyCollection<MonitorG5VatRate> vatRates,
            IReadOnlyCollection<MonitorG5DeliveryTerm> deliveryTerms,
            IReadOnlyCollection<MonitorG5Currency> currencies,
            IReadOnlyCollection<MonitorG5AccountsReceivable> invoices)
        {
            var customerOrderInvoices = await GetCustomerOrderInvoicesByLedgerIds(context, invoices.Select(inv => inv.Id).ToArray()).ConfigureAwait();
            // Several invoices can belong to the same order, so the order ids are de-duplicated
            // before they are reused by three queries.
            var orderIds = customerOrderInvoices.Select(inv => inv.BusinessContactOrderId).Distinct().ToArray();
            var deliveryOrdersRows = await GetCustomerOrderDeliveryRows(context, orderIds);
            var allPaymentPlanRows = await GetCustomerOrderPaymentPlanRows(context, orderIds).ConfigureAwait();
            // A payment plan row without a part contributes 0 to the id list rather than being
            // skipped.
            var paymentPlanRowsParts = await GetParts(context, allPaymentPlanRows.Select(p => p.PartId ?? 0).Distinct().ToArray()).ConfigureAwait();
            var deliveryMethods = await GetDeliveryMethods(context, customerOrderInvoices.Select(inv => inv.DeliveryMethodId ?? 0).Distinct().ToArray()).ConfigureAwait();
            var orders = await GetCustomerOrders(context, orderIds).ConfigureAwait();
            var ourReferences = await GetPersons(context, orders.Select(p => p.OurReferenceId ?? 0).Distinct().ToArray()).ConfigureAwait();
            var projects = await GetProjects(context, customerOrderInvoices.Select(i => i.ProjectId ?? 0).Distinct().ToArray()).ConfigureAwait();
            var customers = await GetCustomers(context, customerOrderInvoices.Select(i => i.InvoiceBusinessContactId).Distinct().ToArray()).ConfigureAwait();
            // The ids are collected from the delivery rows embedded in each order invoice, and
            // they are not de-duplicated.
            var ordersRows = await GetOrderRowsbyIds(context, customerOrderInvoices.SelectMany(inv => inv.DeliveryRows.Select(r => r.CustomerOrderRowId ?? 0)).ToArray()).ConfigureAwait();
            var quantityChanges = await GetQuantityChanges(context, customerOrderInvoices.SelectMany(inv => inv.DeliveryRows.Select(r => r.QuantityChangeId ?? 0)).ToArray()).ConfigureAwait();
            // Only orders that actually reference a comment contribute ids, so no placeholder 0 is
            // sent here.
            var externalComments = await GetComments(context, orders.Where(o => o.ExternalCommentId.HasValue).Select(o => o.ExternalCommentId.Value).ToArray()).ConfigureAwait();
            var partLinks = await GetCustomerPartLinks(context, ordersRows.Where(r => r.PartId.HasValue).Select(r => r.PartId!.Value).ToArray());

            var vouchers = new List<IVoucher>();
            // Each receivable becomes one voucher. The lookups below search the batch results, and
            // any missing customer order invoice, order, customer or currency throws. That aborts
            // the whole batch.
            foreach (var invoice in invoices)
            {
                var isCredit = invoice.IsCredit;
                // Used to negate the header amounts and every line amount of a credit invoice, so
                // credits carry negative values throughout.
                var amountFactor = isCredit ? -1 : 1;
                var customerOrderInvoice = customerOrderInvoices.FirstOrDefault(inv => inv.LedgerId == invoice.Id) ?? throw new Exception($"Customer order invoice with ledger id {invoice.Id} was not found.");
                var order = orders.FirstOrDefault(o => o.Id == customerOrderInvoice.BusinessContactOrderId) ?? throw new Exception($"Customer order with id {customerOrderInvoice.BusinessContactOrderId} was not found.");
                // deliveryRows holds every delivery row of the order across all of its invoices.
                // Later steps narrow it by InvoiceId where only this invoice matters.
                var deliveryRows = deliveryOrdersRows.Where(r => r.CustomerOrderId == order.Id).ToReadOnlyCollection();
                var paymentPlanRows = allPaymentPlanRows.Where(p => p.CustomerOrderId == order.Id.ToString()).ToReadOnlyCollection();
                var customer = customers.FirstOrDefault(c => c.Id == customerOrderInvoice.InvoiceBusinessContactId) ?? throw new Exception($"Customer with id {customerOrderInvoice.InvoiceBusinessContactId} was not found.");
                // The text comes from the comment loaded inline with the order, while the
                // separately fetched externalComments is used only for attachments.
                var voucherText = GenerateVoucherText(context, paymentPlanRows.IsNotNullOrEmpty() ? paymentPlanRows : Array.Empty<MonitorG5CustomerOrderPaymentPlanRow>(), paymentPlanRowsParts, order.ExternalComment, customer.Language);
                var project = customerOrderInvoice.ProjectId.HasValue ? projects.FirstOrDefault(p => p.Id == customerOrderInvoice.ProjectId!.Value) : null;
                var deliveryTerm = deliveryTerms.FirstOrDefault(dt => dt.Id == customerOrderInvoice.DeliveryTermId);
                // Keeps the order rows referenced by any delivery row of this order, not only
                // those on this invoice. ToVoucherLines does the narrower filtering.
                var voucherOrderRows = ordersRows.Where(r => deliveryRows.Any(delRow => delRow.CustomerOrderRowId == r.Id)).ToReadOnlyCollection();
                var ourReference = ourReferences.FirstOrDefault(r => r.Id == order.OurReferenceId);
                var deliveryMethod = deliveryMethods.FirstOrDefault(dm => dm.Id == customerOrderInvoice.DeliveryMethodId);
                var invoiceQuantityChanges = quantityChanges.Where(q => deliveryRows.Any(d => d.QuantityChangeId == q.Id)).ToReadOnlyCollection();
                // Counts distinct local calendar dates among the delivery rows billed on this
                // invoice. Rows delivered at different times on the same day count once.
                var uniqueDeliveryDate = deliveryRows.Where(dr => dr.InvoiceId == customerOrderInvoice.Id).Select(r => r.DeliveryDate.LocalDateTime.Date).Distinct().ToReadOnlyCollection();
                var deliveryAddress = customerOrderInvoice.DeliveryAddress != null ? ToAddress(context, customerOrderInvoice.DeliveryAddress) : null;
                // With exactly one date, the voucher gets DeliveryDate and the lines stay plain.
                // With two or more, the voucher date is null and each line gets its own date text.
                // With none, neither is set.
                var showDeliveryDateOnEachLine = uniqueDeliveryDate.Count > 1;

                var voucher = new Voucher
                {
                    Number = invoice.InvoiceNumber,
                    Date = invoice.InvoiceDate.LocalDateTime,
                    DateDue = invoice.DueDate.LocalDateTime,
                    OrderNumber = order.OrderNumber,
                    DebtorReference = order.BusinessContactReferenceName ?? customer.DefaultReference?.Name,
                    SourceEntryId = invoice.Id.ToString(),
                    DeliveryAddress = deliveryAddress,
                    DeliveryDate = uniqueDeliveryDate.Count == 1 ? uniqueDeliveryDate.Single() : null,
                    VoucherType = isCredit ? VoucherType.Credit : VoucherType.Debit,
                    ProjectCode = project?.Code,
                    ProjectName = project?.Description,
                    Currency = currencies.FirstOrDefault(cur => cur.Id == invoice.CurrencyId)?.Code ?? throw new Exception($"Currency {invoice.CurrencyId} was not found."),
                    VatAmount = invoice.VatAmount * amountFactor,
                    Amount = invoice.InvoiceAmount * amountFactor,
                    Text = voucherText,
                    Debtor = ToDebtor(context, customer, order, customerOrderInvoice.InvoiceAddress)
                };

                // The voucher is passed in so that the lines can use its LanguageCode for the date
                // text.
                var lines = await ToVoucherLines(context, customerOrderInvoice, vatRates, deliveryRows, voucher, voucherOrderRows, showDeliveryDateOnEachLine, invoiceQuantityChanges, amountFactor, partLinks, customer.Language).ConfigureAwait();
                // The header net amount is invoice amount minus VAT, sign-adjusted. Example: 1250
                // and 250 on a debit give 1000. If the lines add up to 999.98, rounding is -0.02,
                // NetAmount becomes 999.98 and Rounding becomes 0.02. NetAmount therefore always
                // equals the line sum, and Rounding holds the header net minus that sum. Text-only
                // lines add zero to the sum.
                var netAmount = (invoice.InvoiceAmount - invoice.VatAmount) * amountFactor;
                var rounding = lines.Sum(inv => inv.NetAmount ?? 0) - netAmount;
                voucher.Lines = lines.ToArray();
                voucher.NetAmount = netAmount + rounding;
                voucher.Rounding = rounding * decimal.MinusOne;
                // Attachments are added only when the order references a comment and that comment
                // reports file links.
                if (order.ExternalCommentId.HasValue)
                {
                    var comment = externalComments.FirstOrDefault(c => c.Id == order.ExternalCommentId);
                    if (comment?.HasFileLinks == true)
                    {
                        voucher.Attachments = GetAttachments(comment);
                    }
                }

                voucher.AddToProperties("SourceSystem", "MonitorG5");
                // The exchange rate is written in invariant culture, so the decimal separator does
                // not depend on the machine's culture.
                voucher.AddToProperties("CurrencyRate", invoice.ExchangeRate.ToInvariantCultureString());
                voucher.AddToPropertiesIfNotNullOrEmpty("OurReference", ourReference != null ? ourReference.FirstName + " " + ourReference.LastName : null);
                voucher.AddToPropertiesIfNotNullOrEmpty("DeliveryTermName", deliveryTerm?.Description);
                voucher.AddToPropertiesIfNotNullOrEmpty("CustomerOrderNumber", order.BusinessContactOrderNumber);
                // Newlines are collapsed and non-alphanumeric characters are removed from the
                // goods label before it is stored.
                voucher.AddToPropertiesIfNotNullOrEmpty("MonitorG5.ShippingReference", order.GoodsLabel.ToSingleLine().RemoveNonAlphaNumericCharacters());
                voucher.AddToPropertiesIfNotNullOrEmpty("MonitorG5.PackageNo", customerOrderInvoice.DeliveryNoteNumber);
                voucher.AddToPropertiesIfNotNullOrEmpty("MonitorG5.NoFactoring", GetNoFactoringForOrder(context.CharacterPositionOfOrderNoFactoring, order).ToInvariantCultureString());
                // The concatenation always yields at least a single space, so this property is
                // added even when the method description and the address number are both missing.
                voucher.AddToPropertiesIfNotNullOrEmpty("MonitorG5.DeliveryMethod", deliveryMethod?.Description + " " + order.GoodsAddressNumber);

                vouchers.Add(voucher);
            }

            return vouchers;
        }

        /// <summary>
        /// Emits the lines in order-row RowIndex order. Each delivery row billed on this invoice
        /// produces its priced line, then any part-link and GS1 text lines, then one reference line
        /// per earlier advance invoice on the same order row, then free-text lines for its child
        /// delivery rows.
        /// </summary>
        private static async Task<InvoiceLine[]> ToVoucherLines(MonitorG5Context context,
            MonitorG5CustomerOrderInvoice invoice,
            IReadOnlyCollection<MonitorG5VatRate> vatRates,
            IReadOnlyCollection<MonitorG5CustomerOrderDeliveryRow> deliveryRows,
            Voucher voucher,
            IReadOnlyCollection<MonitorG5CustomerOrderRow> orderRows,
            bool showDeliveryDateOnEachLine,
            IReadOnlyCollection<MonitorG5QuantityChange> invoiceQuantityChanges,
            int amountFactor,
            IReadOnlyCollection<MonitorG5CustomerPartLink> partLinks,
            MonitorG5LanguageCode customerLanguage)
        {
            var invoiceLines = new List<InvoiceLine>();
            // PartialInvoices holds the other delivery rows of the same order row that were
            // already billed on a different invoice. Delivery rows with no matching order row are
            // left out entirely, so they produce no line.
            var deliveryRowsGroupedByOrder = deliveryRows
                .Where(r => r.InvoiceId == invoice.Id)
                .Where(r => orderRows.Any(or => or.Id == r.CustomerOrderRowId))
                .Select(r => new
                {
                    DeliveryRow = r,
                    OrderRow = orderRows.First(or => or.Id == r.CustomerOrderRowId),
                    PartialInvoices = deliveryRows.Where(dr => dr.CustomerOrderRowId == r.CustomerOrderRowId && dr.InvoiceId.HasValue && dr.InvoiceId != invoice.Id).ToReadOnlyCollection()
                })
                .OrderBy(r => r.OrderRow.RowIndex);
            foreach (var row in deliveryRowsGroupedByOrder)
            {
                invoiceLines.AddRange(ToVoucherLine(context,
                                                    voucher.LanguageCode,
                                                    row.DeliveryRow,
                                                    row.DeliveryRow.InvoiceRow,
                                                    row.OrderRow,
                                                    showDeliveryDateOnEachLine,
                                                    vatRates,
                                                    invoiceQuantityChanges.FirstOrDefault(q => q.Id == row.DeliveryRow.QuantityChangeId),
                                                    partLinks.FirstOrDefault(p => row.OrderRow != null && row.OrderRow.PartId.HasValue && p.PartId == row.OrderRow.PartId.Value),
                                                    amountFactor,
                                                    customerLanguage));
                // Each earlier partial row costs two remote queries inside
                // GenerateAdvancePartialInvoiceLine. Only advance invoices that resolve to a
                // receivable add a line.
                foreach (var partialInvoiceDeliveryRow in row.PartialInvoices)
                {
                    var advancePartialInvoiceLine = await GenerateAdvancePartialInvoiceLine(context, partialInvoiceDeliveryRow.InvoiceId!.Value, customerLanguage).ConfigureAwait();
                    if (advancePartialInvoiceLine != null)
                    {
                        invoiceLines.Add(advancePartialInvoiceLine);
                    }
                }

                // Child rows are delivery rows whose ParentId points at the current row. They
                // appear only as zero-amount free-text lines after their parent.
                var childRows = deliveryRows.Where(r => r.ParentId == row.DeliveryRow.Id).ToReadOnlyCollection();
                if (childRows.IsNotNullOrEmpty())
                {
                    // The child order rows are fetched separately, on top of the batch loaded in
                    // ToVouchers, only to sort the children by RowIndex.
                    var childsOrderRows = await GetOrderRowsbyIds(context, childRows.Where(r => r.CustomerOrderRowId.HasValue).Select(inv => inv.CustomerOrderRowId!.Value).ToArray()).ConfigureAwait();
                    // A child whose order row is not found has a null sort key, which the default
                    // comparer places before the rest.
                    var rowsToIterate = deliveryRows.Where(r => r.ParentId == row.DeliveryRow.Id).Select(dr => new { DeliveryRow = dr, OrderRow = childsOrderRows.FirstOrDefault(or => or.Id == dr.CustomerOrderRowId) })
                        .OrderBy(r => r.OrderRow?.RowIndex)
                        .ToReadOnlyCollection();
                    foreach (var r in rowsToIterate)
                    {
                        invoiceLines.Add(GenerateTextInvoiceLine("", r.DeliveryRow.FreeText));
                    }
                }
            }

            return invoiceLines.ToArray();
        }

        /// <summary>
        /// Uses the address on the invoice itself and falls back to the customer's invoice address.
        /// The VAT number on the order takes precedence over the customer's.
        /// </summary>
        public static Debtor ToDebtor(MonitorG5Context context,
            MonitorG5Customer customer,
            MonitorG5CustomerOrder order,
            MonitorG5Address? invoiceAddressFromInvoice)
        {
            var gln = customer.ExtraFields.FirstOrDefault(f => f.Identifier == "GLN-NUMMER");
            // An address qualifies when it is an email and its RecipientOf flags include every bit
            // of PeckOrContactPerson; other flags may also be set. The customer's addresses are
            // searched first and the order's only if none qualifies.
            var defaultEmail = customer.CommunicationAddresses.FirstOrDefault(c => (c.RecipientOf & MonitorG5CommunicationAddressRecipientFunction.PeckOrContactPerson) == MonitorG5CommunicationAddressRecipientFunction.PeckOrContactPerson && c.Type == MonitorG5CommunicationAddressType.Email) ??
                                  order.CommunicationAddresses.FirstOrDefault(c => (c.RecipientOf & MonitorG5CommunicationAddressRecipientFunction.PeckOrContactPerson) == MonitorG5CommunicationAddressRecipientFunction.PeckOrContactPerson && c.Type == MonitorG5CommunicationAddressType.Email);
            var address = invoiceAddressFromInvoice ?? customer.InvoiceAddress;
            return new Debtor
            {
                Number = customer.Code,
                Name = customer.Name,
                Email = defaultEmail?.CommunicationAddressValue,
                OrganisationNumber = customer.CorporationIdentificationNumber,
                Address = address != null ? ToAddress(context, address) : null,
                DebtorReference = customer.DefaultReferenceId.ToString()
            }
            .AddToPropertiesIfNotNull("Debtor.MonitorG5.DeliveryOption", GetDeliveryOption(context.CharacterPositionOfCustomerDeliveryOption, customer.CategoryString))
            .AddToPropertiesIfNotNull("Debtor.GLN", gln?.StringValue)
            .AddToPropertiesIfNotNull("Debtor.LanguageCode", customer.Language.Code)
            .AddToPropertiesIfNotNull("Debtor.VatNumber", order.VatNumber ?? customer.VatNumber);
        }

        /// <summary>
        /// The country is resolved through the context with LoadCountries as the loader. An unknown
        /// CountryId leaves the country name and code null rather than throwing.
        /// </summary>
        public static Address ToAddress(MonitorG5Context context, MonitorG5Address address)
        {
            var country = context.GetCountry(address.CountryId, LoadCountries);
            return new Address
            {
                Name = address.Addressee,
                ZipCode = address.PostalCode,
                Address1 = address.Field1,
                Address2 = address.Field2.Append(address.Field3),
                City = address.Locality,
                Country = country?.Description,
                CountryCode = country?.Code
            };
        }

        /// <summary>
        /// Computes the priced line and appends up to two zero-amount text lines, one for the
        /// customer part number and one for the GS1 code. Example: price 200, quantity 3 and
        /// discount 10 give gross 600, discount 60.00 and net 540. VAT at 25 adds 135, for an
        /// Amount of 675. On a credit, every amount and the unit price are negated, while Quantity
        /// stays positive.
        /// </summary>
        public static IEnumerable<InvoiceLine> ToVoucherLine(MonitorG5Context context,
            string languageCode,
            MonitorG5CustomerOrderDeliveryRow deliveryRow,
            MonitorG5CustomerOrderInvoiceRow invoiceRow,
            MonitorG5CustomerOrderRow? orderRow,
            bool showDeliveryDateOnEachLine,
            IEnumerable<MonitorG5VatRate> vatRates,
            MonitorG5QuantityChange? quantityChange,
            MonitorG5CustomerPartLink? partLink,
            int amountFactor,
            MonitorG5LanguageCode customerLanguage)
        {
            const int percentageConvertFactor = 100; //monitor returns 45 representing 45%
            // A missing quantity change gives quantity 0, which makes every amount on the line
            // zero.
            var quantity = quantityChange?.BalanceChange ?? decimal.Zero;
            var vatRate = vatRates.FirstOrDefault(v => v.Id == invoiceRow.VatRateId) ?? throw new Exception($"Vat rate with id {invoiceRow.VatRateId} was not found.");
            // A null price makes the product null, which then becomes 0.
            var grossAmount = (invoiceRow.Price * quantity * amountFactor).GetValueOrDefault();
            // Only the discount is rounded, to two decimals. The VAT amount below is not rounded,
            // and a null discount gives 0.
            var discountAmount = (grossAmount * (invoiceRow.Discount / percentageConvertFactor)).RoundAmount(2).GetValueOrDefault();
            var netAmount = grossAmount - discountAmount;
            var vatAmount = netAmount * (vatRate.Percentage / percentageConvertFactor);
            var lines = new List<InvoiceLine>();
            var invoiceLine = new InvoiceLine
            {
                SourceEntryId = deliveryRow.Id.ToString(),
                Text = string.Join(" ", (orderRow.AdditionalRowDescription ?? orderRow.Part?.Description ?? orderRow.FreeText ?? "").SplitToLines(30))
            };

            invoiceLine.ProductNumber = orderRow?.Part?.PartNumber;
            invoiceLine.DiscountPercentage = invoiceRow?.Discount;
            invoiceLine.NetUnitPrice = invoiceRow?.Price * amountFactor;
            invoiceLine.NetAmount = netAmount;
            invoiceLine.VatAmount = vatAmount;
            invoiceLine.Amount = netAmount + vatAmount;
            invoiceLine.VatPercentage = vatRate.Percentage;
            invoiceLine.Quantity = quantity;

            if (showDeliveryDateOnEachLine)
            {
                // The culture override affects the translated label and the short date format. An
                // empty language code gives a null resource, which a using statement accepts and
                // does not dispose.
                using (languageCode.IsNullOrEmpty() ? null : new ThreadCultureOverride(new CultureInfo(languageCode)))
                {
                    invoiceLine.Text = invoiceLine.Text.Append(Translations.DeliveryDate + ": " + deliveryRow.DeliveryDate.LocalDateTime.ToShortDateString());
                }
            }

            lines.Add(invoiceLine);

            // The prefix is the translated article-number phrase. If no translation exists in
            // either language, the text starts with ": ".
            if (partLink != null && partLink.CustomerPartNumber.IsNotNullOrEmpty())
            {
                var phrase = GetTranslation(context, MonitorG5Context.ArticleNumberPhraseId, customerLanguage.Id);
                lines.Add(GenerateTextInvoiceLine(partLink.Id.ToInvariantCultureString(), phrase?.Phrase + ": " + partLink.CustomerPartNumber));
            }

            if (orderRow?.Part?.Gs1Code.IsNotNullOrEmpty() == true)
            {
                var phrase = GetTranslation(context, MonitorG5Context.Gs1CodePhraseId, customerLanguage.Id);
                lines.Add(GenerateTextInvoiceLine(orderRow.Part.Id.ToInvariantCultureString(), phrase?.Phrase + ": " + orderRow.Part.Gs1Code));
            }

            return lines;
        }

        /// <summary>
        /// Returns a text line such as "&lt;advance phrase&gt;: &lt;invoice number&gt;" for an
        /// earlier invoice of type InAdvance. It returns null for other types, for an invoice
        /// without a LedgerId, or when the receivable is not returned, for example because its date
        /// precedes StartDate. First throws if the invoice id itself is not found.
        /// </summary>
        private static async Task<InvoiceLine?> GenerateAdvancePartialInvoiceLine(MonitorG5Context context, long partialInvoiceId, MonitorG5LanguageCode customerLanguage)
        {
            var invoice = (await GetCustomerOrderInvoicesById(context, new[] { partialInvoiceId }).ConfigureAwait()).First();
            if (invoice.PartialInvoiceType != MonitorG5PartialInvoiceType.InAdvance)
                return null;

            var partialInvoiceTypePhrase = GetPartialInvoiceTypePhrase(context, invoice.PartialInvoiceType.GetValueOrDefault(), customerLanguage);
            if (invoice.LedgerId.HasValue)
            {
                var invoices = await GetAccountReceivablesByIds(context, new[] { invoice.LedgerId.Value }).ConfigureAwait();
                var accountsReceivable = invoices.FirstOrDefault();
                if (accountsReceivable != null)
                {
                    return GenerateTextInvoiceLine("", $"{partialInvoiceTypePhrase}: {accountsReceivable.InvoiceNumber}");
                }
            }

            return null;
        }

        /// <summary>
        /// Looks for the phrase in the group whose id equals the customer's language id, then in
        /// DefaultLanguageId. It returns null when neither has it, so callers guard with ?.Phrase.
        /// </summary>
        private static MonitorG5FormReportTranslation GetTranslation(MonitorG5Context context, long phraseId, long customerLanguageId)
        {
            var translations = context.GetTranslations(LoadFormReportTranslations);
            return translations.FirstOrDefault(t => t.PhraseId == phraseId && t.FormReportTranslationGroupId == customerLanguageId) ??
                   translations.FirstOrDefault(t => t.PhraseId == phraseId && t.FormReportTranslationGroupId == DefaultLanguageId);
        }

        /// <summary>
        /// All three amounts are zero, so these lines leave the voucher's line sum, and with it the
        /// rounding, unchanged.
        /// </summary>
        private static InvoiceLine GenerateTextInvoiceLine(string sourceEntryId, string? text)
        {
            return new InvoiceLine()
            {
                SourceEntryId = sourceEntryId,
                Text = text,
                Amount = decimal.Zero,
                NetAmount = decimal.Zero,
                VatAmount = decimal.Zero,
            };
        }

        /// <summary>
        /// Starts from the external comment's raw text and appends one entry per payment plan row
        /// of type Delivery, InAdvance or InArrears, sorted by RowIndex. The numbering starts at 1
        /// and counts only the included rows, so skipped types leave no gaps. The final coalesce
        /// guarantees a non-null result.
        /// </summary>
        private static string GenerateVoucherText(MonitorG5Context context,
            IEnumerable<MonitorG5CustomerOrderPaymentPlanRow> orderPaymentPlanRows,
            IReadOnlyCollection<MonitorG5Part> parts,
            MonitorG5Comment? externalComment,
            MonitorG5LanguageCode customerLanguage)
        {
            string result = "";
            if (externalComment != null)
            {
                result = externalComment.RawText;
            }

            var phrase = GetTranslation(context, MonitorG5Context.PartialInvoicePhraseId, customerLanguage.Id);
            var rowIndex = 1;
            foreach (var planRow in orderPaymentPlanRows.Where(p => p.PartialInvoiceType == MonitorG5PartialInvoiceType.Delivery || p.PartialInvoiceType == MonitorG5PartialInvoiceType.InAdvance || p.PartialInvoiceType == MonitorG5PartialInvoiceType.InArrears).OrderBy(r => r.RowIndex))
            {
                var partialInvoiceTypePhrase = GetPartialInvoiceTypePhrase(context, planRow.PartialInvoiceType, customerLanguage);
                var part = parts.FirstOrDefault(p => p.Id == planRow.PartId);
                result = result.Append(GeneratePaymentPlanRow(rowIndex, phrase?.Phrase, planRow, part, partialInvoiceTypePhrase));
                // checked makes an overflow of the counter throw instead of wrapping to a negative
                // number.
                rowIndex = checked(rowIndex + 1);
            }

            return result ?? "";
        }

        /// <summary>
        /// The description is the override text when present, otherwise the translated type phrase
        /// if the row has no part, otherwise the part description. Commas are stripped from the
        /// invariant amount string. A null prefix leaves a leading space.
        /// </summary>
        private static string GeneratePaymentPlanRow(int rowIndex,
            string? prefix,
            MonitorG5CustomerOrderPaymentPlanRow planRow,
            MonitorG5Part? part,
            string invoiceTypePhrase)
        {
            var desc = planRow.OverrideDescription.IsNotNullOrEmpty() ? planRow.OverrideDescription!
                : part == null ? invoiceTypePhrase
                : part.Description;

            var amount = planRow.Amount.ToAmountString(CultureInfo.InvariantCulture).Replace(",", "");
            return $"{prefix} {rowIndex} {desc} {amount}";
        }

        /// <summary>
        /// Only Delivery and InAdvance have translated phrases; the other known types give an empty
        /// string. Any value outside the listed cases throws ArgumentOutOfRangeException.
        /// </summary>
        private static string GetPartialInvoiceTypePhrase(MonitorG5Context context, MonitorG5PartialInvoiceType invoiceType, MonitorG5LanguageCode customerLanguage)
        {
            string? phrase = invoiceType switch
            {
                MonitorG5PartialInvoiceType.Delivery => GetTranslation(context, MonitorG5Context.InvoiceOnDeliveryPhraseId, customerLanguage.Id)?.Phrase,
                MonitorG5PartialInvoiceType.InAdvance => GetTranslation(context, MonitorG5Context.AdvanceInvoicePhraseId, customerLanguage.Id)?.Phrase,
                MonitorG5PartialInvoiceType.NotInitialized => null,
                MonitorG5PartialInvoiceType.InArrears => null,
                MonitorG5PartialInvoiceType.Text => null,
                _ => throw new ArgumentOutOfRangeException(nameof(invoiceType), invoiceType, null)
            };

            return phrase ?? string.Empty;
        }

        /// <summary>
        /// Reads one character of the category string at a zero-based position. For example,
        /// position 2 of "ABN" or "abn" gives true. It returns false when no position is configured
        /// or the string is too short.
        /// </summary>
        private static bool GetNoFactoringForOrder(int? characterPositionOfOrderNoFactoring, MonitorG5CustomerOrder order)
        {
            if (characterPositionOfOrderNoFactoring.HasValue && order.CategoryString.IsNotNullOrEmpty() && order.CategoryString!.Length > characterPositionOfOrderNoFactoring.Value)
            {
                var orderChar = order.CategoryString[characterPositionOfOrderNoFactoring.Value].ToString();
                return orderChar.IsNullOrEmpty() == false && orderChar!.Equals("N", StringComparison.InvariantCultureIgnoreCase);
            }

            return false;
        }

        /// <summary>
        /// Uses the same zero-based position rule as GetNoFactoringForOrder but returns the
        /// character itself. A null result makes ToDebtor skip the property.
        /// </summary>
        private static string? GetDeliveryOption(int? characterPositionOfCustomerDeliveryOption, string? categoryString)
        {
            if (characterPositionOfCustomerDeliveryOption.HasValue && categoryString.IsNotNullOrEmpty() && categoryString!.Length > characterPositionOfCustomerDeliveryOption.Value)
            {
                return categoryString[characterPositionOfCustomerDeliveryOption.Value].ToString();
            }

            return null;
        }

        /// <summary>
        /// Path.GetFileName drops any directory part stored in Filename, and the path is rebuilt
        /// from Directory with a backslash. Missing files are skipped without error, and existing
        /// files are read fully into memory.
        /// </summary>
        private static Attachment[] GetAttachments(MonitorG5Comment externalComment)
        {
            var result = new List<Attachment>();
            foreach (var fileLink in externalComment.FileLinks)
            {
                var fileName = Path.GetFileName(fileLink.Filename);
                var file = fileLink.Directory + @"\" + fileName;
                if (File.Exists(file))
                {
                    var attachment = new Attachment
                    {
                        Name = fileName,
                        ContentType = MimeContentType.GetContentType(fileName),
                        File = File.ReadAllBytes(file)
                    };

                    result.Add(attachment);
                }
            }

            return result.ToArray();
        }
    }
}
