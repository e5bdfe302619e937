/*
 * Holds the switches and tolerances that steer voucher validation. Property initializers set the
 * defaults first, and the preset handled in the constructor then overrides some of them. EHF
 * narrows voucher types and country codes and turns on organisation number and attachment checks.
 * Strict turns on many Require flags and sets a zero line tolerance. The third preset demands
 * address, city, zip code, due date and payment method details. Default keeps the initial values.
 * Everything except ValidateOrganisationNumberCanReceiveEhf can still be changed through setters
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VoucherValidation
{
    public class ValidationSettings
    {
        public ValidationSettings(ValidationPreset preset = ValidationPreset.Default)
        {
            switch (preset)
            {
                case ValidationPreset.EHF:
                    // Under this preset, only invoices, credit notes and forwarded invoices are
                    // accepted.
                    this.OnlyAllowTheseVoucherTypes = new[]
                        { VoucherType.Invoice, VoucherType.Credit, VoucherType.ForwardedInvoice };
                    this.RequireVoucherType = true;
                    this.ValidateAttachments = true;
                    this.RequireLines = true;
                    this.ValidateLines = true;
                    this.RequireVatAmount = true;
                    this.ValidateOrganisationNumberIfSet = true;
                    this.RequireOrganisationNumber = true;
                    this.RequireOrganisationNumberOrPersonNumber = true;
                    // ValidateOrganisationNumberCanReceiveEhf has no setter, so this preset is the
                    // only way to turn it on.
                    this.ValidateOrganisationNumberCanReceiveEhf = true;
                    this.AllowDebtorAddressWithOnlyCountrySet = false;
                    this.RequireDateDueOnInvoices = true;
                    this.ValidateCreditorBankAccount = true;
                    // The two listed country codes apply only to this preset; the other presets
                    // leave the list null.
                    this.OnlyAllowTheseCountryCodes = new[] { "NO", "SJ" };
                    break;
                case ValidationPreset.Strict:
                    this.AllowLedgerTransactionDifference = false;
                    this.RequireLines = true;
                    this.ValidateOrganisationNumberIfSet = true;
                    // The Strict preset rejects duplicates, the same as the default settings,
                    // in line with the other Strict settings that tighten the checks.
                    this.AllowDuplicates = false;
                    this.RequireAnyVouchers = true;
                    this.RequireLedgerTransactions = true;
                    this.RequireTotals = true;
                    this.RequireVoucherType = true;
                    this.RequireDebtorNumber = true;
                    this.RequireDeliveryAddress = true;
                    this.RequireVatAmount = true;
                    this.RequireAmountSignMatchingVoucherType = true;
                    this.RequireOrganisationNumber = true;
                    this.RequireOrganisationNumberOrPersonNumber = true;
                    this.RequireOrganisationOrPersonNumberOnSomeInvoicesAndCreditNotes = true;
                    this.RequireSomePrintedInvoices = true;
                    this.ValidateCreditorBankAccount = true;
                    // The other presets leave LineAmountCalculationTolerance null, while Strict
                    // fixes it at zero.
                    this.LineAmountCalculationTolerance = 0.00M;
                    this.AllowDebtorAddressWithOnlyCountrySet = false;
                    break;
                case ValidationPreset.ZenmetroFactoring:
                    this.RequireLines = true;
                    this.RequireDebtorAddress = true;
                    this.RequireAnyVouchers = true;
                    this.RequireDateDueOnInvoices = true;
                    this.RequireCity = true;
                    this.RequireZipCode = true;
                    this.RequirePaymentMethod = true;
                    break;
                // Default leaves every property at its initializer, or at false, null or zero
                // where no initializer is given.
                case ValidationPreset.Default:
                    break;
                // Any value outside the four presets handled above throws
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(preset), preset, null);
            }
        }

        public string CreditorCountryCode { get; set; }

        public GeneralLedgerAccountNumberFormat GeneralLedgerAccountNumberFormat { get; set; }
        /// <summary>
        /// Both the initializer and the Strict branch set this to false, so no preset allows a
        /// difference unless the caller changes it afterwards.
        /// </summary>
        public bool AllowLedgerTransactionDifference { get; set; } = false;

        public NumberFormatInfo NumberFormat { get; set; } = CultureInfo.InvariantCulture.NumberFormat;

        public bool ValidateOrganisationNumberIfSet { get; set; }

        public bool ValidateOrganisationNumberCanReceiveEhf { get; }

        public bool AllowDuplicates { get; set; } = false;

        public bool RequireAnyVouchers { get; set; }

        public VoucherType[] OnlyAllowTheseVoucherTypes { get; set; }

        public bool RequireLines { get; set; } = false;

        public bool ValidateLines { get; set; } = true;

        public bool RequireLedgerTransactions { get; set; } = false;

        public bool ValidateLedgerTransactions { get; set; } = true;

        public bool RequireAccountNumberOnAllLedgerTransactions { get; set; } = true;

        public bool RequireTotals { get; set; } = false;

        public bool ValidateTotals { get; set; } = true;

        public bool RequireVoucherType { get; set; }

        public bool RequireDebtorNumber { get; set; }

        public bool RequireDeliveryAddress { get; set; }

        public bool AllowTextLines { get; set; } = true;

        public bool RequireVatAmount { get; set; } = false;

        public bool RequireAmountSignMatchingVoucherType { get; set; }

        public bool ValidateAttachments { get; set; } = true;

        /// <summary>
        /// This is a public array field rather than a property. Its entries are lowercase
        /// extensions without a dot, and each instance gets its own array from the initializer.
        /// </summary>
        public string[] SupportedAttachmentFileTypes =
            { "pdf", "txt", "gif", "tiff", "jpeg", "jpg", "png" };

        public bool RequireDebtorNameOnAllInvoicesAndCreditNotes { get; set; } = true;

        public string[] OnlyAllowTheseCountryCodes { get; set; }

        public bool RequireOrganisationNumber { get; set; }

        public bool RequireOrganisationNumberOrPersonNumber { get; set; }

        public bool RequireOrganisationOrPersonNumberOnSomeInvoicesAndCreditNotes { get; set; }

        public bool RequireSomePrintedInvoices { get; set; }

        public bool RequireAmountsOnAllLines { get; set; } = true;

        public bool RequireNumberFormatted { get; set; } = true;

        /// <summary>
        /// This defaults to true, so invoices need a due date even under Default; EHF and the third
        /// preset set it again.
        /// </summary>
        public bool RequireDateDueOnInvoices { get; set; } = true;

        public bool RequireDebtor { get; set; } = true;

        public bool RequireDebtorNumberOnInvoices { get; set; } = true;

        public bool RequireDebtorAddress { get; set; } = true;

        public bool RequireDebtorName { get; set; } = true;

        public bool ValidateCreditorBankAccount { get; set; }

        public bool RequireCorrectRounding { get; set; } = true;

        public bool ValidateLineAmountsEqualVoucherAmounts { get; set; } = true;

        public bool ValidateLineAmountCalculation { get; set; } = true;

        public decimal? LineAmountCalculationTolerance { get; set; }

        /// <summary>
        /// This defaults to true, and both EHF and Strict switch it off.
        /// </summary>
        public bool AllowDebtorAddressWithOnlyCountrySet { get; set; } = true;

        public bool RequireValidKid { get; set; } = true;

        public bool ValidateDebtorEmailAddress { get; set; } = true;

        /// <summary>
        /// ValidationResults uses this as the fallback tolerance when AddExceptionIfNotEqual
        /// receives settings but no explicit tolerance. It starts at zero.
        /// </summary>
        public decimal CalculationTolerance { get; set; }

        public bool RequireCity { get; set; }

        public bool RequireZipCode { get; set; }

        /// <summary>
        /// Each extra callback receives the results, a key and value pair, these settings and a
        /// flag. The list stays null until assigned.
        /// </summary>
        public List<Action<ValidationResults, (string key, object value), ValidationSettings, bool>>
            ValidateKidExtenders { get; set; }

        public bool RequireKid { get; set; }

        public bool RequirePaymentMethod { get; set; }

        /// <summary>
        /// Being nullable, this can remain unset as well as being true or false.
        /// </summary>
        public bool? ValidateIfCurrencyCodeIsSpecified { get; set; }
    }
}
