/*
 * Turns each voucher into the field values of an outgoing collection file: which vouchers to
 * include, the delivery option, the references, name and address lines cut to fixed widths, and
 * signed invoice-line amounts. Every method is static and reads only its arguments, so the methods
 * share no state and may be called in any order. Most text getters return a dedicated override
 * property when the voucher has one, and otherwise pick a source-specific property, often chosen
 * by the voucher's "SourceSystem" property. The delivery option comes from a chain of per-source
 * readers: null from a reader means "not mine", and the first non-null answer wins.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats {
    public static class CollectorBank {
        [return: NotNull]
        public static IEnumerable<IVoucher> Filter([NotNull] IEnumerable<IVoucher> vouchers) {
            // Filter is not an iterator method, so this check throws at call time, unlike the
            // debtor check below.
            if (vouchers == null) {
                throw new ArgumentNullException(nameof(vouchers));
            }

            return vouchers.Where(
                i => {
                    // Thrown during enumeration at the first voucher without a debtor; vouchers
                    // already yielded before it have reached the caller.
                    if (i.Debtor == null) {
                        throw new Exception($"Debtor was not set on {i}");
                    }
                    else if (i.CashInvoice != true && i.NoMonitoring != true && i.Debtor.NoMonitoring != true) {
                        return true;
                    }
                    else {
                        return false;
                    }
                });
        }

        /// <summary>
        /// The result is never null, because the last fallback returns a plain enum value. Readers
        /// that throw on an unrecognised value abort the whole resolution instead of letting later
        /// readers try.
        /// </summary>
        public static AsixDeliveryOption GetAsixDeliveryOption(IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            // Order decides the answer. Some readers are gated on SourceSystem, but others act
            // whenever their own property key is present, whatever the source. A reader that
            // returns None, not null, ends the chain, so the email fallback is never consulted for
            // that voucher.
            return GetDeliveryOptionFromXledger(voucher) 
                ?? GetDeliveryOptionFromVismaNet(voucher)
                ?? GetDeliveryOptionFromRecMan(voucher)
                ?? GetDeliveryOptionFromPowerOfficeGo(voucher)
                ?? GetDeliveryOptionFromPeAccounting(voucher)
                ?? GetDeliveryOptionFromFortnox(voucher)
                ?? GetDeliveryOptionFromEconomic(voucher)
                ?? GetDeliveryOptionFromZenmetroFactoringProcessCode(voucher)
                ?? GetDeliveryOptionFromDynamics365FinanceAndOperations(voucher)
                ?? GetDeliveryOptionFromMonitorG5(voucher)
                ?? GetDeliveryOptionFromDuett(voucher)
                ?? DeliveryOptionFromEmailAddress(voucher.Debtor?.Email);
        }

        /// <summary>
        /// Gated on the process-code key alone, not on SourceSystem. The ?. makes a voucher with
        /// null Properties fall through to null.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromZenmetroFactoringProcessCode(IVoucher voucher) {
            if (voucher.Properties?.ContainsKey("ZenmetroFactoring.DebtorProcessCode") == true) {
                var code = voucher.Properties.TryGet("ZenmetroFactoring.DebtorProcessCode");
                // The three code sets are fixed lists. A code in none of them makes the method
                // throw, so a new code must be added to one of these arrays.
                if (new[] { "10", "11", "20", "21", "30", "31", "40", "41" }.Contains(code)) {
                    return AsixDeliveryOption.Letter;
                }
                else if (new[] { "12", "13", "22", "23", "32", "33", "42", "43" }.Contains(code)) {
                    return AsixDeliveryOption.Email;
                }
                else if (new[] { "XX", "YY" }.Contains(code)) {
                    return AsixDeliveryOption.EHF;
                }
                else if (code.IsNotNullOrEmpty()) {
                    throw new NotSupportedException($"Unsupported process code {code}");
                }
            }

            return null;
        }

        /// <summary>
        /// Once SourceSystem matches, this reader never returns null. A missing or unrecognised
        /// payment method gives None, which stops the chain.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromEconomic([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties.TryGet("SourceSystem") != "E-conomic") {
                return null;
            }

            if (voucher.PaymentMethod.IsNotNullOrEmpty()) {
                // The en dash is replaced by a hyphen, so method texts typed with either dash
                // match the same prefixes.
                var paymentMethodText = voucher.PaymentMethod.Replace("–", "-");
                // Each test is a case-insensitive invariant-culture prefix match, so any text
                // after the prefix is allowed. The two Email prefixes and the three Letter
                // prefixes are spelling variants that lead to the same option.
                if (paymentMethodText.StartsWith("Collector Bank - EHF", StringComparison.InvariantCultureIgnoreCase)) {
                    return AsixDeliveryOption.EHF;
                }
                else if (paymentMethodText.StartsWith("Collector Bank - e-post", StringComparison.InvariantCultureIgnoreCase)) {
                    return AsixDeliveryOption.Email;
                }
                else if (paymentMethodText.StartsWith("Collector Bank - epost", StringComparison.InvariantCultureIgnoreCase)) {
                    return AsixDeliveryOption.Email;
                }
                else if (paymentMethodText.StartsWith("Collector Bank - utskrift", StringComparison.InvariantCultureIgnoreCase)) {
                    return AsixDeliveryOption.Letter;
                }
                else if (paymentMethodText.StartsWith("Collector Bank - udskrift", StringComparison.InvariantCultureIgnoreCase)) {
                    return AsixDeliveryOption.Letter;
                }
                else if (paymentMethodText.StartsWith("Collector Bank - print", StringComparison.InvariantCultureIgnoreCase)) {
                    return AsixDeliveryOption.Letter;
                }
            }
            
            // Also reached when PaymentMethod is null or empty.
            return AsixDeliveryOption.None;
        }

        /// <summary>
        /// Gated on SourceSystem. Any way-of-delivery value outside the listed codes gives None,
        /// never null, so later readers are skipped.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromFortnox(IVoucher voucher) {
            if (voucher.Properties.TryGet("SourceSystem") != "Fortnox") {
                return null;
            }

            var wayOfDelivery = voucher.Properties.TryGet("Fortnox.WayOfDelivery");
            if (wayOfDelivery.EqualText("COLPOST")) {
                return AsixDeliveryOption.Letter;
            }
            else if (wayOfDelivery.EqualText("COLPDF")) {
                return AsixDeliveryOption.Email;
            }
            else if (wayOfDelivery.EqualText("COLEFAKTURA") || wayOfDelivery.EqualText("COLEFAKURA")) {
                return AsixDeliveryOption.EHF;
            }

            return AsixDeliveryOption.None;
        }

        /// <summary>
        /// Gated only on this key having a non-empty value. The switch compares strings exactly and
        /// case-sensitively. Note that "Mail" maps to Letter while "Email" maps to Email. Any other
        /// value throws and stops delivery-option resolution.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromPeAccounting(IVoucher voucher) {
            var deliveryType = voucher.Properties.TryGet("PeAccounting.DeliveryType");
            if (deliveryType.IsNullOrEmpty()) {
                return null;
            }

            return deliveryType switch {
                "Manually" => AsixDeliveryOption.None,
                "Efaktura" => AsixDeliveryOption.EHF,
                "Svefaktura" => AsixDeliveryOption.EHF,
                "Email" => AsixDeliveryOption.Email,
                "Mail" => AsixDeliveryOption.Letter,
                _ => throw new Exception($"Unsupported DeliveryType value: {deliveryType}"),
            };
        }

        /// <summary>
        /// Gated on a non-empty key value like the reader above, but it compares with EqualText
        /// instead of an exact switch. An unknown value throws.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromPowerOfficeGo(IVoucher voucher) {
            var deliveryType = voucher.Properties.TryGet("PowerOfficeGo.DeliveryType");
            if (deliveryType.IsNullOrEmpty()) {
                return null;
            }

            if (deliveryType.EqualText("None")) {
                return AsixDeliveryOption.None;
            }
            else if (deliveryType.EqualText("AvtaleGiro")) {
                return AsixDeliveryOption.Autogiro;
            }
            else if (deliveryType.EqualText("EHF")) {
                return AsixDeliveryOption.EHF;
            }
            else if (deliveryType.EqualText("PdfByEmail")) {
                return AsixDeliveryOption.Email;
            }
            else if (deliveryType.EqualText("Print")) {
                return AsixDeliveryOption.Letter;
            }
            else {
                throw new Exception($"Unsupported DeliveryType value: {deliveryType}");
            }
        }

        /// <summary>
        /// First reader in the chain. Once SourceSystem matches, a missing or empty code and the
        /// opt-out code both give None, and an unknown code throws.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromXledger([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            // The != operator on strings is an ordinal, case-sensitive comparison, so SourceSystem
            // must match this spelling exactly.
            if (voucher.Properties.TryGet("SourceSystem") != "Xledger") {
                return null;
            }

            var xgl = voucher.Properties.TryGet("Xledger.XGL.Code");
            if (xgl.IsNullOrEmpty() || xgl.EqualText("NOFACTORING")) {
                return AsixDeliveryOption.None;
            }
            else if (xgl.EqualText("CollectorEHF")) {
                return AsixDeliveryOption.EHF;
            }
            else if (xgl.EqualText("CollectorEpost")) {
                return AsixDeliveryOption.Email;
            }
            else if (xgl.EqualText("CollectorPrint")) {
                return AsixDeliveryOption.Letter;
            }
            else {
                throw new Exception($"Unsupported XGL value: {xgl}");
            }
        }

        /// <summary>
        /// Gated on the description being non-null, not on SourceSystem. The whole normalised text
        /// must equal a phrase, unlike the prefix matching above. Any other non-null text,
        /// including an empty string, gives None and ends the chain.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromVismaNet([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            var pmDescription = voucher.Properties.TryGet("VismaNet.PaymentMethodDescription");
            if (pmDescription == null) {
                return null;
            }
            else if (pmDescription.Replace("–", "-").EqualText("Collector Bank - EHF")) {
                return AsixDeliveryOption.EHF;
            }
            else if (pmDescription.Replace("–", "-").EqualText("Collector Bank - e-post")) {
                return AsixDeliveryOption.Email;
            }
            else if (pmDescription.Replace("–", "-").EqualText("Collector Bank - utskrift")) {
                return AsixDeliveryOption.Letter;
            }
            else {
                return AsixDeliveryOption.None;
            }
        }

        private static AsixDeliveryOption? GetDeliveryOptionFromRecMan([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            // Reads the debtor's properties, not the voucher's. A null value passes to the next
            // reader, and an unlisted method throws.
            var invoiceSendMethod = voucher.Debtor.Properties.TryGet("Debtor.RecMan.InvoiceSendMethod");
            if (invoiceSendMethod == null) {
                return null;
            }
            else if (invoiceSendMethod.EqualText("ehf")) {
                return AsixDeliveryOption.EHF;
            }
            else if (invoiceSendMethod.EqualText("emailWithTrackingLink") || invoiceSendMethod.EqualText("emailWithAttachment")) {
                return AsixDeliveryOption.Email;
            }
            else if (invoiceSendMethod.EqualText("print")) {
                return AsixDeliveryOption.Letter;
            }
            else {
                throw new Exception($"Unknown RecMan send method: {invoiceSendMethod}");
            }
        }

        /// <summary>
        /// Gated on SourceSystem. For this source the delivery code is stored in the debtor's
        /// CellPhone field. That is why GetPhone does not fall back to CellPhone for this source.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromDuett([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties.TryGet("SourceSystem") != "Duett") {
                return null;
            }

            // The debtor check comes after the source gate, so a missing debtor throws only for
            // this source.
            if (voucher.Debtor == null) {
                throw new NullReferenceException(nameof(voucher.Debtor));
            }

            if (voucher.Debtor.CellPhone.EqualText("COLPDF")) {
                return AsixDeliveryOption.Email;
            }
            else if (voucher.Debtor.CellPhone.EqualText("COLPOST")) {
                return AsixDeliveryOption.Letter;
            }
            else if (voucher.Debtor.CellPhone.EqualText("COLEFAKTURA")) {
                return AsixDeliveryOption.EHF;
            }
            else {
                return AsixDeliveryOption.None;
            }
        }

        /// <summary>
        /// Gated on SourceSystem. The debtor property text is parsed as an enum member name,
        /// case-sensitively.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromMonitorG5([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties.TryGet("SourceSystem") != "MonitorG5") {
                return null;
            }

            if (voucher.Debtor == null) {
                throw new NullReferenceException(nameof(voucher.Debtor));
            }

            // If parsing fails, including on a null or missing value, deliveryOption is left as
            // default(AsixDeliveryOption), the value zero.
            Enum.TryParse<AsixDeliveryOption>(voucher.Debtor.Properties.TryGet("Debtor.MonitorG5.DeliveryOption"), out var deliveryOption);

            // Enum.TryParse also accepts numeric strings and comma-separated name lists. A number
            // with no named member, or such a combination, fails IsDefined and becomes None. A
            // failed parse returns the member for zero if one exists, otherwise None.
            return Enum.IsDefined(typeof(AsixDeliveryOption), deliveryOption) ? deliveryOption : AsixDeliveryOption.None;

        }
        
        /// <summary>
        /// Gated on SourceSystem. After that it never returns null: it maps the channel code, else
        /// the origin code, else it throws.
        /// </summary>
        private static AsixDeliveryOption? GetDeliveryOptionFromDynamics365FinanceAndOperations([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties.TryGet("SourceSystem") != "Dynamics365FinanceAndOperations") {
                return null;
            }

            if (voucher.Properties == null) {
                throw new Exception("Properties was null");
            }

            // The channel code takes precedence. When its key is present, the origin and pool keys
            // are ignored, and a null value there falls to the throwing default arm.
            if (voucher.Properties.ContainsKey("D365FinOps.FInvoice.OwsChannelCode")) {
                // All voucher with ows
                var owsChannelCode = voucher.Properties.TryGet("D365FinOps.FInvoice.OwsChannelCode");
                // The four codes mapped to None end the chain without reaching the email fallback.
                // The switch is exact and case-sensitive.
                return owsChannelCode switch {
                    "COL_EFAKTURA" => AsixDeliveryOption.EHF,
                    "COL_PDF" => AsixDeliveryOption.Email,
                    "COL_POST" => AsixDeliveryOption.Letter,
                    "VLASKU" => AsixDeliveryOption.None,
                    "IPOST" => AsixDeliveryOption.None,
                    "EMAIL" => AsixDeliveryOption.None,
                    "ARCHIVE" => AsixDeliveryOption.None,
                    _ => throw new ArgumentOutOfRangeException($"owsChannelCode with value {owsChannelCode} is not supported."),
                };
            }
            else if (voucher.Properties.ContainsKey("D365FinOps.InvoiceOriginCode") ||
                voucher.Properties.ContainsKey("D365FinOps.SalesOrderPoolId")) {
                // Uses the invoice origin code, with the sales order pool id passed to
                // GetValueOrDefault as the fallback value. Both values go through the same
                // exact-match switch.
                var invoiceOriginCode = voucher.Properties.TryGet("D365FinOps.InvoiceOriginCode").GetValueOrDefault(voucher.Properties.TryGet("D365FinOps.SalesOrderPoolId"));
                return invoiceOriginCode switch {
                    "F_Einvoice" => AsixDeliveryOption.EHF,
                    "F_PDF" => AsixDeliveryOption.Email,
                    "F_Post" => AsixDeliveryOption.Letter,
                    _ => throw new ArgumentOutOfRangeException($"invoiceOriginCode with value {invoiceOriginCode} is not supported."),
                };
            }

            // Reached when SourceSystem matches but none of the three keys is present.
            throw new NotImplementedException("Found no properties that can be used to determine delivery option.");
        }

        /// <summary>
        /// Last resort in the chain. An unparseable or missing address gives Letter, one fixed
        /// address gives EHF, and any other parsed address gives Email.
        /// </summary>
        private static AsixDeliveryOption DeliveryOptionFromEmailAddress(string emailAddress) {
            switch (EmailAddress.TryParse(emailAddress)) {
                case null: return AsixDeliveryOption.Letter;
                case "ehf@collector.se": return AsixDeliveryOption.EHF;
                default: return AsixDeliveryOption.Email;
            }
        }

        /// <summary>
        /// Returns the override key's value, or the package key used by one source system, else
        /// null. Null Properties also gives null.
        /// </summary>
        public static string GetPackageNo([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentException(nameof(voucher));
            }

            if (voucher.Properties != null) {
                if (voucher.Properties.ContainsKey("CollectorBank.PackageNo")) {
                    // Only presence is tested, so a key stored with a null or empty value still
                    // wins over the fallback.
                    return voucher.Properties["CollectorBank.PackageNo"];
                }
                else if (voucher.Properties.TryGet("SourceSystem") == "MonitorG5") {
                    return voucher.Properties.TryGet("MonitorG5.PackageNo");
                }
            }

            return null;
        }

        /// <summary>
        /// Priority: override key, then three source-specific keys tested by presence, whatever
        /// SourceSystem says, then a key chosen by SourceSystem, then voucher.OrderNumber with
        /// "Requisition" as fallback. Example: a voucher that carries the purchase-order-number key
        /// and also names one of the three systems tested below returns the purchase-order value,
        /// not "CustomerOrderNumber".
        /// </summary>
        public static string GetOrderNumber([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties != null && voucher.Properties.ContainsKey("CollectorBank.OrderNumber")) {
                return voucher.Properties["CollectorBank.OrderNumber"];
            }
            if (voucher.Properties != null && voucher.Properties.ContainsKey("24SevenOffice.Invoice.ReferenceNumber")) {
                return voucher.Properties["24SevenOffice.Invoice.ReferenceNumber"];
            }
            if (voucher.Properties != null && voucher.Properties.ContainsKey("PowerOfficeGo.PurchaseOrderNumber")) {
                return voucher.Properties["PowerOfficeGo.PurchaseOrderNumber"];
            }
            if (voucher.Properties != null && voucher.Properties.ContainsKey("Visma.Eaccounting.Invoice.BuyersOrderReference")) {
                return voucher.Properties["Visma.Eaccounting.Invoice.BuyersOrderReference"];
            }
            if (voucher.Properties.TryGet("SourceSystem") == "Fortnox" || 
                voucher.Properties.TryGet("SourceSystem") == "Visma.net" || 
                voucher.Properties.TryGet("SourceSystem") == "MonitorG5") {
                return voucher.Properties.TryGet("CustomerOrderNumber");
            }
            else if (voucher.Properties.TryGet("SourceSystem") == "E-conomic") {
                return voucher.Properties.TryGet("Economic.OtherReference");
            }
            else {
                return voucher.OrderNumber.GetValueOrDefault(voucher.Properties.TryGet("Requisition"));
            }
        }

        /// <summary>
        /// After the override, three named sources use the voucher's own Text, one uses its first
        /// text-line property, and every other source gets null.
        /// </summary>
        public static string GetText([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties.ContainsKey("CollectorBank.Text")) {
                return voucher.Properties["CollectorBank.Text"];
            }

            var sourceSystem = voucher.Properties.TryGet("SourceSystem");
            if (sourceSystem == "24SevenOffice" || sourceSystem == "Tripletex"  || sourceSystem == "PeAccounting") {
                return voucher.Text;
            }
            else if (sourceSystem == "E-conomic") {
                return voucher.Properties.TryGet("Economic.TextLine1");
            } else {
                return null;
            }
        }

        /// <summary>
        /// Without the override, uses the invoice-contact attention value, with the contact-person
        /// property as fallback.
        /// </summary>
        public static string GetYourReference([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties != null && voucher.Properties.ContainsKey("CollectorBank.YourReference")) {
                return voucher.Properties.TryGet("CollectorBank.YourReference");
            }
            else {
                return voucher.Properties.TryGet("VismaNet.InvoiceContactAttention").GetValueOrDefault(voucher.Properties.TryGet("TripletexApi.YourContactPerson"));
            }
        }


        /// <summary>
        /// The ?? skips only null, so an empty external-reference string is returned as is.
        /// Otherwise the voucher's DebtorReference is used, with the debtor's reference as
        /// fallback.
        /// </summary>
        public static string GetYourReferenceCode([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties != null && voucher.Properties.ContainsKey("CollectorBank.YourReferenceCode")) {
                return voucher.Properties.TryGet("CollectorBank.YourReferenceCode");
            }
            else {
                return voucher.Properties.TryGet("VismaNet.ExternalReference") ?? voucher.DebtorReference.GetValueOrDefault(voucher.Debtor?.DebtorReference);
            }
        }


        /// <summary>
        /// Null Properties gives null. Otherwise the override wins, else "OurReference" with
        /// "SalesPersonName" as fallback.
        /// </summary>
        public static string GetOurReference([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties == null) {
                return null;
            }
            else if (voucher.Properties.ContainsKey("CollectorBank.OurReference")) {
                return voucher.Properties.TryGet("CollectorBank.OurReference");
            }
            else {
                return voucher.Properties.TryGet("OurReference")
                    .GetValueOrDefault(voucher.Properties.TryGet("SalesPersonName"));
            }
        }

        /// <summary>
        /// Builds a note giving the VAT in the creditor's currency. It is made only for non-zero
        /// VAT, a voucher currency other than the creditor's, and a debtor VAT number that starts
        /// with the creditor's country code. Example: creditor NO/NOK, voucher in EUR, VatAmount
        /// 250, debtor VAT "NO123456789", rate 11.5 gives "Rate 11.500000 VAT(NOK) " followed by
        /// 2875 formatted by ToAmountString.
        /// </summary>
        public static string GetDefaultCurrencyVatSpecification([NotNull] ICurrencyRateProvider currencyRates, IVoucher voucher, string creditorCountryCode, string creditorCurrencyCode) {
            if (currencyRates == null) {
                throw new ArgumentNullException(nameof(currencyRates));
            }

            if (voucher.VatAmount == null || voucher.VatAmount == 0) {
                return null;
            }
            else if (voucher.Currency.GetValueOrDefault(creditorCurrencyCode).EqualText(creditorCurrencyCode)) {
                return null;
            }

            var vat = voucher.Debtor?.Properties.TryGet("Debtor.VatNumber")?.Trim();
            // The length test ensures the number holds more than the two-letter prefix before
            // Substring is compared with the country code.
            if (vat != null && vat.IsNotNullOrEmpty() && vat.Length > 2 && vat.Substring(0, 2).EqualText(creditorCountryCode)) {
                var rate = currencyRates.GetRateToCreditorCurrency(voucher, creditorCurrencyCode);
                return $"Rate {rate:0.000000} VAT({creditorCurrencyCode}) {(voucher.VatAmount.Value * rate).ToAmountString()}";
            }

            return null;
        }

        /// <summary>50 characters per line.</summary>
        public static (string, string) GetDebtorName(IVoucher voucher) {
            if (voucher.Debtor == null) {
                throw new NullReferenceException(nameof(voucher.Debtor));
            }

            var nameLines = ((voucher.Debtor.Name ?? "").Split('\n')
                .Concat(voucher.Properties.TryGet("CollectorBank.AddressName2"))
                .Concat(voucher.Properties.TryGet("TripletexApi.Attn"))
                .Select(l => l?.Trim()))
                .Where(l => l.IsNotNullOrEmpty())
                .ToReadOnlyCollection();

            var name1 = nameLines.FirstOrDefault().MaxLength(50);
            var name2 = string.Join(", ", nameLines.Skip(1)).MaxLength(50);

            return (name1, name2);
        }

        public static (string, string) GetAddressLines(IAddress address) {
            return GetAddressLines(address.Address1, address.Address2);
        }

        /// <summary>
        /// Fits two address inputs into two lines of at most 30 characters.
        /// </summary>
        public static (string, string) GetAddressLines(string address1, string address2) {
            if (address1.IsNullOrEmpty() && address2.IsNullOrEmpty()) {
                return (null, null);
            }

            // Some voucher have first address line empty, sadly.
            if (address1.IsNullOrEmpty()) {
                // The second line is moved up so line one is filled first.
                address1 = address2;
                address2 = null;
            }

            // Fast path: line one is strictly shorter than 30 and neither input has a newline.
            // Line one is then kept as is and line two is only cut to 30. A line one of exactly 30
            // characters takes the splitting path.
            if ((address1?.Length ?? 0) < 30 && !(address1 ?? "").Contains('\n') && address2?.Contains('\n') != true) {
                return (address1, address2.MaxLength(30));
            }

            // Both inputs are split by SplitToLines(30). The first piece of line one stays on line
            // one.
            var address1Lines = address1.SplitToLines(30).ToReadOnlyCollection();
            var address2Lines = address2.SplitToLines(30);

            var address1Out = address1Lines.First();
            // All remaining pieces of line one, then the pieces of line two, are joined with ", "
            // and cut to 30, so text past that limit is dropped.
            var address2Out = string.Join(", ", address1Lines.Skip(1)).Append(string.Join(", ", address2Lines), ", ").MaxLength(30);

            return (address1Out, address2Out);
        }

        public static (
            decimal? Amount, 
            decimal? VatPercent, 
            decimal? NetAmount, 
            decimal? VatAmount, 
            decimal? UnitPriceInclVat, 
            decimal? Quantity, 
            decimal? Discount, 
            (string Product, string Unit) Product
            ) GetLineAmounts(IInvoiceLine line, bool isCreditNote) {
            // The sign multiplier: -1 for credit notes flips the net, VAT and total amounts, and
            // also the quantity default used further down.
            int S = isCreditNote ? -1 : 1;

            // A line with no price fields at all, such as a text-only line, returns nulls with
            // quantity 0.
            if (line.NetUnitPrice == null && line.NetAmount == null && line.VatAmount == null && line.Amount == null) {
                return (null, null, null, null, null, 0, null, (null, null));
            }

            if (line.NetAmount == null) {
                throw new Exception("NetAmount must be specified on all lines");
            }
            // The tuple is filled by position. The Amount slot receives the unit price without
            // VAT, and the UnitPriceInclVat slot receives the signed line total including VAT.
            var netAmount = line.NetAmount.Value * S;
            if (line.VatAmount == null) {
                throw new Exception("VatAmount must be specified on all lines");
            }
            if (line.Amount == null) {
                throw new Exception("Amount must be specified on all lines");
            }

            var amountWithVat = line.Amount.Value * S;
            decimal? quantity = line.Quantity;
            var vatValue = line.VatAmount.Value * S;

            decimal? unitPriceNoVat;
            // These branch tests use the unsigned line values. Example: credit note, NetAmount 0,
            // VatAmount 25, no quantity. The quantity becomes -1, and the unit price is 25 / -1 *
            // -1 = 25, so no flip follows.
            if (line.NetAmount != 0) { 
                unitPriceNoVat = line.GetNetUnitPrice() * S;
            } else if (line.VatAmount != 0) {
                if (quantity == 0 || !quantity.HasValue) {
                    quantity = S;
                }
                unitPriceNoVat = (line.VatAmount.Value / quantity.Value) * S;
            } else {
                unitPriceNoVat = 0;
            }

            // A missing discount becomes 0. Discount and VAT percentage are never sign-flipped.
            var discount = line.DiscountPercentage ?? 0;

            var vat = line.GetVatPercentage().RoundAmount();

            var productNumber = line.ProductNumber;
            var unit = line.UnitCode;

            // Asix does not supports negative amounts so they must all be positive
            if (unitPriceNoVat < 0) {
                // Only the unit price and quantity flip here, while the line amounts keep their
                // sign. Example: credit note, quantity 2, and GetNetUnitPrice returning 50 give a
                // unit price of -50, which becomes 50 with quantity -2, while the net amount stays
                // -100.
                unitPriceNoVat = unitPriceNoVat * -1;
                quantity = quantity * -1;
            }

            return (unitPriceNoVat, vat, netAmount, vatValue, amountWithVat, quantity, discount, (productNumber, unit));
        }

        /// <summary>
        /// The override key is preferred over the alternate key, and presence alone decides. With
        /// neither key, the voucher's Kid is returned.
        /// </summary>
        public static string GetPaymentReference(IVoucher voucher) {
            if (voucher.Properties != null && 
                (voucher.Properties.ContainsKey("CollectorBank.PaymentReference") || voucher.Properties.ContainsKey("AsixPaymentReference"))) {
                return !voucher.Properties.ContainsKey("CollectorBank.PaymentReference") ? voucher.Properties["AsixPaymentReference"] : voucher.Properties["CollectorBank.PaymentReference"];
            }

            return voucher.Kid;
        }

        /// <summary>
        /// Returns the raw delivery-method text, separate from the enum chosen by
        /// GetAsixDeliveryOption. After the override, the first non-null of two voucher keys and
        /// two debtor keys is used.
        /// </summary>
        public static string GetDeliveryMethod([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties != null && voucher.Properties.ContainsKey("CollectorBank.DeliveryMethod")) {
                return voucher.Properties["CollectorBank.DeliveryMethod"];
            }

            return voucher.Properties.TryGet("ZenmetroFactoring.DeliveryType")
                ?? voucher.Properties.TryGet("MonitorG5.DeliveryMethod")
                ?? voucher.Debtor?.Properties.TryGet("D365FinOps.DeliveryMode")
                ?? voucher.Debtor?.Properties.TryGet("Debtor.D365FinOps.DeliveryMode");
        }

        /// <summary>
        /// As with the other getters, a present override key wins even when its stored value is
        /// null.
        /// </summary>
        public static string GetShippingReference([NotNull] IVoucher voucher) {
            if (voucher == null) {
                throw new ArgumentNullException(nameof(voucher));
            }

            if (voucher.Properties != null && voucher.Properties.ContainsKey("CollectorBank.ShippingReference")) {
                return voucher.Properties["CollectorBank.ShippingReference"];
            }

            // The first non-null value is used: the ZENMETRO reference, then the D365 debtor reason,
            // then MonitorG5.
            return voucher.Properties.TryGet("ZenmetroFactoring.DeliveryReference")
                ?? voucher.Debtor?.Properties.TryGet("Debtor.D365FinOps.DeliveryReason")
                ?? voucher.Properties.TryGet("MonitorG5.ShippingReference");
        }

        /// <summary>
        /// For the source whose delivery code lives in CellPhone, only Phone is returned, so that
        /// code is never handed out as a phone number. Other sources fall back to CellPhone when
        /// Phone is missing.
        /// </summary>
        public static string GetPhone([NotNull] IVoucher voucher) {
            if (voucher.Debtor == null) {
                throw new NullReferenceException(nameof(voucher.Debtor));
            }

            if (voucher.Properties.TryGet("SourceSystem") == "Duett") {
                return voucher.Debtor?.Phone;
            }

            return voucher.Debtor.Phone.GetValueOrDefault(voucher.Debtor.CellPhone);
        }
    }
}
