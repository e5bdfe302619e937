/*
 * Fetches invoices, open invoices and payments from an InforM3 ION API and converts the returned
 * records into vouchers. Each public fetch method builds an InforM3Context from Settings through
 * Authenticate, builds a transaction URL for the context's API version, and passes it to
 * VouchersFromUrl. VouchersFromUrl downloads the response and parses it as XML for version 1 or
 * JSON for version 2, then sends each record through ProcessVoucherRecord. ProcessVoucherRecord
 * fills the debtor and amount fields, then the invoice fields or the payment fields, and keeps a
 * voucher only if its number is in one of the given ranges and its division matches the configured
 * one. Open-invoice results are grouped by invoice number so that entries with transaction code
 * "20" reduce the main invoice's remainder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Xml.Serialization;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.ServiceContracts;
using Address = Galsarix.Ics.FileFormats.Address;
using Debtor = Galsarix.Ics.FileFormats.Debtor;
using Formatting = Newtonsoft.Json.Formatting;
using Newtonsoft.Json;

namespace Galsarix.Ics.Client.Api.InforM3
{
    public class InforM3Implementation : IInvoiceRangeFetcher<InforM3Settings>, IPaymentRangeFetcher<InforM3Settings>
    {
        /// <summary>
        /// Date pattern shared by the URL date parameters in FetchInvoices and by every
        /// ParseDateExact call on response fields, so both sides use the same eight-digit
        /// year-month-day form.
        /// </summary>
        public static string DateFormat { get; } = "yyyyMMdd";

        public InforM3Implementation(InforM3Settings settings)
        {
            // A null settings object is rejected at construction, so Authenticate can read
            // Settings without null checks.
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public InforM3Settings Settings { get; }

        /// <summary>
        /// This might be super forwards incompatible, but the API only gives you like 30 open invoices in its API request.
        /// This in unacceptable for partners with many more invoices, so I instead request all invoices from the last year (configurable) AND is within the ranges..
        /// </summary>
        /// <param name="ranges"></param>
        /// <returns></returns>
        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            if (ranges is null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            // Authenticate builds a new context on every call, so each public fetch uses its own
            // context.
            var context = Authenticate();
            if (context.ApiVersion == InforM3ApiVersion.Version1)
            {
                throw new NotImplementedException("Only fetching of payments and open invoices are implemented for InforM3 ION API v1.0");
            }
            // Blocks the caller until the async fetch completes, for up to fifteen minutes.
            // Passing CancellationToken.None means the only limit is that timeout.
            return FetchInvoices(context, ranges.ToReadOnlyCollection(), CancellationToken.None).WaitForResult(timeout: TimeSpan.FromMinutes(15));
        }

        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            // Unlike FetchInvoiceRanges, this path accepts both API versions and does not check
            // ranges for null before use. It blocks on the async method using WaitForResult's
            // default timeout.
            return FetchOpenInvoices(Authenticate(), ranges, CancellationToken.None).WaitForResult();
        }

        /// <summary>
        /// This might be super forwards incompatible, but the API only gives you like 30 open invoices in its API request.
        /// This in unacceptable for partners with many more invoices, so I instead request all invoices from the last year (configurable) AND is within the ranges..
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ranges"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "HeapView.PossibleBoxingAllocation")]
        public static async Task<IEnumerable<IVoucher>> FetchInvoices(InforM3Context context, IReadOnlyCollection<Range> ranges, CancellationToken cancellationToken)
        {
            // Only version 2 can build the invoice URL. The registration-date window runs from
            // context.StartDate to today.
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            string url;
            if (context.ApiVersion == InforM3ApiVersion.Version2)
            {
                url = $"LstFSLEDG_INVO" +
                      $"?dateformat=YMD8" +
                      $"&excludeempty=false" +
                      $"&righttrim=true" +
                      $"&format=PRETTY" +
                      $"&extendedresult=true" +
                      $"&cono={context.CompanyCode}" +
                      $"&maxrecs=0" +
                      $"&F_RGDT={context.StartDate.ToString(DateFormat, CultureInfo.InvariantCulture)}" +
                      $"&T_RGDT={DateTime.Today.ToString(DateFormat, CultureInfo.InvariantCulture)}";

                // If the ranges only contain integers, we can do an additional filter when fetching the invoices
                if (ranges.All(r => r.NumberFormat.IsNullOrEmpty()))
                {
                    // Narrows the server query to one invoice-number span that covers all ranges.
                    // An open lower bound becomes 1 and an open upper bound becomes
                    // 999999999999999. For example, ranges 100..500 and open..900 give F_CINO=1
                    // and T_CINO=900. The per-range filtering still happens later in
                    // ProcessVoucherRecord.
                    url += $"&F_CINO={ranges.Min(r => r.From ?? 1)}&T_CINO={ranges.Max(r => r.To ?? 999999999999999)}";
                }
            }
            else
            {
                throw new NotSupportedException("ApiVersion with value " + context.ApiVersion + " is not supported yet.");
            }

            // Each returned record has already been filtered by range and division inside
            // VouchersFromUrl. Only the date trim below remains.
            var vouchers = await VouchersFromUrl(context, url, ranges, cancellationToken).ConfigureAwait(false);

            // The StartDate filter value specifies the invoice debit date.
            // The server will return invoices from a specified calendar year around that specified date.
            // For example, if we specify StartDate at 2020-06-30, the invoices returned starts at 2020-01-01.
            // This trims the response to include only invoices from existing from the specified date.
            return vouchers.Where(v => v.Date >= context.StartDate);
        }
        /// <summary>
        /// Open items are requested without any date or number window, and maxrecs=0 is passed for
        /// both API versions.
        /// </summary>
        public static async Task<IEnumerable<IVoucher>> FetchOpenInvoices(InforM3Context context, IReadOnlyCollection<Range> ranges, CancellationToken cancellationToken)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            string url;
            switch (context.ApiVersion)
            {
                case InforM3ApiVersion.Version1:
                    // The version 1 URL carries its parameters as ";"-separated segments and ends
                    // with "?". This lets the "&ESDIVI=" parameter that VouchersFromUrl appends
                    // fall into the query string.
                    url = $"LstFSLEDG_OPEN;cono={context.CompanyCode};divi=;maxrecs=0?";
                    break;
                case InforM3ApiVersion.Version2:
                    url = $"LstFSLEDG_OPEN" +
                          $"?dateformat=YMD8" +
                          $"&excludeempty=false" +
                          $"&righttrim=true" +
                          $"&format=PRETTY" +
                          $"&extendedresult=true" +
                          $"&cono={context.CompanyCode}" +
                          $"&maxrecs=0";
                    break;
                default:
                    // Any API version other than 1 or 2 stops here, before a request is sent.
                    throw new ArgumentOutOfRangeException();
            }
            // We don't filter by number format here, since open invoices can have some very high, but valid InvoiceNumbers.
            return await VouchersFromUrl(context, url, ranges, cancellationToken);
        }

        [SuppressMessage("ReSharper", "MaximumChainedReferences")]
        public static async Task<IEnumerable<IVoucher>> VouchersFromUrl(InforM3Context context, string url, IReadOnlyCollection<Range> ranges, CancellationToken cancellationToken)
        {
            var vouchers = new List<IVoucher>();
            // BaseUrl and the relative transaction URL are joined directly, so the relative URL
            // must already contain a "?" for the division parameter to be appended correctly.
            var requestUrl = context.BaseUrl + url;
            requestUrl += "&ESDIVI=" + context.CompanyDivisionCode;
            context.Debug("Getting " + requestUrl);
            // The raw response string is kept outside the try block so that the catch below can
            // include it in its error message.
            var result = await context.GetString(requestUrl, cancellationToken).ConfigureAwait(false);
            try
            {
                if (context.ApiVersion == InforM3ApiVersion.Version1)
                {
                    var s = new XmlSerializer(typeof(InforM3Result));
                    // An empty version 1 response is turned into an exception here. The catch
                    // below wraps it together with the URL.
                    if (result is null)
                    {
                        throw new NullReferenceException(nameof(result));
                    }
                    var apiResult = (InforM3Result)s.Deserialize(new StringReader(result));
                    // RecordsToVouchers and ApiResultToVouchers do the range and division
                    // filtering, so this list holds only vouchers that passed both checks.
                    vouchers.AddRangeIfNotNull(RecordsToVouchers(context, apiResult, ranges, requestUrl));
                }
                else if (context.ApiVersion == InforM3ApiVersion.Version2)
                {
                    var data = result.DeserializeJson<InforM3ApiV2ApiResult>();
                    if (data == null)
                    {
                        throw new NullReferenceException(nameof(data));
                    }

                    vouchers.AddRangeIfNotNull(ApiResultToVouchers(context, data, ranges, requestUrl));
                }
                else
                {
                    throw new NotImplementedException(nameof(context.ApiVersion) + "=" + context.ApiVersion);
                }
            }
            catch (Exception ex)
            {
                // Every parsing or mapping failure is rewrapped with the request URL and the
                // response text shortened by MaxLength(1000), so the error log shows what the
                // server returned. The original exception is kept as the inner exception.
                throw new Exception("Failed to handle the following data from " + requestUrl + Environment.NewLine + result.MaxLength(1000), ex);
            }

            return vouchers;
        }

        public void Debug(string msg)
        {
        }

        [SuppressMessage("ReSharper", "MaximumChainedReferences")]
        private InforM3Context Authenticate()
        {
            // When Settings.StartDate is null, the start date falls back to one year before today.
            // This start date drives the invoice date window and the payment year loop.
            return new InforM3Context(Settings.BaseUrl, Settings.TokenUrl, Settings.Username, Settings.Password, Settings.CompanyCode, Settings.CompanyDivisionCode, Debug, Settings.IgnoreCertificateValidationErrors, Settings.BasicAuthUsernameOverride, Settings.BasicAuthPasswordOverride, Settings.ApiVersion, Settings.StartDate ?? DateTime.Today.AddYears(-1));
        }

        /// <summary>
        /// This might be super forwards incompatible, but the API only gives you like 1000 open payments in its API request
        /// This in unacceptable for partners with many more payments.
        /// I instead work around a limit in the grid export by doing a request for each year.
        /// </summary>
        /// <param name="ranges"></param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "HeapView.PossibleBoxingAllocation")]
        public IEnumerable<IVoucher> FetchPaymentRanges(List<Range> ranges)
        {
            var context = Authenticate();

            var endDate = DateTime.Today;
            var allVouchers = new List<IVoucher>();
            // Issues one payment request per calendar year, from the start year to the current
            // year. If StartDate is in March of year N and today is in May of year N+2, three
            // requests are made: March to Dec 31 of N, all of N+1, and Jan 1 to today of N+2.
            for (var year = context.StartDate.Year; year <= endDate.Year; year++)
            {
                // The first year starts at StartDate instead of Jan 1, and the last year ends at
                // today instead of Dec 31. Max and Min clamp the calendar year to the overall
                // window.
                var yearStart = context.StartDate.Max(new DateTime(year, 1, 1));
                var yearEnd = endDate.Min(new DateTime(year, 1, 1).AddYears(1).AddDays(-1));
                string url;
                switch (context.ApiVersion)
                {
                    case InforM3ApiVersion.Version1:
                        url = $"LstFSLEDG_PAID" +
                              $";cono={context.CompanyCode}" +
                              $";divi=" +
                              $";maxrecs=0" +
                              $"?F_CUAM=-999999999" +
                              $"&T_CUAM=0" +
                              $"&F_ACDT={yearStart:yyyyMMdd}" +
                              $"&T_ACDT={yearEnd:yyyyMMdd}" +
                              $"&ESYEA4={year}";
                        break;
                    case InforM3ApiVersion.Version2:
                        url = $"LstFSLEDG_PAID" +
                              $"?cono={context.CompanyCode}" +
                              $"&maxrecs=0" +
                              $"&dateformat=YMD8" +
                              $"&excludeempty=false" +
                              $"&righttrim=true" +
                              $"&format=PRETTY" +
                              $"&extendedresult=true" +
                              $"&F_CUAM=-999999999" +
                              $"&T_CUAM=0" +
                              $"&F_ACDT={yearStart:yyyyMMdd}" +
                              $"&T_ACDT={yearEnd:yyyyMMdd}" +
                              $"&ESYEA4={year}" +
                              $"&ESDIVI={context.CompanyDivisionCode}";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(context.ApiVersion), context.ApiVersion, "No mapping found");
                }

                // The yearly requests run one after another and block each time, so the result
                // list is in year order.
                allVouchers.AddRange(VouchersFromUrl(context, url, ranges, CancellationToken.None).WaitForResult());
            }

            return allVouchers;
        }

        public static IReadOnlyCollection<IVoucher> ApiResultToVouchers(InforM3Context context, InforM3ApiV2ApiResult apiResult, IReadOnlyCollection<Range> ranges, string requestUrl)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (apiResult is null)
            {
                throw new ArgumentNullException(nameof(apiResult));
            }
            if (ranges is null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            var allVouchers = new List<Voucher>();
            // A response marked as unsuccessful stops processing before any result is read. The
            // full response is serialized into the exception message.
            if (!apiResult.IsSuccess)
            {
                throw new NotSupportedException("apiResult had invalid data: " + apiResult.AsJson(Formatting.Indented));
            }
            foreach (var result in apiResult.Results.GetValueOrDefault())
            {
                if (result == null)
                {
                    context.Debug("Skipping empty result.");
                    continue;
                }
                var vouchers = new List<Voucher>();
                var isOpen = IsOpen(result.Transaction);
                var isPaid = IsPaid(result.Transaction);
                var isInvoice = IsInvoice(result.Transaction);
                // Results from LstFSLEDG_OPEN, LstFSLEDG_PAID and LstFSLEDG_INVO are accepted. Any
                // other transaction name throws, and the exception text includes that name.
                if (!isOpen && !isPaid && !isInvoice)
                {
                    throw new NotSupportedException("Only invoices; open and paid transactions are supported at the moment." + result.Transaction);
                }
                if (apiResult.Results.IsNullOrEmpty())
                {
                    context.Debug("No records found");
                    return Array.Empty<IVoucher>();
                }
                foreach (var record in result.Records.WhereNotNull())
                {
                    // The ESTRCD value converted to ushort is passed in the rowIndex slot. It is
                    // used in debug text, in the ResultRowIndex property and in error messages.
                    var voucher = ProcessVoucherRecord(context, ranges, requestUrl, record.TryGet("ESTRCD")?.ToUInt16(), record, isOpen, isPaid, isInvoice);
                    if (voucher != null)
                    {
                        vouchers.AddIfNotNull(voucher);
                    }
                }
                // Only open-invoice results are merged by invoice number. Invoice and payment
                // results are added as they are.
                allVouchers.AddRangeIfNotNull(isOpen ? MergeUnpaidVouchers(vouchers) : vouchers);
                context.Debug($"Read {allVouchers.Count} entries");
            }

            return allVouchers;
        }

        /// <summary>
        /// XML legacy version
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result"></param>
        /// <param name="ranges"></param>
        /// <param name="requestUrl"></param>
        /// <returns></returns>
        public static IReadOnlyCollection<IVoucher> RecordsToVouchers(InforM3Context context, InforM3Result result, IReadOnlyCollection<Range> ranges, string requestUrl)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (result == null)
            {
                // A null XML result yields an empty list instead of an exception. In contrast,
                // ApiResultToVouchers rejects a null apiResult.
                return new List<IVoucher>();
            }
            if (ranges == null)
            {
                throw new ArgumentNullException(nameof(ranges));
            }
            var vouchers = new List<Voucher>();

            var isOpen = IsOpen(result.Transaction);
            var isPaid = IsPaid(result.Transaction);
            // The XML path has no invoice transaction, so only open and paid results are accepted,
            // and false is always passed for isInvoice below.
            if (!isOpen && !isPaid)
            {
                throw new NotSupportedException("Only open and paid transactions are supported at the moment. Got unknown transaction type: " + result.Transaction);
            }

            if (result.Records == null)
            {
                context.Debug("No records found");
                return new List<IVoucher>();
            }

            foreach (var record in result.Records)
            {
                // Turns the XML name/value pairs into a dictionary and trims trailing whitespace
                // from each value. This way the XML fields match the right-trimmed JSON fields
                // that version 2 requests with righttrim=true.
                var fields = record.NameValue.Select(nvp => new KeyValuePair<string, string>(nvp.Name, nvp.Value.TrimEnd())).ToDictionary();
                var voucher = ProcessVoucherRecord(context, ranges, requestUrl, record.RowIndex, fields, isOpen, isPaid, false);
                if (voucher != null)
                {
                    vouchers.Add(voucher);
                }
            }

            context.Debug($"Read {vouchers.Count} entries");
            return isOpen ? MergeUnpaidVouchers(vouchers) : vouchers;
        }

        [SuppressMessage("ReSharper", "HeapView.ClosureAllocation")]
        private static Voucher? ProcessVoucherRecord(InforM3Context context, IReadOnlyCollection<Range> ranges, string requestUrl, ushort? rowIndex, IReadOnlyDictionary<string, string> fields, bool isOpen, bool isPaid, bool isInvoice)
        {
            // A record with no fields is logged and skipped instead of failing the whole result.
            if (fields.IsNullOrEmpty())
            {
                context.Debug("Skipping empty record" + (rowIndex.HasValue ? $" with index: {rowIndex}" : null));
                return null;
            }
            try
            {
                var voucher = CreateVoucherWithCommonFields(fields, context.CompanyDivisionCode);
                voucher.AddToPropertiesIfNotNullOrEmpty("InforM3.ResultRowIndex", rowIndex?.ToString());
                voucher.AddToProperties("InforM3.RequestUrl", requestUrl);

                // Open items and invoices share one mapping. A false return means the record has
                // no usable voucher number, and the record is dropped.
                if (isOpen || isInvoice)
                {
                    if (!AddInvoiceRecordNameValuePairsToVoucher(voucher, fields, isOpen))
                    {
                        return null;
                    }
                    // The type is set only if the field mapping left it unspecified. A transaction
                    // code "20" that was already marked Payment keeps that type. Otherwise a
                    // negative amount makes a Credit: for example, -250 gives Credit and 250 gives
                    // Invoice.
                    if (voucher.VoucherType == VoucherType.Unspecified)
                    {
                        voucher.VoucherType = voucher.Amount < 0 ? VoucherType.Credit : VoucherType.Invoice;
                    }
                }
                else if (isPaid)
                {
                    AddPaymentFieldsToVoucher(voucher, fields);
                    if (voucher.VoucherType == VoucherType.Unspecified)
                    {
                        voucher.VoucherType = VoucherType.Payment;
                    }
                }
                // IF some open invoice has an invoice number above the range, the partner might specify a very high range, such as 999.999.999.999.999.
                bool isInRange = ranges.Any(r => r.InRange(voucher.NumberFormatted, true));
                // A voucher is returned only if its formatted number lies in at least one range
                // and its InforM3.Division property equals the context division. The division
                // comes from ESDIVI, or from the context's division when ESDIVI is absent.
                if (isInRange && voucher.Properties.TryGet("InforM3.Division") == context.CompanyDivisionCode)
                {
                    return voucher;
                }
            }
            catch (Exception e)
            {
                // rowIndex + 1 gives a one-based record number in the message. When rowIndex is
                // null, the number is left blank. Every field is listed as key=value lines.
                throw new Exception("Failed to read record " + (rowIndex + 1) + Environment.NewLine + fields.Select(nv => nv.Key + "=" + nv.Value).Implode(Environment.NewLine), e);
            }

            return null;
        }

        private static IReadOnlyCollection<Voucher> MergeUnpaidVouchers(List<Voucher> vouchers)
        {
            var mergedVouchers = new List<Voucher>();
            // Vouchers are grouped by InvoiceNumber. Rows with transaction code "20" and the main
            // invoice share that number, so they land in the same group.
            foreach (var invoiceNumberGroup in vouchers.GroupBy(v=>v.InvoiceNumber))
            {
                // The main invoice is the row whose transaction number is not "20". When TrySingle
                // yields no voucher for the group, all of its rows are kept unmerged.
                var mainInvoice = invoiceNumberGroup.TrySingle(v => v.Properties.TryGet("InforM3.TransactionNumber") != "20");
                if (mainInvoice == null)
                {
                    mergedVouchers.AddRange(invoiceNumberGroup);
                    continue;
                }

                // The remainder is the sum of all amounts in the group. For example, a main
                // invoice of 1000 with "20" rows of -400 and -600 gives 0, and the group is
                // dropped. With only the -400 row it gives 600, and the main invoice is kept.
                mainInvoice.Remainder = invoiceNumberGroup.Sum(v => v.Amount);
                // A remainder smaller than 0.01 in magnitude counts as fully paid, and the invoice
                // is left out of the result.
                if (Math.Abs(mainInvoice.GetRemainder()) < 0.01m)
                {
                    continue;
                }

                mergedVouchers.Add(mainInvoice);
            }

            return mergedVouchers;
        }

        private static bool IsOpen(string transaction)
        {
            // A null transaction name compares as false instead of throwing.
            return transaction?.EqualText("LstFSLEDG_OPEN") == true;
        }

        private static bool IsPaid(string transaction)
        {
            return transaction?.EqualText("LstFSLEDG_PAID") == true;
        }

        private static bool IsInvoice(string transaction)
        {
            return transaction?.EqualText("LstFSLEDG_INVO")==true;
        }

        private static bool AddInvoiceRecordNameValuePairsToVoucher(Voucher v, IReadOnlyDictionary<string, string> fields, bool isOpen)
        {
            if (v is null)
            {
                throw new ArgumentNullException(nameof(v));
            }
            if (fields is null)
            {
                throw new ArgumentNullException(nameof(fields));
            }
            try
            {
                // ESIVDT is read with the indexer, so a record without it throws. The exception is
                // wrapped below with the full field set.
                v.Date = fields["ESIVDT"].ParseDateExact(DateFormat);
                var dateDue = fields.TryGet("ESDUDT").ParseDateExactNullable(DateFormat) ?? v.Date;
                var warningDate = fields.TryGet("ESRVDT").ParseDateExactNullable(DateFormat);
                // The due date is the later of the due date and the warning date. If ESDUDT is
                // missing, the invoice date stands in for the due date. For example, a due day of
                // the 10th and a warning day of the 20th give a DateDue on the 20th.
                v.DateDue = dateDue.Max(warningDate ?? dateDue);

                if (isOpen)
                {
                    var transactionCode = fields.TryGet("ESTRCD");
                    v.AddToProperties("InforM3.TransactionNumber", transactionCode);
                    // Only open items carry a transaction code. Rows with code "20" are marked
                    // Payment here, which stops ProcessVoucherRecord from retyping them and
                    // excludes them as the main invoice in MergeUnpaidVouchers.
                    if (transactionCode == "20")
                    {
                        v.VoucherType = VoucherType.Payment; //skip
                    }
                }

                var vonr = fields.TryGet("ESVONO");
                v.AddToProperties("InforM3.VoucherNumber", vonr)
                 .AddToProperties("CollectionWarningDate", warningDate)
                 .AddToProperties("InforM3.PostponedDueDate", warningDate)
                 .AddToProperties("InforM3.CollectionStatusCode", fields.TryGet("ESCLCD")) // Forsendelsesstatus (L5)
                 .AddToProperties("InforM3.InterestRule", fields.TryGet("OKIICT")) // Renteregelkode (I0)
                 .AddToProperties("InforM3.ReminderCategoryRule", fields.TryGet("OKRMCT")) ; // Rykkerkategori (O1)
                var cino = fields.TryGet("ESCINO");

                // A positive ESCINO on an invoice or unspecified voucher becomes the formatted
                // number. Otherwise the voucher number is used, and ESCINO is kept as
                // InvoiceNumber so that MergeUnpaidVouchers can group the row with its invoice.
                if (cino.GetNumber() > 0 && v.VoucherType.IsInvoiceOrUnspecified())
                {
                    v.NumberFormatted = cino;
                }
                else
                {
                    // A non-open record without a voucher number cannot be numbered, so false is
                    // returned and the caller drops it. Open records continue even with an empty
                    // number.
                    if (vonr.IsNullOrEmpty() && !isOpen)
                    {
                        return false;
                    }
                    v.NumberFormatted = vonr;
                    v.InvoiceNumber = cino;
                }
                var kid16 = fields.TryGet("EXSEXI");
                var kid25 = fields.TryGet("FSPAIN");
                // EXSEXI is preferred when its control digit is valid. FSPAIN is tried only as a
                // fallback. If neither is valid, Kid is left unset.
                if (Kid.IsValidControlDigit(kid16))
                {
                    v.Kid = kid16;
                }
                else if (Kid.IsValidControlDigit(kid25))
                {
                    v.Kid = kid25;
                }
                v.DepartmentCode = fields.TryGet("OKSDST");
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to read fields" + Environment.NewLine + Newtonsoft.Json.JsonConvert.SerializeObject(fields, Formatting.Indented), e);
            }
        }

        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static void AddPaymentFieldsToVoucher(Voucher v, IReadOnlyDictionary<string, string> fields)
        {
            if (v is null)
            {
                throw new ArgumentNullException(nameof(v));
            }
            if (fields is null)
            {
                throw new ArgumentNullException(nameof(fields));
            }
            try
            {
                var infrmEGFEID = fields.TryGet("EGFEID");
                var infrmEGFNCN = fields.TryGet("EGFNCN");
                v.AddToProperties("InforM3.BillingYear", fields.TryGet("ESYEA4"))
                 .AddToProperties("InforM3.PostingDate", fields.TryGet("ESACDT")?.ParseDateExact(DateFormat))
                 .AddToProperties("InforM3.InvoiceYear", fields.TryGet("ESINYR"))
                 .AddToProperties("InforM3.JournalNumber", fields.TryGet("ESJRNO"))
                 .AddToProperties("InforM3.JournalEntryNumber", fields.TryGet("ESJSNO"))
                 .AddToProperties("InforM3.EGFEID", infrmEGFEID)
                 .AddToProperties("InforM3.EGFNCN", infrmEGFNCN);
                // Since && binds tighter than ||, the flag is set for exactly two field pairs:
                // EGFEID "GL01" with EGFNCN "41", or EGFEID "AR30" with EGFNCN "99".
                if (infrmEGFEID == "GL01" && infrmEGFNCN == "41" || infrmEGFEID == "AR30" && infrmEGFNCN == "99")
                {
                    v.AddToProperties("IsPaymentFromCollectionAgency", bool.TrueString); // this is a payment from costumer to the collection agency
                }
                var invNr = fields["ESCINO"];
                // Leading zeros are removed only from purely numeric invoice numbers, so "000456"
                // becomes "456" while mixed values stay unchanged. This matches the way debtor
                // numbers are normalized.
                v.InvoiceNumber = invNr.IsNumber() ? invNr.TrimStart('0') : invNr;
                // Leading zeros are trimmed, so a voucher number like "0012300" becomes
                // "12300".
                v.NumberFormatted = fields["ESVONO"].TrimStart(new [] {'0'});
                // ESCINO, ESVONO and ESDTP5 are read with the indexer, so a payment record missing
                // any of them fails and is wrapped with its fields serialized.
                v.Date = fields["ESDTP5"].ParseDateExact(DateFormat);
            }
            catch(Exception e)
            {
                throw new Exception("Failed to read fields" + Environment.NewLine + Newtonsoft.Json.JsonConvert.SerializeObject(fields), e);
            }
        }

        private static Voucher CreateVoucherWithCommonFields(IReadOnlyDictionary<string, string> fields, string division)
        {
            if (fields == null)
            {
                throw new ArgumentNullException(nameof(fields));
            }
            // ESPYNO and OKCUNM are required and read with the indexer. All other debtor and
            // address fields go through TryGet and may be absent.
            var debtorNumber = fields["ESPYNO"];
            var v = new Voucher
            {
                Debtor = new Debtor
                {
                    Number = debtorNumber.IsNumber() ? debtorNumber.TrimStart('0') : debtorNumber,
                    Name = fields["OKCUNM"],
                    Address = new Address
                    {
                        Address1 = fields.TryGet("OKCUA1"),
                        Address2 = fields.TryGet("OKCUA2"),
                        ZipCode = fields.TryGet("OKPONO"),
                        City = fields.TryGet("OKTOWN"),
                        CountryCode = fields.TryGet("OKCSCD"),
                    },
                    OrganisationNumber = fields.TryGet("OKCORG"),
                    Phone = fields.TryGet("OKPHNO"),
                    Email = fields.TryGet("CBEMAL"),
                },
                LanguageCode = fields.TryGet("OKLHCD"),

                Amount = (fields.TryGet("ESCUAM") ?? throw new NotSupportedException("fields ESCUAM must be set.")).ToDecimal(CultureInfo.InvariantCulture),
                Currency = fields.TryGet("ESCUCD"),
                DebtorReference = fields.TryGet("OKYREF"),
            };
            // A ZipCode that is not numeric marks the voucher as a cash invoice. This check runs
            // for every record, including payments.
            if (!v.Debtor.Address.ZipCode.IsNumber())
            {
                v.CashInvoice = true;
            }
            v
                   .AddToProperties("InforM3.Division", fields.TryGet("ESDIVI") ?? division)
                   .AddToProperties("InforM3.PayerNumber", fields.TryGet("ESPYNO"))
                   .AddToProperties("InforM3.CustomerNumber", fields.TryGet("ESCUNO"))
                   .AddToPropertiesIfNotNullOrEmpty("OurReference", fields.TryGet("OKOREF"));
            return v;
        }
    }
}
