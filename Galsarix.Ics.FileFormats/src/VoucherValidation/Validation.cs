/*
 * Checks debtors, vouchers, invoice lines and creditors against a ValidationSettings instance, and
 * records most problems as messages in a ValidationResults object instead of throwing. Each public
 * Validate overload fills in default-preset settings when none are given, then threads one results
 * object through the private checks, many of which test results.IsFatalError and stop early. For
 * vouchers, the per-voucher checks run first: date, type, attachments, debtor, ledger
 * transactions, currency, KID, cash payments, then amounts down to each line. The collection-wide
 * duplicate, invoice/credit-note and payment checks run only if no fatal error was recorded. EHF
 * receiver checks call registry lookups whose exceptions can escape to the caller.
 */
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.Brønnøysundregistrene;
using Galsarix.Ics.FileFormats.Elma;
using Galsarix.Ics.FileFormats.Peppol;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats.VoucherValidation
{
	/// <summary>
	/// Validation of vouchers
	/// </summary>
	public static class Validation
	{
		#region Debtor Validation

		/// <summary>
		/// Validates a debtor. <see cref="ValidationSettings.ValidateDebtor"/> must be set to <see langword="true" />
		/// </summary>
		/// <param name="debtor">The debtor.</param>
		/// <param name="settings">The <see cref="ValidationSettings"/></param>
		/// <param name="results">The results. If this is set then the results will be added to this object</param>
		/// <returns><see cref="ValidationResults"/></returns>
		public static ValidationResults Validate([NotNull] IDebtor debtor, ValidationSettings settings = null, ValidationResults results = null)
		{
			// Wraps the single debtor in a one-element array, so it takes the collection path,
			// including the collection-wide organisation/person number check at the end.
			return Validate(new IDebtor[] { debtor }, settings, results);
		}

		/// <summary>
		/// Validates a collection of debtors. <see cref="ValidationSettings.ValidateDebtor"/> must be set to <see langword="true" />
		/// </summary>
		/// <param name="debtors">The debtors.</param>
		/// <param name="settings">The <see cref="ValidationSettings"/></param>
		/// <param name="results">The results. If this is set then the results will be added to this object</param>
		/// <returns><see cref="ValidationResults"/></returns>
		public static ValidationResults Validate([NotNull] IEnumerable<IDebtor> debtors, ValidationSettings settings = null, ValidationResults results = null)
		{
			if (debtors == null) throw new ArgumentNullException(nameof(debtors));
			// When no settings are given, the default preset is used. A results object passed in
			// is appended to, so a caller can gather findings from several calls in one place.
			if (settings == null) settings = new ValidationSettings(ValidationPreset.Default);
			if (results == null) results = new ValidationResults();

			// Materialised once because the debtors are walked twice: in the per-debtor loop and
			// in the All check below.
			var debtorsCollection = debtors.ToReadOnlyCollection();
			foreach (var debtor in debtorsCollection)
			{
				// Debtors are checked without voucher context: type Unknown and no voucher, so
				// each message uses the debtor itself as its source.
				Validate(debtor, VoucherType.Unknown, settings, results);
				// Stops at the first fatal error, leaving the remaining debtors unchecked, but the
				// collection-wide check below still runs.
				if (results.IsFatalError)
					break;
			}

			// All returns true on an empty collection, so with this setting on, an empty debtor
			// list gets the message. IsNullOrEmpty is used here, so a whitespace-only number
			// counts as present.
			if (settings.RequireOrganisationOrPersonNumberOnSomeInvoicesAndCreditNotes && debtorsCollection.All(d => d.OrganisationNumber.IsNullOrEmpty() && d.PersonNumber.IsNullOrEmpty()))
			{
				results.AddResult(new ValidationMessage(new Exception("A setting requires that at least one debtor have an organisation number or is a private person. None was found.")));
			}

			return results;
		}

		/// <summary>
		/// Core debtor check shared by the debtor-only path and both voucher paths. A non-null
		/// voucher becomes the message source in place of the debtor. After the null check nothing
		/// returns early, so one debtor can produce several messages.
		/// </summary>
		private static void Validate([MaybeNull] IDebtor debtor, VoucherType voucherType, [NotNull] ValidationSettings settings, [NotNull] ValidationResults results, [MaybeNull] IVoucher voucher = null)
		{
			// With RequireDebtor off, nothing is checked, not even a null debtor.
			if (!settings.RequireDebtor)
				return;

			if (debtor == null)
			{
				// Text and journal vouchers may lack a debtor without any message. For other
				// types, the message's flag is set only when the type is invoice or unspecified.
				if (voucherType != VoucherType.Text && voucherType != VoucherType.Journal)
					results.AddResult(new ValidationMessage("Debtor was null", voucher, voucherType.IsInvoiceOrUnspecified()));
				return;
			}

			// Uses IsNullOrWhiteSpace, so an organisation number made of spaces counts as missing.
			if (settings.RequireOrganisationNumber && debtor.OrganisationNumber.IsNullOrWhiteSpace())
			{
				results.AddResult(new ValidationMessage(new Exception(Translations.ErrorDebtorOrganisationNumberNotSpecified.FormatString(debtor.ToString())), debtor));
			}

			// Both checks resolve the country code on their own through ResolveCountryCode, from
			// CountryCode or else from the Country name.
			ValidateCountryCode(results, debtor, voucher, settings);
			ValidateOrganisationNumber(results, debtor, voucher, settings);

			// The message is added whenever IsNullOrEmpty reports the address as missing. The
			// settings only decide its flag, which needs RequireDebtorAddress and an invoice or
			// unspecified type.
			if (debtor.Address.IsNullOrEmpty(settings.AllowDebtorAddressWithOnlyCountrySet))
				results.AddResult(new ValidationMessage("Debtor address was missing (voucher type " + voucherType + ")", voucher ?? (object)debtor, settings.RequireDebtorAddress && voucherType.IsInvoiceOrUnspecified()));

			if (debtor.Number.IsNullOrEmpty())
			{
				// && binds tighter than ||, so the number is required when RequireDebtorNumber is
				// on, or when RequireDebtorNumberOnInvoices is on and the type is invoice or
				// unspecified. Example: RequireDebtorNumber false, OnInvoices true, type Payment
				// gives flag false, but the message is still added.
				var isRequired = settings.RequireDebtorNumber || settings.RequireDebtorNumberOnInvoices && voucherType.IsInvoiceOrUnspecified();
				results.AddResult(new ValidationMessage("Debtor number was not specified", voucher ?? (object)debtor, isRequired));
			}
			// The flag is cleared for cash invoices. (voucher?.CashInvoice).GetValueOrDefault()
			// treats a missing voucher or a null CashInvoice as not cash.
			if (settings.RequireDebtorName && debtor.Name.IsNullOrWhiteSpace())
			{
				results.AddResult(new ValidationMessage("Debtor name was not specified",
					voucher ?? (object)debtor,
					voucherType.IsInvoiceOrUnspecified() && !(voucher?.CashInvoice).GetValueOrDefault()));
			}
			// Comparing with != false makes a null Address count as a missing city, because null
			// != false is true.
			if (debtor.Address?.City.IsNullOrEmpty() != false && settings.RequireCity)
				results.AddResult(new ValidationMessage("Debtor city was not specified",
					voucher ?? (object)debtor,
					voucherType.IsInvoiceOrUnspecified() && !(voucher?.CashInvoice).GetValueOrDefault()));

			// Same null-address rule as the city check: no address means the zip code counts as
			// missing.
			if (debtor.Address?.ZipCode.IsNullOrEmpty() != false && settings.RequireZipCode)
				results.AddResult(new ValidationMessage("Debtor ZipCode was not specified",
					voucher ?? (object)debtor,
					voucherType.IsInvoiceOrUnspecified() && !(voucher?.CashInvoice).GetValueOrDefault()));

			// Only looks for an "@": "a@b" passes and "ab.no" fails. An empty e-mail is skipped
			// entirely.
			if (debtor.Email.IsNotNullOrEmpty() && !debtor.Email.Contains("@"))
			{
				results.AddResult(new ValidationMessage("Debtor e-mail was invalid (" + debtor.Email + ")", voucher ?? (object)debtor, settings.ValidateDebtorEmailAddress));
			}
		}

		#endregion


		#region Voucher Validation

		/// <summary>
		/// Validates a single voucher.
		/// </summary>
		/// <param name="voucher">The voucher.</param>
		/// <param name="settings">The ValidationSettings.</param>
		/// <returns>ValidationResults.</returns>
		public static ValidationResults Validate(IVoucher voucher, ValidationSettings settings = null)
		{
			// Single-voucher wrapper around the collection overload.
			return Validate(new IVoucher[] { voucher }, settings);
		}

		/// <summary>
		/// Validates a collection of vouchers.
		/// </summary>
		/// <param name="vouchers">The vouchers.</param>
		/// <param name="settings">The ValidationSettings.</param>
		/// <returns>ValidationResults.</returns>
		public static ValidationResults Validate(IEnumerable<IVoucher> vouchers, ValidationSettings settings = null)
		{
			if (settings == null)
				settings = new ValidationSettings(ValidationPreset.Default);

			// Unlike the debtor overload, a new results object is always created here.
			var results = new ValidationResults();

			var voucherCollection = vouchers.ToReadOnlyCollection();
			// Per-voucher checks come first. A fatal error there skips all the collection-wide
			// checks below.
			ValidateVouchers(voucherCollection, results, settings);
			if (results.IsFatalError)
				return results;

			// These three run in sequence with no IsFatalError guard between them, though
			// ValidateInvoicesAndCreditNotes stops by itself on a fatal error.
			DuplicateCheck(voucherCollection, results, settings);
			ValidateInvoicesAndCreditNotes(voucherCollection, results, settings);
			ValidatePayments(voucherCollection, results, settings);

			return results;
		}

		private static void DuplicateCheck(IReadOnlyCollection<IVoucher> vouchers, ValidationResults results, ValidationSettings settings = null)
		{
			// Only invoice/unspecified vouchers and debit notes are compared, keyed on
			// NumberFormatted. Payments or other types sharing a number are not reported.
			var duplicates = vouchers.Where(v => v.VoucherType.IsInvoiceOrUnspecified() || v.VoucherType == VoucherType.DebitNote).GetDuplicates(v => v.NumberFormatted).ToReadOnlyCollection();

			if (duplicates.Any())
			{
				// Each duplicate is listed as its formatted number (or ToString when blank) plus
				// the uppercase letters of its type name. For example, a CreditNote numbered 1001
				// shows as "1001(CN)" and an Invoice as "1001(I)".
				var systemVouchers = string.Join(", ", duplicates.Select(v => (v.NumberFormatted.IfNotNullOrWhiteSpace() ?? v.ToString()) + "(" + new string(v.VoucherType.ToString().Where(char.IsUpper).ToArray()) + ")"));

				var message = "The following duplicate invoice and credit note numbers were detected: " + systemVouchers;
				// The message has no source, and its flag is the inverse of AllowDuplicates, so
				// duplicates are still reported when they are allowed.
				results.AddResult(new ValidationMessage(message, null, !settings.AllowDuplicates));
			}
		}

		#endregion Voucher Validation

		#region Invoice Lines Validation

		/// <summary>
		/// Validates a collection of <see cref="IInvoiceLine"/>.
		/// </summary>
		/// <param name="invoiceLines">The invoice lines.</param>
		/// <param name="settings">The <see cref="ValidationSettings"/>.</param>
		public static ValidationResults Validate(IEnumerable<IInvoiceLine> invoiceLines, ValidationSettings settings = null)
		{
			if (settings == null)
				settings = new ValidationSettings(ValidationPreset.Default);

			var results = new ValidationResults();

			var lines = invoiceLines.ToReadOnlyCollection();
			// The lines are validated through a synthetic Voucher numbered 1, whose Net, Vat and
			// Amount totals are the sums of the lines themselves. Null line Amounts count as zero
			// in that sum.
			ValidateLineAmounts(new Voucher { Number = 1, Lines = lines.AsInvoiceLines().ToArray<InvoiceLine>(), NetAmount = lines.Sum(l => l.NetAmount), VatAmount = lines.Sum(l => l.VatAmount), Amount = lines.Sum(l => l.Amount.GetValueOrDefault()) }, results, settings);

			return results;
		}

		private static void ValidateVouchers(IReadOnlyCollection<IVoucher> voucherCollection, [NotNull] ValidationResults results, [NotNull] ValidationSettings settings)
		{
			// Null arguments throw instead of being recorded as messages.
			if (voucherCollection == null)
				throw new ArgumentNullException(nameof(voucherCollection));
			if (results == null)
				throw new ArgumentNullException(nameof(results));
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			// The collection itself is the source of this message.
			if (settings.RequireAnyVouchers && voucherCollection.Count == 0)
				results.AddResult(new ValidationMessage(new Exception("There are 0 vouchers, any vouchers are required"), voucherCollection, true));

			foreach (var v in voucherCollection)
			{
				// Dates on or before the cutoff count as unset, which catches default DateTime
				// values. The flag is set.
				if (v.Date <= new DateTime(1970, 1, 1))
					results.AddResult(new ValidationMessage(new Exception("Date must be set on all vouchers"), v, true));

				ValidateVoucherType(results, v, settings);

				if (settings.ValidateAttachments)
					ValidateAttachments(results, v, settings);

				// Runs the debtor check with this voucher as context, so the voucher type decides
				// which findings are flagged.
				Validate(v.Debtor, v.VoucherType, settings, results, v);

				var ledgerTransactions = v.LedgerTransactions.ToReadOnlyCollection();

				// Missing transactions are reported only when required. Otherwise, full
				// transaction validation runs when ValidateLedgerTransactions is on, and that
				// method returns early for an empty list.
				if (ledgerTransactions.IsNullOrEmpty() && settings.RequireLedgerTransactions)
				{
					results.AddResult(new ValidationMessage(new ArgumentNullException(nameof(v.LedgerTransactions)), v));
				}
				else if (settings.ValidateLedgerTransactions)
				{
					LedgerTransactions(results, ledgerTransactions, settings);
				}

				if (settings.RequireDeliveryAddress)
					if (v.DeliveryAddress.IsNullOrEmpty())
						results.AddResult(new ValidationMessage(new Exception("Delivery Address is not set on Voucher but is required"), v));

				if (settings.RequirePaymentMethod)
				{
					if (v.PaymentMethod.IsNullOrEmpty())
					{
						results.AddResult(new ValidationMessage(new Exception("Payment Method is not set on Voucher but is required"), v));
					}
				}

				// When present, the currency must be exactly three letters: "NOK" passes, while
				// "EURO" and "US1" fail. char.IsLetter accepts any Unicode letter.
				if (v.Currency.IsNotNullOrEmpty())
				{
					if (v.Currency.Length != 3 || !v.Currency.All(char.IsLetter))
						results.AddResult(new ValidationMessage(new Exception("Invalid currency code (should be three letters): " + v.Currency), v));
				}
				else if (settings.ValidateIfCurrencyCodeIsSpecified != false && v.VoucherType != VoucherType.Transfer)
				{
					// The setting is nullable. False skips this check, null adds the message with
					// flag false through GetValueOrDefault, and true adds it with flag true.
					// Transfer vouchers are never asked for a currency.
					results.AddResult(new ValidationMessage("Currency code is missing (should be three letters)", v, settings.ValidateIfCurrencyCodeIsSpecified.GetValueOrDefault()));
				}

				// The KID check is shared with ledger transactions through a (kid, source) tuple.
				ValidateKid(results, (v.Kid, v), settings);

				ValidateCashPayments(results, v, settings);

				// This guard sits before ValidateAmounts. Once anything fatal is found, amount and
				// line checks stop for this and all later vouchers. The after-loop checks are
				// skipped too, because the method returns.
				if (results.IsFatalError)
					return;

				ValidateAmounts(v, results, settings);
			}

			if (settings.RequireSomePrintedInvoices)
			{
				// At least one voucher needs a printed invoice with file content. An empty
				// collection always gets this message.
				if (!voucherCollection.Any(v => v.PrintedInvoice?.File.IsNotNullOrEmpty() == true))
					results.AddResult(new ValidationMessage(new Exception("A setting requires that at least one voucher have an attached PDF. None was found.")));
			}

			if (settings.RequireOrganisationOrPersonNumberOnSomeInvoicesAndCreditNotes)
			{
				// Mirrors the debtor overload. An empty collection gets the message because All is
				// true, and vouchers without a debtor count as lacking both numbers.
				if (voucherCollection.All(v => (v.Debtor?.OrganisationNumber).IsNullOrEmpty() && (v.Debtor?.PersonNumber).IsNullOrEmpty()))
				{
					results.AddResult(new ValidationMessage(new Exception("A setting requires that at least one voucher have an organisation number or a person number set. None was found.")));
				}
			}
		}

		private static void ValidateCountryCode(ValidationResults results, IDebtor debtor, IVoucher v, ValidationSettings settings)
		{
			// When neither CountryCode nor a resolvable Country name is present, nothing is
			// checked.
			var countryCode = ResolveCountryCode(debtor);

			if (countryCode.IsNullOrWhiteSpace())
				return;

			if (settings.OnlyAllowTheseCountryCodes.IsNullOrEmpty())
			{
				// Without an allow-list, the code must be two letters and known to CountryCodes. A
				// malformed code such as "N0" or "NOR" gets the flag set. A well-formed code that
				// TryGetCountryName does not know still gets a message, but with flag false.
				var countryCodeInvalid = countryCode.Any(c => !c.IsLetter()) || countryCode.ToString().Length != 2;

				if (countryCodeInvalid || CountryCodes.TryGetCountryName(countryCode) == null)
				{
					results.AddResult(new ValidationMessage(Translations.ErrorCountryCodeXNotSupported.FormatString(countryCode), v ?? (object)debtor, countryCodeInvalid));
				}
			}
			else if (!settings.OnlyAllowTheseCountryCodes.Contains(countryCode))
			{
				// With an allow-list, only membership counts. The text joins the exception's
				// string form with the allowed codes.
				results.AddResult(new ValidationMessage($"{new Exception(Translations.ErrorCountryCodeXNotSupported.FormatString(countryCode))}; supported country codes: {string.Join(", ", settings.OnlyAllowTheseCountryCodes)}", v ?? (object)debtor));
			}
		}

		private static string ResolveCountryCode(IDebtor debtor)
		{
			// CountryCode is preferred, and a blank value is treated as absent. Otherwise the code
			// is looked up from the Country name. The result is null when neither source yields
			// one.
			var countryCode = debtor.Address?.CountryCode.IfNotNullOrWhiteSpace();

			if (countryCode == null)
			{
				var country = debtor.Address?.Country.IfNotNullOrWhiteSpace();

				if (country != null)
					countryCode = CountryCodes.TryGetCountryCode(country);
			}

			return countryCode;
		}

		private static void ValidateOrganisationNumber(ValidationResults results, IDebtor d, IVoucher v, ValidationSettings settings)
		{
			if (!settings.ValidateOrganisationNumberIfSet)
				return;

			var organisationNumber = d.OrganisationNumber;
			if (organisationNumber.IsNullOrWhiteSpace())
				return;

			// Once a fatal error exists, the length check and the EHF lookups below do not run.
			if (results.IsFatalError)
				return;

			var countryCode = ResolveCountryCode(d);

			// The length rule depends on the resolved country code, which can be null when the
			// address carries no country data. The message includes the expected length and the
			// country, with the flag set.
			if (!FileFormats.OrganisationNumber.HasCorrectLength(countryCode, organisationNumber))
			{
				results.AddResult(new ValidationMessage(new Exception(Translations.ErrorOrganisationNumberNotValidByLength.FormatString(organisationNumber, d.ToString(), FileFormats.OrganisationNumber.OrganisationNumberLength(countryCode)).Append("(country: " + countryCode + ")")), v ?? (ICodeMessage)d, true));
			}

			// Runs after the length check even when that check just added a message.
			if (settings.ValidateOrganisationNumberCanReceiveEhf)
				ValidateEhfReceiver(results, d, v);
		}

		/// <summary>
		/// Validates that the businessParty has a valid format in ELMA or PEPPOL
		/// </summary>
		/// <param name="results"></param>
		/// <param name="debtor"></param>
		/// <param name="voucher"></param>
		public static void ValidateEhfReceiver(ValidationResults results, [NotNull] IDebtor debtor, IVoucher voucher = null)
		{
			// Check order matters. A missing zip code is recorded and the checks continue. A
			// missing organisation number, a rejected country code, or no registry entry each
			// record a message and return before the ELMA and PEPPOL lookups.
			if (debtor == null)
				throw new ArgumentNullException(nameof(debtor));

			if ((debtor.Address?.ZipCode).IsNullOrEmpty())
			{
				results.AddResult(new ValidationMessage(new Exception(Translations.ErrorDebtorAddressZipCodeNotSpecified), voucher ?? (ICodeMessage)debtor));
			}

			if (debtor.OrganisationNumber.IsNullOrEmpty())
			{
				results.AddResult(new ValidationMessage(new Exception(Translations.ErrorDebtorOrganisationNumberNotSpecified.FormatString(debtor.ToString())), voucher ?? (ICodeMessage)debtor));
				return;
			}

			// Any non-null result from IfNotNullOrDefault on CountryCode stops here with a
			// country-code message, before any remote lookup.
			if (debtor.Address?.CountryCode.IfNotNullOrDefault("NO") != null)
			{
				results.AddResult(new ValidationMessage(new Exception(Translations.ErrorCountryCodeXNotSupported.FormatString(debtor.Address?.CountryCode)), voucher ?? (ICodeMessage)debtor));
				return;
			}

			// A null registry result is a flagged error and ends the method before ELMA and PEPPOL
			// are asked.
			if (Enhetsregisteret.Search(debtor.OrganisationNumber, true) == null)
			{
				results.AddResult(new ValidationMessage(new Exception(Translations.ErrorCompanyNotRegisteredInBrønnøysundregistrene.FormatString(debtor, debtor.OrganisationNumber)), voucher ?? (ICodeMessage)debtor, true));
				return;
			}

			// An ELMA failure is held rather than thrown, so PEPPOL can still decide. Only when
			// both lookups fail are both exceptions surfaced together.
			Exception elmaException = null;

			try
			{
				var match = ElmaRegistry.Lookup(debtor.OrganisationNumber);

				// The first match with Ehf30Supported true ends the method with no message. No
				// match, or no such flag, falls through to PEPPOL.
				foreach (var m in match)
				{
					if (m.Ehf30Supported.ToBoolean())
					{
						return;
					}
				}
			}
			catch (Exception ex)
			{
				elmaException = ex;
			}

			try
			{
				//http://en.wikipedia.org/wiki/Peppol
				var peppolMatch = PeppolDirectory.LookupEhf30(debtor.OrganisationNumber);

				// A null or empty participant list is a flagged error.
				if (peppolMatch.Participants == null || peppolMatch.Participants.Any() == false)
				{
					results.AddResult(new ValidationMessage(new Exception(Translations.ErrorEhfRecipientNotRegistered.FormatString(debtor.OrganisationNumber, debtor.ToString())), voucher ?? (ICodeMessage)debtor, true));
					return;
				}
				else if (peppolMatch.Participants.Count > 1)
				{
					// This throw lands in the catch below as peppolException. It is then wrapped
					// together with an earlier ELMA error, or rethrown. Exactly one participant
					// returns without any message.
					throw new Exception("Invalid match: " + peppolMatch.Participants.Select(p => p.Entities).SelectMany(e => e.Select(n => n.Name)).Implode(", "));
				}
			}
			catch (Exception peppolException)
			{
				// Both exceptions are wrapped in one AggregateException when both lookups failed.
				// Otherwise the PEPPOL exception is rethrown with throw, which keeps its stack
				// trace. Either way it leaves this method, and ValidateOrganisationNumber passes
				// it on.
				if (elmaException != null)
					throw new AggregateException("Failed to search in both ELMA and PEPPOL", elmaException, peppolException);

				throw;
			}
		}

		/// <summary>
		/// Validates that the businessParty has a valid format in ELMA or PEPPOL
		/// </summary>
		/// <param name="debtor"></param>
		public static bool IsValidEhfReceiver(IDebtor debtor)
		{
			// Uses a fresh results object, so only EHF findings decide Success. Lookup exceptions
			// are not caught here.
			var results = new ValidationResults();
			ValidateEhfReceiver(results, debtor);
			return results.Success;
		}

		private static void ValidateAmounts(IVoucher voucher, ValidationResults results, ValidationSettings settings)
		{
			if (voucher.NetAmount != null || voucher.VatAmount != null)
			{
				// Runs only when Net or Vat is set, with null parts counting as zero. Example: Net
				// 80, Vat 20, Rounding 0.40 gives an expected 100.40. Amount 100.40 passes, while
				// 100.00 is reported as an Error if 0.40 exceeds CalculationTolerance.
				results.AddExceptionIfNotEqual(voucher, voucher.Amount, (voucher.NetAmount ?? 0) + (voucher.VatAmount ?? 0) + (voucher.Rounding ?? 0), ValidationMessageType.Error,
					$"[VOUCHER] Amount != Net+Vat+Rounding >> {voucher.Amount} != {(voucher.NetAmount ?? 0) + (voucher.VatAmount ?? 0) + (voucher.Rounding ?? 0)} ({voucher.NetAmount ?? 0} + {voucher.VatAmount ?? 0} + {voucher.Rounding ?? 0})", settings, settings.CalculationTolerance);
			}

			if (settings.RequireCorrectRounding)
			{
				// Applies only when Rounding is non-zero and NumberOfDecimals reports decimals on
				// Amount; Amount must then lie exactly on a half unit. 100.50 rounds to 101 away
				// from zero, a difference of 0.5, so it is accepted. 100.25 rounds to 100, a
				// difference of 0.25, so it is flagged.
				if (voucher.Rounding.GetValueOrDefault() != 0 && voucher.Amount.NumberOfDecimals() > 0 && Math.Abs(voucher.Amount - Round(voucher.Amount, 0)) != (decimal)0.5)
				{
					results.AddResult(new ValidationMessage("Rounding is " + voucher.Rounding.ToAmountString() + ", but Amount is not rounded (" + voucher.Amount.ToAmountString() + "). When rounding is set, Amount should have no decimals or be rounded to the nearest 50 cent.", voucher, true));
				}

				// Rounding must stay below one in size: 0.99 is allowed, while -1.00 and 1.00 are
				// flagged.
				if (Math.Abs(voucher.Rounding.GetValueOrDefault()) >= 1m)
				{
					results.AddResult(new ValidationMessage($"Rounding is too large: {voucher.Rounding}", voucher, true));
				}
			}

			ValidateLineAmounts(voucher, results, settings);
		}

		private static void ValidateLineAmounts(IVoucher voucher, ValidationResults results, ValidationSettings settings)
		{
			// Line checks are skipped when ValidateLines is off or a fatal error is already
			// recorded.
			if (!settings.ValidateLines || results.IsFatalError)
				return;

			// A voucher with any non-zero total but no lines, or only lines with null or zero
			// amounts, cannot be compared. An example is Amount 100 with a single zero line. The
			// message depends on RequireLines, but the return happens either way, skipping every
			// line check. A voucher whose totals are all zero carries on even with no lines.
			if ((voucher.Amount != 0 || (voucher.NetAmount ?? 0) != 0 || (voucher.VatAmount ?? 0) != 0) && (voucher.Lines.IsNullOrEmpty() || voucher.Lines.All(i => i.NetAmount.IsNullOrZero() && i.VatAmount.IsNullOrZero() && i.Amount.IsNullOrZero())))
			{
				if (settings.RequireLines)
					results.AddResult(new ValidationMessage("Lines are required, but there are no lines or all the lines have 0 amount.", voucher, true));
				return;
			}

			// Lines can still be null here when all totals are zero. The empty array lets the code
			// below run without null checks.
			var lines = voucher.Lines?.ToArray() ?? Array.Empty<IInvoiceLine>();

			if (settings.ValidateLineAmountsEqualVoucherAmounts)
			{
				// Totals are compared with the lines only for invoice/unspecified vouchers and
				// debit notes. A missing Net or Vat total gives a warning instead of a comparison.
				if (voucher.VoucherType.IsInvoiceOrUnspecified() || voucher.VoucherType == VoucherType.DebitNote)
				{
					if (voucher.NetAmount != null)
						ValidateLineAmounts(settings, results, voucher, "NetAmount", voucher.NetAmount, lines.Select(l => l.NetAmount).ToReadOnlyCollection());
					else
						results.AddResult(new ValidationMessage { Message = "NetAmount is not specified on voucher", Type = ValidationMessageType.Warning, Source = voucher });

					if (voucher.VatAmount != null)
						ValidateLineAmounts(settings, results, voucher, "VatAmount", voucher.VatAmount, lines.Select(l => l.VatAmount).ToReadOnlyCollection());
					else
						results.AddResult(new ValidationMessage { Message = "VatAmount is not specified on voucher", Type = ValidationMessageType.Warning, Source = voucher });

					// Amount is compared after removing rounding. Example: Amount 100.40 with
					// Rounding 0.40 is compared with a line Amount sum of 100.00.
					ValidateLineAmounts(settings, results, voucher, "Amount " + voucher.Amount.ToAmountString() + " (minus rounding " + voucher.Rounding.GetValueOrDefault().ToAmountString() + ")", voucher.Amount - voucher.Rounding.GetValueOrDefault(), lines.Select(l => l.Amount).ToReadOnlyCollection());
				}
			}

			// A fatal mismatch in the sums above stops the per-line checks.
			if (results.IsFatalError)
				return;

			for (var i = 0; i < lines.Length; i++)
			{
				var l = lines[i];

				// A line is checked unless IsTextLine(true) holds and text lines are allowed.
				if (!l.IsTextLine(true) || !settings.AllowTextLines)
				{
					// A null Quantity is not equal to 0, so only an explicit zero quantity with a
					// non-zero amount is reported.
					if (l.Quantity == 0)
					{
						if ((l.Amount.IsNotNullOrZero() || l.NetAmount.IsNotNullOrZero() || l.VatAmount.IsNotNullOrZero()))
						{
							results.AddResult(new ValidationMessage(new Exception($"Quantity is 0, but amount is not 0. Line: {i} with text \"{l.Text}\". Voucher #{voucher.NumberFormatted}")
								, voucher));
						}
					}

					// On non-text vouchers with RequireAmountsOnAllLines, a null Amount is
					// reported. continue then skips every remaining check for this line, including
					// the VAT-rate and discount checks.
					if (voucher.VoucherType != VoucherType.Text && settings.RequireAmountsOnAllLines && l.Amount == null)
					{
						results.AddResult(new ValidationMessage(new Exception($"Amount is not set, but is required. Line: {i}. Voucher #{voucher.NumberFormatted}"), voucher));
						continue;
					}

					if (settings.RequireVatAmount && l.VatAmount == null)
					{
						results.AddResult(new ValidationMessage(new Exception(Translations.ErrorVatNotSpecified), voucher));
					}

					// VatAmount might be zero
					if (settings.ValidateLineAmountCalculation && (l.VatAmount != null || l.NetAmount != null))
						results.AddExceptionIfNotEqual(voucher, l.Amount ?? 0, (l.NetAmount ?? 0) + (l.VatAmount ?? 0), ValidationMessageType.Warning, string.Format("[LINES] Amount != NetAmount + VatAmount (Line: {0}) {1} != {2} ({3} + {4})", i, l.Amount ?? 0, (l.NetAmount ?? 0) + (l.VatAmount ?? 0), l.NetAmount ?? 0, l.VatAmount ?? 0), settings, settings.LineAmountCalculationTolerance);

					// Without ValidateLineAmountCalculation, the price-based checks below still
					// run but produce results of type Info.
					var typeOfResult = settings.ValidateLineAmountCalculation ? ValidationMessageType.Warning : ValidationMessageType.Info;

					// The gross unit price is read from the line's Properties and parsed with the
					// invariant culture. When it and a discount percentage are both present, this
					// check replaces the NetUnitPrice check.
					var grossUnitPrice = l.Properties.TryGet("Line.GrossUnitPrice").ToDecimalNullable(CultureInfo.InvariantCulture);
					if (grossUnitPrice != null && l.DiscountPercentage != null)
					{
						// Example: gross 50 × quantity 2 = 100, and a 10 percent discount gives
						// 100 × 0.9 = 90. That unrounded value is compared with l.Amount, not
						// NetAmount.
						var lineAmount = grossUnitPrice * l.Quantity;
						var discountPercentage = (1 - l.DiscountPercentage.Value / 100);
						var calculatedAmount = lineAmount * discountPercentage;
						results.AddExceptionIfNotEqual(voucher, l.Amount, calculatedAmount, typeOfResult, string.Format("[LINES] Amount is not calculated correctly on line {0} {1} \r\nGrossUnitPrice * Quantity minus discount != Amount ({2} != {3})"
							, l.ProductNumber, l.Text, calculatedAmount, l.Amount), settings, settings.LineAmountCalculationTolerance);
					}
					else if (l.NetUnitPrice != null)
					{
						// A null discount from GetNetDiscountAmount counts as zero, and the result
						// is rounded to two decimals. Example: 33.333 × 3 = 99.999 with no
						// discount gives 100.00, compared with NetAmount within
						// LineAmountCalculationTolerance. A null Quantity makes lineAmount null,
						// which Round turns into 0.
						var discountAmount = l.GetNetDiscountAmount() ?? 0;
						var lineAmount = l.NetUnitPrice.GetValueOrDefault() * l.Quantity;
						var amount = lineAmount - discountAmount;
						var amountRounded = Round(amount);

						results.AddExceptionIfNotEqual(voucher, l.NetAmount ?? 0, amountRounded, typeOfResult, string.Format("[LINES] NetAmount isn't calculated correctly on line {0} {1} \r\nNetAmount != NetUnitPrice * Quantity - discountAmount {2} != {3} ({4} * {5} - {6})\r\nNetAmount [{7}] != [{8}]<-rounded-[{9}]<--<(NetUnitPrice * Quantity[{10}*{11}]==[{12}]-rounded->[{13}]) - discountAmount[{14}]\r\nDiscount percentage: {15} (Line number: {16})"
							, l.ProductNumber, l.Text, l.NetAmount ?? 0, amountRounded, amount, l.NetUnitPrice ?? 0, l.Quantity ?? 0
							, discountAmount.GetValueOrDefault(), l.NetAmount, amountRounded, amount, l.NetUnitPrice, l.Quantity, lineAmount, Round(lineAmount), discountAmount, l.DiscountPercentage, i + 1), settings, settings.LineAmountCalculationTolerance);
					}

					try
					{
						// Called only for its exceptions; the returned rate is discarded. The rate
						// is derived from net and VAT amounts, the line date or else the voucher
						// date, and the creditor country.
						VatRateMapping.GetVatRate(l.NetAmount ?? 0, l.VatAmount ?? 0, l.Date ?? voucher.Date, settings.CreditorCountryCode);
					}
					catch (UnknownVatRateException ex)
					{
						// An unknown rate is a Warning, lowered to Info for freight lines.
						results.AddResult(new ValidationMessage(ex, voucher) { Type = (l.InvoiceLineType == InvoiceLineType.Freight ? ValidationMessageType.Info : ValidationMessageType.Warning) });
					}
					catch (Exception ex)
					{
						// Any other exception from the rate lookup is recorded with the flag set.
						results.AddResult(new ValidationMessage(ex, voucher, true));
					}

					if (l.DiscountPercentage != null)
					{
						// Only values above 100 are reported; exactly 100 passes. The line itself
						// is the message source.
						if (l.DiscountPercentage > 100)
							results.AddResult(new ValidationMessage("DiscountPercentage must be less than 100, was " + l.DiscountPercentage + " on " + voucher.GetName(), l, true));
					}

					// Checks that the sign of the discount percentage agrees with the actual
					// discount, and needs all four values present.
					if (l.DiscountPercentage != null && l.Quantity != null && l.NetUnitPrice != null && l.NetAmount != null)
					{
						// The percentage is rounded first, so -0.4 counts as not negative. The
						// actual discount is negative when the rounded |Quantity × NetUnitPrice|
						// is below the rounded |NetAmount|. Example: 2 × 10 = 20 against NetAmount
						// 21 is negative, so discount -5 agrees and discount 10 is flagged.
						var discountIsNegative = Math.Round(l.DiscountPercentage.Value) < 0;
						var actualDiscountIsNegative = Round(Math.Abs(l.Quantity.Value * l.NetUnitPrice.Value)) < Round(Math.Abs(l.NetAmount.Value));

						if (discountIsNegative != actualDiscountIsNegative)
						{
							results.AddResult(new ValidationMessage(string.Format("Discount percentage was {0} ({1}negative) while the actual discount when comparing Quantity*NetUnitPrice ({2}) with NetAmount ({3}) was {4}negative."
								, l.DiscountPercentage, discountIsNegative ? null : "not ", l.Quantity.Value * l.NetUnitPrice.Value, l.NetAmount.Value, actualDiscountIsNegative ? null : "not "), voucher, true));
						}
					}

					// Stops checking further lines as soon as any line produced a fatal error.
					if (results.IsFatalError)
						return;
				}
			}
		}

		private static void ValidateLineAmounts(ValidationSettings settings, ValidationResults results, object reference, string amountType, decimal? voucherAmount, IReadOnlyCollection<decimal?> lineAmounts)
		{
			// The check passes when the voucher total is within CalculationTolerance of either the
			// rounded sum or the sum of per-line rounded values. Example: three lines of 0.005
			// give a rounded sum of 0.02 and a per-line sum of 0.03, and a total of either value
			// passes. Sum skips null lines, and Round(null) yields 0.
			var sumInLines = Round(lineAmounts.Sum());
			var sumAmountPerLine = lineAmounts.Sum(Round);
			var voucherAmountRounded = Round(voucherAmount);

			// An error needs both comparisons to miss.
			if (Math.Abs(voucherAmountRounded - sumAmountPerLine) > settings.CalculationTolerance && Math.Abs(voucherAmountRounded - sumInLines) > settings.CalculationTolerance)
			{
				results.AddResult(new ValidationMessage
				{
					Message = amountType + " on voucher (" + voucherAmountRounded.ToAmountString() + ") does not match sum of lines (rounded line sum: " + sumInLines.ToAmountString() + ") (rounded per line: " + sumAmountPerLine.ToAmountString() + ")",
					Type = ValidationMessageType.Error,
					Source = reference
				});
			}
		}

		private static void ValidateCashPayments([NotNull] ValidationResults results, [NotNull] IVoucher voucher, [NotNull] ValidationSettings settings)
		{
			// Runs only when cash payments exist and Remainder is set. GetRemainder must equal
			// Amount minus the payments: Amount 500 with cash 200 and 100 expects 200. The finding
			// is a Warning.
			if (voucher.CashPayments.IsNotNullOrEmpty() && voucher.Remainder != null)
				results.AddExceptionIfNotEqual(voucher, voucher.GetRemainder(), (voucher.Amount - voucher.CashPayments.Sum()), ValidationMessageType.Warning, "Remainder (" + voucher.GetRemainder().ToAmountString() + ") should match Amount (" + voucher.Amount.ToAmountString() + ") minus sum of cash payments (" + voucher.CashPayments.Sum().ToAmountString() + ")");
		}

		private static decimal Round(decimal? amount)
		{
			// Two decimals with midpoint away from zero: 2.345 gives 2.35, -2.345 gives -2.35, and
			// null gives 0.
			return Round(amount, 2);
		}

		private static decimal Round(decimal? amount, int decimals)
		{
			// A null amount becomes 0 before rounding.
			return Math.Round(amount.GetValueOrDefault(), decimals, MidpointRounding.AwayFromZero);
		}

		private static void ValidateVoucherType([NotNull] ValidationResults results, [NotNull] IVoucher voucher, [NotNull] ValidationSettings settings)
		{
			// With RequireVoucherType on, an Unknown type, or a type outside
			// OnlyAllowTheseVoucherTypes when that list is set, is reported. With it off, neither
			// is checked.
			if (settings.RequireVoucherType && voucher.VoucherType == VoucherType.Unknown
				|| settings.RequireVoucherType && settings.OnlyAllowTheseVoucherTypes != null && !settings.OnlyAllowTheseVoucherTypes.Contains(voucher.VoucherType))
			{
				results.AddResult(new ValidationMessage(new Exception(Translations.ErrorVoucherTypeXNotSupported.FormatString(voucher.VoucherType.Translate())), voucher));
			}

			// An Unknown type is inferred from the sign: negative means CreditNote, while zero or
			// positive means Invoice. The inferred type is used only by the due-date and
			// credit-number checks below.
			var calculatedType = voucher.VoucherType == VoucherType.Unknown ?
				voucher.Amount < 0 ? VoucherType.CreditNote : VoucherType.Invoice
				: voucher.VoucherType;

			// A due date is required only on invoices that are not cash invoices.
			if (settings.RequireDateDueOnInvoices && calculatedType == VoucherType.Invoice)
			{
				if (!voucher.CashInvoice.GetValueOrDefault())
				{
					if (voucher.DateDue == null)
						results.AddResult(new ValidationMessage(new Exception(Translations.ErrorInvoiceDateDueNotSpecified), voucher));
				}
			}

			// A CreditInvoiceNumber on anything but a credit note is flagged, except when Amount
			// is zero.
			if (calculatedType != VoucherType.CreditNote && (string.IsNullOrEmpty(voucher.CreditInvoiceNumber) == false) && voucher.Amount != 0)
			{
				results.AddResult(new ValidationMessage(new Exception("CreditInvoiceNumber can only be set for credit notes, was '" + voucher.CreditInvoiceNumber + "'"), voucher, true));
			}


			// BankAccountNumber is accepted only on payments.
			if (voucher.VoucherType != VoucherType.Payment && voucher.BankAccountNumber.IsNotNullOrEmpty())
			{
				results.AddResult(new ValidationMessage(new Exception("BankAccountNumber can only be set to debtor account number for payments, and should not be set for other voucher types"), voucher));
			}

			if (voucher.VoucherType == VoucherType.Text)
			{
				try
				{
					// A text voucher needs a main product line. A null line is reported by
					// throwing, so the same catch also records any exception from
					// GetMainProductLine, with the flag set.
					if (voucher.GetMainProductLine() == null)
						throw new NullReferenceException("mainProductLine");
				}
				catch (Exception ex)
				{
					results.AddResult(new ValidationMessage(ex, voucher, true));
				}
			}
		}

		private static void ValidateInvoicesAndCreditNotes([NotNull] IEnumerable<IVoucher> voucherCollection, [NotNull] ValidationResults results, [NotNull] ValidationSettings settings)
		{
			// v tracks the voucher being processed so the catch can name it as the source. It is
			// reset to null after the loops, so failures in the collection-wide checks have no
			// source.
			IVoucher v = null;
			try
			{
				var vouchers = new List<IVoucher>();
				foreach (var voucher in voucherCollection.Where(x => x.VoucherType.IsInvoiceOrUnspecified()))
				{
					v = voucher;
					// Works on clones built by AsVoucherClone with totals and net/VAT amounts
					// calculated. Every check below reads the clones' values.
					vouchers.Add(voucher.AsVoucherClone(settings.RequireTotals, settings.RequireLedgerTransactions, shouldCalculateAndSetTotals: true, calculateNetAndVatAmount: true, shouldSetNumberFormatted: settings.RequireNumberFormatted));
				}

				foreach (var i in vouchers)
				{
					v = i;
					// Runs the debtor check again, now with the clone as voucher context.
					Validate(i.Debtor, i.VoucherType, settings, results, i);

					// Sign-mismatch messages are always added, with their flag taken from
					// RequireAmountSignMatchingVoucherType. A zero amount is never reported.
					if (i.VoucherType == VoucherType.CreditNote && i.Amount > 0)
						results.AddResult(new ValidationMessage("Amount was positive on a credit note", i, settings.RequireAmountSignMatchingVoucherType));

					if (i.VoucherType == VoucherType.Invoice && i.Amount < 0)
						results.AddResult(new ValidationMessage("Amount was negative on an invoice", i, settings.RequireAmountSignMatchingVoucherType));

					if (results.IsFatalError)
						return;
				}

				v = null;

				// With no invoice/unspecified vouchers at all, none of the collection-wide
				// messages is added.
				if (vouchers.Any())
				{
					if (vouchers.All(i => i.Amount == 0))
						results.AddResult(new ValidationMessage("Amount is zero on all invoices and credit notes"));

					// A voucher with no debtor counts as having no address, and IsNullOrEmpty is
					// passed true.
					if (vouchers.All(i => (i.Debtor?.Address).IsNullOrEmpty(true)))
						results.AddResult(new ValidationMessage("Address is missing on all invoices and credit notes", null, settings.RequireDebtorAddress));

					if (settings.RequireDebtorNameOnAllInvoicesAndCreditNotes)
						if (vouchers.All(i => (i.Debtor?.Name).IsNullOrWhiteSpace()))
							results.AddResult(new ValidationMessage("Debtor name is missing on all invoices and credit notes", null, settings.RequireDebtorName));

					// A missing debtor counts as lacking both numbers.
					if (vouchers.All(i => (i.Debtor?.OrganisationNumber).IsNullOrWhiteSpace() && (i.Debtor?.PersonNumber).IsNullOrWhiteSpace()))
						results.AddResult(new ValidationMessage("Organisation number (or person number) is missing on all invoices and credit notes", null, settings.RequireOrganisationNumberOrPersonNumber));
				}
			}
			catch (Exception ex)
			{
				// Any exception, including lookup failures from EHF checks inside debtor
				// validation, becomes one message. Processing of the remaining vouchers ends
				// there.
				results.AddResult(new ValidationMessage(ex, v));
			}
		}

		private static void ValidatePayments([NotNull] IEnumerable<IVoucher> voucherCollection, [NotNull] ValidationResults results, [NotNull] ValidationSettings settings)
		{
			var payments = voucherCollection.Where(v => v.VoucherType == VoucherType.Payment).ToReadOnlyCollection();

			// Runs only with more than ten payments. Example: 11 payments, 6 positive and 5
			// negative, add an unflagged message. Zero amounts count as neither.
			if (payments.Count > 10)
			{
				if (payments.Count(p => p.Amount > 0) > payments.Count(p => p.Amount < 0))
				{
					// Either there are too many positive payments, or too few negative (because it's impossible to make a payment without payin an amount)
					results.AddResult(new ValidationMessage("There are more positive payments than negative payments. Normal payments have negative amounts.", null, false));
				}
			}
		}

		#endregion Invoice Lines Validation

		#region Creditor validation

		/// <summary>
		/// Validates a creditor
		/// </summary>
		/// <param name="creditor"></param>
		/// <param name="settings"><see cref="ValidationSettings"/></param>
		/// <returns></returns>
		public static ValidationResults Validate([NotNull] ICreditor creditor, ValidationSettings settings = null)
		{
			if (creditor == null)
				throw new ArgumentNullException(nameof(creditor));

			var results = new ValidationResults();
			// Settings default to the default preset, and a new results object is returned.
			ValidateCreditor(results, creditor, settings ?? new ValidationSettings(ValidationPreset.Default));

			return results;
		}

		/// <summary>
		/// Validates all the properties of a <see cref="ICreditor"/>, except <see cref="ICreditor.OrganisationNumber"/> and <see cref="ICreditor.Name"/>.
		/// The creditor is validated for BankAccount which isn't <see langword="null" />, and BankAccountNumber isn't <see langword="null" />.
		/// See <see cref="ValidationSettings.ValidateCreditorBankAccount"/> to turn on validation.
		/// </summary>
		/// <param name="validationResults">The validation results.</param>
		/// <param name="creditor">The creditor.</param>
		/// <param name="settings">The settings.</param>
		private static void ValidateCreditor([NotNull] ValidationResults validationResults, [NotNull] ICreditor creditor, [NotNull] ValidationSettings settings)
		{
			if (validationResults == null)
				throw new ArgumentNullException(nameof(validationResults));

			if (creditor == null)
				throw new ArgumentNullException(nameof(creditor));

			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			// The bank account is the only check made here, and only when
			// ValidateCreditorBankAccount is on.
			if (settings.ValidateCreditorBankAccount)
				ValidateCreditorBankAccount(validationResults, creditor);
		}

		#endregion Creditor validation

		#region Attachment validation

		private static void ValidateAttachments([NotNull] ValidationResults results, [NotNull] IVoucher v, [NotNull] ValidationSettings settings)
		{
			if (results == null)
				throw new ArgumentNullException(nameof(results));
			if (v == null)
				throw new ArgumentNullException(nameof(v));
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			var attachments = new List<IAttachment>();

			// The printed invoice goes first, then the other attachments. All of them get the same
			// checks.
			var printedInvoice = v.PrintedInvoice;
			if (printedInvoice != null)
				attachments.Add(printedInvoice);

			if (v.Attachments.IsNotNullOrEmpty())
				attachments.AddRange(v.Attachments);

			foreach (var a in attachments)
			{
				if (a.Name.IsNullOrWhiteSpace())
					results.AddResult(new ValidationMessage(new Exception(Translations.ErrorAttachmentNameMissing), v));

				if (a.File.IsNullOrEmpty())
					results.AddResult(new ValidationMessage(new Exception(Translations.ErrorEmptyAttachment.FormatString(a.Name)), v));

				// Path.GetExtension keeps the leading dot ("invoice.pdf" gives ".pdf"), so
				// supported entries must use that form to match. An empty supported list disables
				// the check.
				var extension = Path.GetExtension(a.Name);
				if (settings.SupportedAttachmentFileTypes.IsNotNullOrEmpty() && !settings.SupportedAttachmentFileTypes.Contains(extension))
					results.AddResult(new ValidationMessage(new Exception(Translations.ErrorUnsupportedAttachmentFileType.FormatString(extension, string.Join(",", settings.SupportedAttachmentFileTypes))), v));
			}
		}

		private static void ValidateCreditorBankAccount([NotNull] ValidationResults results, [NotNull] ICreditor creditor)
		{
			var bankAccount = creditor.BankAccount;
			if (bankAccount == null)
			{
				// A missing bank account is flagged and nothing else is checked.
				results.AddResult(new ValidationMessage(new Exception(Translations.ErrorCreditorBankAccountNotSpecified), creditor, true));
				return;
			}

			if (bankAccount.AccountNumber.IsNullOrWhiteSpace())
			{
				results.AddResult(new ValidationMessage(new Exception(Translations.ErrorBankAccountNumberNotSpecified), creditor));
			}
			else if (!bankAccount.AccountNumber.Replace(" ", "").Replace(".", "").Replace("-", "").Trim().IsNumber())
			{
				results.AddResult(new ValidationMessage(Translations.ErrorCreditorBankAccountInvalid.FormatString(bankAccount.AccountNumber), creditor));
			}
		}

		#endregion Attachment validation

		#region Ledger transaction validation

		private static void LedgerTransactions([NotNull] ValidationResults results, [NotNull] IReadOnlyCollection<ILedgerTransaction> ledgerTransactions, [NotNull] ValidationSettings settings)
		{
			if (results == null)
				throw new ArgumentNullException(nameof(results));
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			// An empty list returns before the all-zero check at the end, so that check never sees
			// an empty list.
			if (ledgerTransactions.IsNullOrEmpty())
				return;

			foreach (var i in ledgerTransactions)
			{
				// Leading zeros are stripped first, so "0000" counts as missing. Because of the
				// else-if, the format check runs only when this check does not report.
				if (settings.RequireAccountNumberOnAllLedgerTransactions && (i.AccountNumber?.TrimStart('0').Trim()).IsNullOrEmpty())
				{
					results.AddResult(new ValidationMessage(new Exception("Account number was not specified"), i));
				}
				else if (i.LedgerType == LedgerType.Unknown || i.LedgerType == LedgerType.GeneralLedger)
				{
					// Numeric requires IsNumber and AlphaNumeric accepts anything. Any other
					// format value throws NotSupportedException out of the validation.
					if (settings.GeneralLedgerAccountNumberFormat == GeneralLedgerAccountNumberFormat.Numeric)
					{
						if (!i.AccountNumber.IsNumber())
						{
							results.AddResult(new ValidationMessage(new Exception("The account number " + i.AccountNumber + " is not numeric"), i));
						}
					}
					else if (settings.GeneralLedgerAccountNumberFormat == GeneralLedgerAccountNumberFormat.AlphaNumeric)
					{
						// NOOP
					}
					else
						throw new NotSupportedException($"{nameof(settings.GeneralLedgerAccountNumberFormat)} {settings.GeneralLedgerAccountNumberFormat} is not supported");
				}

				if (i.Credit < 0)
				{
					results.AddResult(new ValidationMessage(new Exception("Credit should not be negative, but was " + i.Credit), i));
				}

				if (i.Debit < 0)
				{
					results.AddResult(new ValidationMessage(new Exception("Debit should not be negative, but was " + i.Debit), i));
				}

				// Uses the same cutoff as voucher dates.
				if (i.Date <= new DateTime(1970, 1, 1))
					results.AddResult(new ValidationMessage(new Exception("Date must be set on all ledger transactions"), i));

				if (i.LedgerType == LedgerType.Unknown)
					results.AddResult(new ValidationMessage(new Exception("LedgerType must be set on all ledger transactions"), i));

				if (i.VoucherNumber.IsNullOrEmpty())
					results.AddResult(new ValidationMessage(new Exception("VoucherNumber must be set on all ledger transactions"), i));

				// The KID is checked per transaction, with the transaction as source.
				ValidateKid(results, (i.Kid, i), settings);
			}

			// Validate on voucher, instead of on the list of transactions:
			if (settings.AllowLedgerTransactionDifference == false)
			{
				// Groups by currency and voucher number, so one voucher's transactions in two
				// currencies must balance separately. A non-zero GetAmount is flagged, with the
				// key as JSON for the source and the group's transactions listed.
				foreach (var group in ledgerTransactions.GroupBy(t => new { t.Currency, t.VoucherNumber }))
				{
					var amount = group.GetAmount();

					if (amount != 0)
					{
						results.AddResult(new ValidationMessage(new Exception(string.Format("Sum of credit and debit should be zero, was {0:0.00} in group.{1}{2}", amount, Environment.NewLine, group.Select(t => t).Implode(Environment.NewLine))), group.Key.AsJson(), true));
					}
				}
			}

			// The source is the comma-joined distinct voucher numbers, since the finding spans all
			// vouchers.
			if (ledgerTransactions.All(i => i.Credit == 0 && i.Debit == 0))
				results.AddResult(new ValidationMessage("Credit and debit are zero on all ledger transactions on all vouchers.", string.Join(", ", ledgerTransactions.Select(t => t.VoucherNumber).Distinct())));
		}

		private static void ValidateKid([NotNull] ValidationResults results, [NotNull] (string kid, object source) data, [NotNull] ValidationSettings settings)
		{
			// A missing KID is reported only when RequireKid is on. The method returns either way,
			// so no further check runs.
			if (data.kid.IsNullOrEmpty())
			{
				if (settings.RequireKid)
					results.AddResult(new ValidationMessage("KID is missing", data.source, settings.RequireKid));
				return;
			}

			// Configured extenders replace the built-in control-digit check entirely, and each
			// receives RequireValidKid.
			if (settings.ValidateKidExtenders.IsNotNullOrEmpty())
			{
				foreach (var extender in settings.ValidateKidExtenders)
					extender.Invoke(results, data, settings, settings.RequireValidKid);
			}
			else
			{
				try
				{
					// Any exception from the control-digit check becomes a message containing the
					// exception text, flagged by RequireValidKid.
					Kid.ValidateControlDigit(data.kid);
				}
				catch (Exception ex)
				{
					results.AddResult(new ValidationMessage("KID is not valid " + ex, data.source, settings.RequireValidKid));
				}
			}
		}
	}

	#endregion Ledger transaction validation
}
