/*
 * Builds random and fixed sample vouchers (invoices, orders, credit notes, payments and interest
 * notes) together with their debtors, creditors, addresses, lines and balanced ledger
 * transactions. GenerateInvoice is the hub: it makes sure a creditor exists, then GenerateVoucher
 * draws the date, debtor, number, lines, totals and ledger pairs. GenerateOrder and
 * GenerateUnpaidInvoice rework that result, while GenerateCreditNote and GeneratePayment derive
 * from a voucher the caller passes in. The options object is shared, mutable state: number ranges
 * advance in place through GetNextInRange and a generated creditor is stored back, so repeated
 * calls with one options object give consecutive numbers and the same creditor. Draws come mainly
 * from options.RandomGenerator, so with a seeded generator the output depends on the order of the
 * draws.
 */
using System.Collections.Immutable;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.FileFormats.Internals;

namespace Galsarix.Ics.FileFormats
{
    public static class TestDataGenerator
    {
        /// <summary>
        /// Source for all random text and, once split into words, for names and cities; it includes
        /// letters outside ASCII, so generated text can contain them too.
        /// </summary>
        private const string LoremIpsum = "Lorem ipsum dolor sit amet, Ølberg Åndans consectetær adipisicing elit, sed do eiusmöd tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non präident, sunt in cølpa qui officia deserunt üollit anim id est laborum.";

        /// <summary>
        /// A null amount counts as 0 and midpoints round away from zero, so 2.345 gives 2.35 and
        /// -2.345 gives -2.35 rather than banker's rounding.
        /// </summary>
        public static decimal Rounding(decimal? amount, int decimals = 2)
        {
            return Math.Round(amount ?? 0m, decimals, MidpointRounding.AwayFromZero);
        }
        public static char GetRandomChar([NotNull] Random rnd, bool uppercase = true, bool lowercase = true, bool numbers = true)
        {
            // Leaving out digits moves the lowest index past the ten digit slots.
            int min = numbers ? 0 : 10;
            // Random.Next excludes max, so with every group enabled the indexes run from 0 to 58.
            int max = 9 + (lowercase ? 25 : 0) + (uppercase ? 25 : 0);
            // All flags false would give Next(10, 9), which throws ArgumentOutOfRangeException, so
            // the explicit exception is raised first.
            if (!uppercase && !lowercase && !numbers)
            {
                throw new Exception("No chars left to select, please select at least one type of chars");
            }

            var result = rnd.Next(min, max);
            // Indexes 0 to 9 map straight onto '0' to '9'; higher indexes are shifted past the
            // codes between the groups, so a draw of 20 becomes 28 and yields 48 + 28 = 76, 'L'.
            if (result > 9)
            {
                result += 8;
                // With only lowercase enabled, the index also skips the whole uppercase span.
                if (!uppercase & lowercase)
                {
                    result += 25;
                }

                // Indexes beyond the uppercase block jump a further 7 codes into the lowercase
                // block: a draw of 40 becomes 48, then 55, and yields 103, 'g'.
                if (result > 42)
                {
                    result += 7;
                }
            }

            return (char)(48 + result);
        }

        /// <summary>
        /// Despite the long return type, the value lies between 0 and 999999 because Next's upper
        /// bound is exclusive; it is the fallback whenever no number or range is configured.
        /// </summary>
        public static long GetRandomLong([NotNull] Random rnd)
        {
            return rnd.Next(0, 1000000);
        }

        /// <summary>
        /// Gets the next number in the range
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="newRange">Gets invoked once, with the new start position</param>
        private static long GetNextInRange([NotNull] IFormattedRange range, [NotNull] Action<IFormattedRange> newRange)
        {
            if (range == null)
            {
                throw new ArgumentNullException(nameof(range));
            }

            if (newRange == null)
            {
                throw new ArgumentNullException(nameof(newRange));
            }

            // Returns the current From and passes a range that starts one higher to newRange,
            // which callers use to write the advanced range back into the options. A range of 5 to
            // 7 yields 5 and then 6; the third call computes start 8, which exceeds 7, and throws.
            var r = range.GetFrom();
            var start = r + 1;
            if (start > range.GetTo())
            {
                throw new IndexOutOfRangeException(
                    nameof(GetNextInRange) + $" has reached the end of the provided range. From is now {start} and to is now {range.GetTo()}.");
            }

            // newRange runs only after the bounds check, so a call that throws leaves the caller's
            // range unchanged.
            newRange.Invoke(new Range(start, range.GetTo()));

            return r;
        }

        /// <summary>
        /// Yields 1 to 255 and never 0, so prices, house numbers, product numbers and date offsets
        /// built from it are never zero.
        /// </summary>
        private static byte GetRandomByte([NotNull] Random rnd)
        {
            return (byte)rnd.Next(1, 256);
        }

        public static string GetRandomText([NotNull] Random rnd, int length)
        {
            // The offset is taken modulo the text length and the text is doubled, so any length up
            // to LoremIpsum.Length fits wherever the slice starts; a longer length can run past
            // the doubled text, and Substring then throws ArgumentOutOfRangeException.
            return (LoremIpsum + LoremIpsum).Substring(rnd.Next(0, int.MaxValue) %
                                                       LoremIpsum.Length, length);
        }

        private static bool GetRandomBool([NotNull] Random rnd)
        {
            // Next(0, 2) yields 0 or 1, so each outcome has even odds.
            return rnd.Next(0, 2) == 1;
        }

        private static bool GetRandomBoolWithProbability([NotNull] Random rnd,
            TestDataGeneratorProbability probability)
        {
            // Draws 1 to 4 and compares the draw with the numeric value of the probability, so a
            // value k succeeds with chance k/4: 0 never succeeds, 2 succeeds half the time, and 4
            // or more always succeeds.
            return rnd.Next(1, 5) <= (byte)probability;
        }

        public static string GetOrganisationNumberByCountryCode(string countryCode)
        {
            // Supports the same seven country codes as the phone and zip lookups; any other code,
            // including null, throws.
            return countryCode switch
            {
                "NO" => "998166845",
                "SE" => "002031-0132",
                "DE" => "0920900992",
                "DK" => "27968880",
                "GB" => "12345678",
                "US" => "920900992",
                "FI" => "10891871",
                _ => throw new Exception("Unsupported country code: " + countryCode)
            };
        }

        public static string GetPhoneNumberByCountryCode(string countryCode)
        {
            // Gives a fixed phone number for each supported country; other codes throw.
            return countryCode switch
            {
                "NO" => "40 123 456",
                "SE" => "0765260000",
                "DE" => "01522113356",
                "DK" => "20 123 456",
                "GB" => "01895808221",
                "US" => "3106143376",
                "FI" => "0401234567",
                _ => throw new Exception("Unsupported country code: " + countryCode)
            };
        }

        public static string GetZipCodeByCountryCode(string countryCode, string inputCode)
        {
            // Only NO and DK use inputCode, which GenerateAddress supplies as a random four-digit
            // number; the other supported countries get a fixed code.
            return countryCode switch
            {
                "NO" => inputCode,
                "SE" => "12345",
                "DE" => "41460",
                "DK" => inputCode,
                "GB" => "W13 3BG",
                "US" => "90210",
                "FI" => "28100",
                _ => throw new Exception("Unsupported country code: " + countryCode)
            };
        }

        // ReSharper disable once CyclomaticComplexity
        private static Voucher GenerateVoucher([NotNull] TestDataGeneratorOptions options, IReadOnlyCollection<IVoucher> ordersForInvoicing = default)
        {
            // Together these give a fixed 25 percent VAT in the no-lines branch: the net is
            // divided by 100 and multiplied by 25.
            const int vatRateSmallNum = 100; // 100%
            const int vatRateHighNum = 25;
            // Defaulted first so that the Any calls below never see null.
            ordersForInvoicing ??= Array.Empty<IVoucher>();

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            var rnd = options.RandomGenerator;
            // The date is drawn before anything else, so with a seeded generator it uses the
            // earliest draws.
            var voucherDate = GetVoucherDate(options, rnd);

            // An override debtor from the options takes precedence over a generated one; AsDebtor
            // is applied to either.
            var debtor = (options.OverrideDebtor ?? GenerateDebtor(options)).AsDebtor();
            // DepartmentCodeNumberRange must be set, because GetNextInRange throws on null; each
            // voucher advances it by one.
            var departmentCode = GetNextInRange(options.DepartmentCodeNumberRange,
                r => options.DepartmentCodeNumberRange = r).ToInvariantCultureString();
            // The number comes from a non-blank NumberFormatted option, else a random number when
            // no InvoiceNumberRange is set, else the next value of that range in its NumberFormat.
            // DateDue falls 21 days and DeliveryDate 10 days after the voucher date.
            var invoice = new Voucher
            {
                Debtor = debtor,
                NumberFormatted = options.NumberFormatted.IfNotNullOrWhiteSpace() ?? (options.InvoiceNumberRange == null
                    ? GetRandomLong(rnd).ToInvariantCultureString()
                    : GetNextInRange(options.InvoiceNumberRange, r => options.InvoiceNumberRange = r)
                        .ToInvariantCultureString(options.InvoiceNumberRange?.NumberFormat)),
                Text = GetRandomText(rnd, 200),
                Date = voucherDate,
                DateDue = voucherDate.AddDays(21),
                DeliveryDate = voucherDate.AddDays(10),
                Currency = options.Currencies.GetRandom(rnd),
                CashInvoice = GetRandomBool(rnd),
                DepartmentCode = departmentCode,
                Department = Translations.Department + " " + departmentCode
            };
            // The KID is computed from both the debtor number and the voucher number, so this must
            // follow the assignment of the debtor and NumberFormatted.
            invoice.Kid = Kid.GenerateStandardKid(debtor.Number, debtor.Number.Length, invoice.NumberFormatted,
                invoice.NumberFormatted.Length);

            // The creditor's country code drives the VAT rate lookups and the totals generator, so
            // a voucher cannot be priced without it.
            var creditorCountryCode = options.Creditor?.Address?.CountryCode;
            if (creditorCountryCode == null)
            {
                throw new Exception("Creditor country code is missing");
            }

            // Lines are built when MaxLines is positive or any order carries lines; otherwise the
            // voucher gets only random totals and no ledger transactions.
            if (options.MaxLines > 0 | ordersForInvoicing.Any(o => o.Lines.Any()))
            {
                // Lines from orders take precedence over generated ones: each is cloned as an
                // invoice line and tagged with an OrderNumber property naming its order. Generated
                // lines number from 1 to MaxLines.
                invoice.Lines = ordersForInvoicing.Any(o => o.Lines.Any()) ?
                // Make InvoiceLine clone of all lines from the original orders:
                ordersForInvoicing.SelectMany(o => o.Lines.Select(l => l.AsInvoiceLineClone())
                    .ToReadOnlyCollection().GetValueOrDefault().Select(l =>
                    {
                        l.Properties = l.Properties.AddOrCreate("OrderNumber", o.NumberFormatted);
                        return l;
                    })).ToArray() :
                    options.MaxLines == 0 ? Array.Empty<InvoiceLine>() : GenerateLines(options, rnd.Next(1, options.MaxLines + 1), invoice.Date, creditorCountryCode, departmentCode);

                // Net and VAT are rounded after summing, while each line's Amount was already
                // rounded on its own, so the sums can differ by cents.
                invoice.NetAmount = Rounding(invoice.Lines.Sum(l => l.NetAmount ?? 0m), 2);
                invoice.VatAmount = Rounding(invoice.Lines.Sum(l => l.VatAmount ?? 0m), 2);
                // ReSharper disable once CompareOfFloatsByEqualityOperator
                invoice.Amount = Rounding(invoice.Lines.Sum(l => l.Amount ?? 0m), 2);
                // Possibly missmatch between total line values and total value
                if (invoice.Amount == decimal.Zero)
                {
                    // When no line contributes an Amount the gross sum is zero, so it is rebuilt
                    // from net plus VAT.
                    invoice.Amount = invoice.NetAmount.GetValueOrDefault() + invoice.VatAmount.GetValueOrDefault();
                }

                // Rounding absorbs the gap: two lines, each with net 10.50 and VAT 2.625, both
                // round to 13.13, which gives Amount 26.26, NetAmount 21.00, VatAmount 5.25 and
                // Rounding 0.01.
                invoice.Rounding = invoice.Amount - invoice.NetAmount - invoice.VatAmount;
                // Ledger pairs read the finished lines and date, so they must be built after them.
                invoice.LedgerTransactions = GenerateLedgerTransactions(options, invoice, rnd);
            }
            else
            {
                // Without lines the net is a multiple of 10 from 10 to 2550: a byte of 40 gives
                // net 400, VAT 400 / 100 * 25 = 100 and Amount 500.
                invoice.NetAmount = GetRandomByte(rnd) * 10;
                invoice.VatAmount = invoice.NetAmount / vatRateSmallNum * vatRateHighNum;
                invoice.Amount = invoice.NetAmount.GetValueOrDefault(0m) + invoice.VatAmount.GetValueOrDefault(0m);
            }

            if (options.GenerateTotals)
            {
                // Totals are computed from the finished amounts and lines, using the configured
                // rounding account and the creditor's country.
                invoice.Totals = new TotalsGenerator(options.RoundingAccountNumber, creditorCountryCode).GenerateTotals(invoice).AsTotalLines();
            }

            // Both references are taken from the voucher's ToString once amounts, lines and totals
            // are in place.
            invoice.SynchronizationReference = invoice.ToString();
            invoice.SourceEntryId = invoice.ToString();

            if (options.GeneratePrintedInvoice)
            {
                // When printing is enabled the callback is required; if GeneratePrintedInvoiceFunc
                // is missing or returns null, a NullReferenceException is raised.
                invoice.PrintedInvoice = options.GeneratePrintedInvoiceFunc?.Invoke(invoice) ??
                                         throw new NullReferenceException(
                                             $"{nameof(options.GeneratePrintedInvoiceFunc)} must be specified in {nameof(TestDataGenerator)} options.");
            }
            
            // Attachments need both the flag and a positive maximum; the callback receives the
            // voucher and that maximum and must return a non-null result.
            if (options.GenerateAttachments &&
                options.GenerateAttachmentsMaxAttachments > 0)
            {
                invoice.Attachments = options.GenerateAttachmentsFunc?.Invoke((invoice,
                                            options.GenerateAttachmentsMaxAttachments))
                                        ?? throw new NullReferenceException(
                                            $"{nameof(options.GenerateAttachmentsFunc)} must be specified in {nameof(TestDataGenerator)} options.");
            }

            return invoice;
        }

        /// <summary>
        /// Keeps today when it already lies in VoucherDateRange; otherwise it tries dates drawn
        /// back from Item2 and falls back to Item1 if none fits. Without options it returns today,
        /// and with no generator at all it returns Item1.
        /// </summary>
        private static DateTime GetVoucherDate([MaybeNull]TestDataGeneratorOptions options, [MaybeNull]Random rnd)
        {
            var voucherDate = DateTime.Today;
            if (options == null)
            {
                return voucherDate;
            }

            // An invalid range throws before any draw is made.
            if (!options.VoucherDateRange.IsValidDateRange())
            {
                throw new Exception("Date range is invalid");
            }

            // The explicit rnd takes precedence, and the generator from the options is the
            // fallback.
            rnd ??= options.RandomGenerator;

            if (rnd == null)
            {
                return options.VoucherDateRange.Item1;
            }

            var count = 0;
            // The pre-increment stops the loop after 999 draws. Each candidate lies 1 to 255 days
            // before Item2, so how often one fits depends on how much of the range falls within
            // that window.
            while (!options.VoucherDateRange.InRange(voucherDate, true) && ++count < 1000)
            {
                voucherDate = options.VoucherDateRange.Item2.AddDays(-GetRandomByte(rnd));
            }

            if (!options.VoucherDateRange.InRange(voucherDate, true))
            {
                // When the attempts run out, the range start is used instead.
                voucherDate = options.VoucherDateRange.Item1;
            }

            return voucherDate;
        }

        /// <summary>
        /// Builds numberOfLines random lines priced for the creditor's country, and returns null
        /// rather than an empty array for zero lines. For each line it draws a unit price of 1 to
        /// 255, a quantity of 1 to 4 and an optional discount, then computes net, VAT and a rounded
        /// gross amount before the optional project, department and product category.
        /// </summary>
        private static InvoiceLine[] GenerateLines([NotNull] TestDataGeneratorOptions options,
            int numberOfLines, DateTime voucherDate, string creditorCountryCode,
            string departmentCode)
        {
            // Cost is half the net amount, multiplied again by the quantity.
            const int unitPriceToTotalPriceDivisor = 2;

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (numberOfLines == 0)
            {
                return null;
            }

            var rnd = options.RandomGenerator;
            var invoiceLines = new List<InvoiceLine>();
            for (var l = 0; l < numberOfLines; l++)
            {
                var invoiceLine = new InvoiceLine
                {
                    NetUnitPrice = GetRandomByte(rnd),
                    Quantity = rnd.Next(1, 5),
                    Text = GetRandomText(rnd, 25)
                };

                decimal? discountAmount = null;
                // When a discount applies, 1 draw in 100 gives a percentage from 0 to 100 and the
                // rest give 1 to 9; GetNetDiscountAmount turns it into an amount, rounded to 2
                // decimals.
                if (GetRandomBoolWithProbability(rnd, options.LineWithDiscountProbability))
                {
                    //Give a chance to get a big discount value
                    var percent = rnd.Next(0, 100) == 1 ? rnd.Next(0, 101) : rnd.Next(1, 10);
                    invoiceLine.DiscountPercentage = percent;
                    discountAmount = Rounding(invoiceLine.GetNetDiscountAmount(true) ?? 0m);
                }

                // ReSharper disable once PossibleInvalidOperationException
                var netLineAmount = invoiceLine.NetUnitPrice.GetValueOrDefault() *
                                    invoiceLine.Quantity.GetValueOrDefault(1m) - discountAmount.GetValueOrDefault();
                // Net is the unit price times the quantity, less the discount: a price of 40 and a
                // quantity of 3 without discount give 120.
                invoiceLine.NetAmount = netLineAmount;
                
                // Next(1, 100) yields 1 to 99, so 7 draws in 99 take the VAT class of a random
                // account and the rest use Normal.
                var vatClass = (rnd.Next(1, 100) < 8 ? options.Accounts.GetRandom().VatClass : Library.VatClass.Normal);
                // Lines netting under 10 get a zero rate; otherwise the rate comes from the class,
                // date and country as a fraction, hence the multiplication by 100 for the
                // percentage.
                var vatRate = netLineAmount < 10m ? 0m : VatRateMapping.GetVatRate(vatClass, voucherDate, creditorCountryCode);
                invoiceLine.VatPercentage = vatRate * 100m;
                // VAT stays unrounded and only the gross Amount is rounded: at a rate of 0.25 the
                // 120 net line gets VAT 30 and Amount 150.
                var vatAmount = netLineAmount * vatRate;
                invoiceLine.VatAmount = vatAmount;
                var totalLineAmount = netLineAmount + vatAmount;

                invoiceLine.Amount = Rounding(totalLineAmount);
                // DefaultUnitPrice is the gross amount per unit, 150 / 3 = 50 for that line, and
                // TotalCostPrice is 120 / 2 * 3 = 180.
                invoiceLine.DefaultUnitPrice = invoiceLine.Amount / invoiceLine.Quantity;
                invoiceLine.TotalCostPrice = invoiceLine.NetAmount / unitPriceToTotalPriceDivisor * invoiceLine.Quantity;

                invoiceLine.ProductNumber = GetRandomByte(rnd).ToString(CultureInfo.InvariantCulture);
                // SourceEntryId is the line's index within this voucher, starting at 0.
                invoiceLine.SourceEntryId = l.ToInvariantCultureString();

                invoiceLine.UnitCode = options.UnitCodes.GetRandom();
                // Set project, department and product category by their probabilities:
                if (GetRandomBoolWithProbability(rnd, options.LineWithProjectProbability))
                {
                    // Adding a char to the byte's string concatenates them into codes such as K17;
                    // the product category below is formed the same way.
                    var projectCode = GetRandomChar(rnd) + GetRandomByte(rnd).ToString();
                    invoiceLine.Project = Translations.Project.AppendWord(projectCode);
                    invoiceLine.ProjectCode = projectCode;
                }

                if (GetRandomBoolWithProbability(rnd, options.LineWithDepartmentProbability))
                {
                    // Lines reuse the voucher's department code rather than drawing a new one, so
                    // the department range advances once per voucher.
                    invoiceLine.Department = Translations.Department.AppendWord(departmentCode);
                    invoiceLine.DepartmentCode = departmentCode;
                }

                if (GetRandomBoolWithProbability(rnd, options.LineWithProductCategoryProbability))
                {
                    var productCategory = GetRandomChar(rnd) + GetRandomByte(rnd).ToString();
                    invoiceLine.ProductCategoryNumber = productCategory;
                    invoiceLine.ProductCategoryName = Translations.ProductCategory.AppendWord(productCategory);
                }

                // Only lines with unit code stk receive the fixed supplier product number.
                if (invoiceLine.UnitCode == "stk")
                {
                    invoiceLine.SupplierProductNumber = "978-3-16-148410-0";
                }

                invoiceLine.InvoiceLineType = InvoiceLineType.Normal;
                // The notes text is 1 to 255 characters long, which stays within the length of the
                // lorem text that GetRandomText can slice.
                invoiceLine.Properties = invoiceLine.Properties.AddOrCreate("Line.Notes",
                    "Notes: " + GetRandomText(rnd, GetRandomByte(rnd)));

                invoiceLines.Add(invoiceLine);
            }

            return invoiceLines.ToArray();
        }

        /// <summary>
        /// Produces one debit and one credit transaction per line, in line order, or null when the
        /// voucher has no lines. Each line's VAT class is inferred back from its net and VAT
        /// amounts, the date and the creditor's country, and that class decides the tax code and
        /// which account is credited.
        /// </summary>
        private static LedgerTransaction[] GenerateLedgerTransactions(TestDataGeneratorOptions options, IVoucher v,
            Random rnd)
        {
            if (v.Lines.IsNullOrEmpty())
            {
                return null;
            }

            var transactions = new List<LedgerTransaction>();

            foreach (var line in v.Lines)
            {
                Library.VatClass vatClass;
                // Any failure in the lookup, including a missing creditor country code, is
                // rethrown wrapped in TestDataGeneratorException.
                try
                {
                    vatClass = VatRateMapping.GetVatRate(
                        line.NetAmount.GetValueOrDefault(),
                        line.VatAmount.GetValueOrDefault(),
                        v.Date,
                        options.Creditor?.Address?.CountryCode ?? throw new Exception("Failed to get creditor country code")
                        ).ToVatClass();
                }
                catch (Exception e)
                {
                    throw new TestDataGeneratorException(e);
                }

                // The debit leg posts the absolute line amount with the debtor's number as its
                // account; a debtor number that IfNotNullOrZero rejects throws
                // NotSupportedException.
                var ledgerDebitAccount = new LedgerTransaction
                {
                    AccountNumber = v.Debtor?.Number?.IfNotNullOrZero() ?? throw new NotSupportedException("Debtor.Number was 0. This is not supported."),
                    Debit = Math.Abs(line.Amount.GetValueOrDefault()),
                    VoucherNumber = v.NumberFormatted,
                    Currency = v.Currency,
                    Date = v.Date,
                    Kid = v.Kid,
                    InvoiceNumber = v.InvoiceNumber,
                    CreditInvoiceNumber = v.CreditInvoiceNumber,
                    LedgerType = LedgerType.Debit,
                    Debtor = v.Debtor.AsDebtor(),
                    Text = GetRandomText(rnd, 20),
                    TaxCode = SaftStandarizedVatCodes.VatCodeFromVatClass(vatClass).ToInvariantCultureString()
                };

                transactions.Add(ledgerDebitAccount);

                // Exempt, Low, Medium and High form one group, so a line in any of them may credit
                // an account of any of the four; other classes, such as Normal, need an exact
                // match.
                var matchingVatAccounts = options.Accounts
                    .Where(cm => vatClass == Library.VatClass.Exempt || vatClass == Library.VatClass.Low ||
                                 vatClass == Library.VatClass.Medium || vatClass == Library.VatClass.High
                        ? cm.VatClass == Library.VatClass.Exempt || cm.VatClass == Library.VatClass.Low || cm.VatClass == Library.VatClass.Medium || cm.VatClass == Library.VatClass.High
                        : cm.VatClass == vatClass
                    ).ToReadOnlyCollection().GetValueOrDefault();

                // Without a candidate account no credit leg can be built, so generation stops
                // here.
                if (!matchingVatAccounts.Any())
                {
                    throw new Exception($"There is no matching account for VAT class {vatClass}");
                }

                // The credit account is picked at random among the candidates, and a number that
                // IfNotNullOrZero rejects throws.
                var creditAccountNumber =
                    matchingVatAccounts.GetRandom().AccountNumber.ToInvariantCultureString().IfNotNullOrZero()
                    ?? throw new NotSupportedException("Failed to get account number");
                // Credit equals the debtor leg's amount, so each line yields one balanced pair.
                var ledgerCreditAccount = new LedgerTransaction
                {
                    AccountNumber = creditAccountNumber,
                    Credit = Math.Abs(line.Amount.GetValueOrDefault()),
                    VatClass = vatClass,
                    VoucherNumber = v.NumberFormatted,
                    Currency = v.Currency,
                    Date = v.Date,
                    Kid = v.Kid,
                    InvoiceNumber = v.InvoiceNumber,
                    CreditInvoiceNumber = v.CreditInvoiceNumber,
                    LedgerType = LedgerType.Credit,
                    Text = GetRandomText(rnd, 25),
                    TaxCode = SaftStandarizedVatCodes.VatCodeFromVatClass(vatClass).ToInvariantCultureString()
                };

                transactions.Add(ledgerCreditAccount);
            }

            return transactions.ToArray();
        }

        /// <summary>
        /// Generates a unpaid invoice 'faktura'
        /// </summary>
        /// <param name="options">Options for the generator</param>
        /// <param name="ordersForInvoicing">Orders to merge lines from into invoice</param>
        /// <returns>Generated information about the unpaid invoice</returns>
        // ReSharper disable once ParameterHidesMember
        public static IVoucher GenerateInvoice(TestDataGeneratorOptions options = default,
            IReadOnlyCollection<IVoucher> ordersForInvoicing = default)
        {
            if (options == null)
            {
                options = new TestDataGeneratorOptions();
            }

            // Storing the creditor back on the options keeps it for later calls and gives
            // GenerateVoucher the creditor country code it requires.
            options.Creditor ??= GenerateCreditor(options);

            ordersForInvoicing ??= Array.Empty<IVoucher>();
            // Only orders may be merged; a single voucher of another type rejects the whole call.
            if (ordersForInvoicing.Any(o => o.VoucherType != VoucherType.Order))
            {
                throw new Exception("Only orders can be provided for invoicing.");
            }

            var invoice = GenerateVoucher(options, ordersForInvoicing);
            // The type is set after generation and copied onto every ledger transaction so that
            // voucher and legs agree.
            invoice.VoucherType = VoucherType.Invoice;
            foreach (var ledger in invoice.LedgerTransactions ?? Array.Empty<LedgerTransaction>())
            {
                ledger.VoucherType = invoice.VoucherType;
            }

            invoice.InvoiceNumber = invoice.NumberFormatted;
            // OrderNumber is recorded only for exactly one order; with several, each line's
            // OrderNumber property is the only link.
            if (ordersForInvoicing.Count == 1)
            {
                invoice.OrderNumber = ordersForInvoicing.Single().NumberFormatted;
            }

            return invoice;
        }
        
        /// <summary>
        /// Mirrors a given voucher: a clone gets a new number, refers back to the original number
        /// and has its amounts, line quantities and ledger sides reversed. An invoice of 500 thus
        /// becomes a credit note of -500 whose debit leg of 500 is now a credit of 500.
        /// </summary>
        public static IVoucher GenerateCreditNote([NotNull] TestDataGeneratorOptions options, [NotNull]IVoucher voucher)
        {
            const int negative = -1;
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (voucher == null)
            {
                throw new ArgumentNullException(nameof(voucher));
            }

            var creditNote = voucher.AsVoucherClone(false);
            var rnd = options.RandomGenerator;
            // Both references are read from the clone before its number is replaced, so they hold
            // the original voucher's number.
            creditNote.InvoiceNumber = creditNote.NumberFormatted;
            creditNote.CreditInvoiceNumber = creditNote.NumberFormatted;
            // Any non-null NumberFormatted option is used as given; otherwise a random number or
            // the next CreditInvoiceNumberRange value is used.
            creditNote.NumberFormatted = options.NumberFormatted ?? (options.CreditInvoiceNumberRange == null
                ? GetRandomLong(rnd).ToInvariantCultureString()
                : GetNextInRange(options.CreditInvoiceNumberRange, r => options.CreditInvoiceNumberRange = r)
                    .ToInvariantCultureString(options.CreditInvoiceNumberRange?.NumberFormat));
            // The KID is cleared rather than regenerated.
            creditNote.Kid = null;
            creditNote.Amount *= -1;
            creditNote.NetAmount *= negative;
            creditNote.VatAmount *= negative;
            creditNote.Rounding *= negative;
            creditNote.Remainder *= negative;
            // Lines keep their unit prices, and only the quantity and the three amounts change
            // sign; ToArray runs the lambda at once on the line objects held by the clone.
            creditNote.Lines = creditNote.Lines?.Select(l =>
            {
                l.Quantity *= negative;
                l.Amount *= negative;
                l.NetAmount *= negative;
                l.VatAmount *= negative;
                return l;
            }).ToArray();
            // Swapping Credit and Debit reverses each leg; this runs after the new number is
            // assigned, so every leg carries that number.
            creditNote.LedgerTransactions = creditNote.LedgerTransactions?.Select(l =>
            {
                (l.Credit, l.Debit) = (l.Debit, l.Credit);
                l.VoucherNumber = creditNote.NumberFormatted;
                l.InvoiceNumber = creditNote.InvoiceNumber;
                l.CreditInvoiceNumber = creditNote.CreditInvoiceNumber;
                l.VoucherType = VoucherType.CreditNote;

                return l;
            }).ToArray();
            creditNote.VoucherType = VoucherType.CreditNote;

            if (options.GeneratePrintedInvoice)
            {
                // The same callback rules as in GenerateVoucher apply, here to the credit note.
                creditNote.PrintedInvoice = options.GeneratePrintedInvoiceFunc?.Invoke(creditNote) ??
                                         throw new NullReferenceException(
                                             $"{nameof(options.GeneratePrintedInvoiceFunc)} must be specified in {nameof(TestDataGenerator)} options.");
            }

            if (options.GenerateAttachments &&
                options.GenerateAttachmentsMaxAttachments > 0)
            {
                creditNote.Attachments = options.GenerateAttachmentsFunc?.Invoke((creditNote,
                                             options.GenerateAttachmentsMaxAttachments))
                                         ?? throw new NullReferenceException(
                                             $"{nameof(options.GenerateAttachmentsFunc)} must be specified in {nameof(TestDataGenerator)} options.");
            }

            return creditNote;
        }

        /// <summary>
        /// Generates a payment to a unpaid invoice, generated by GenerateUnpaidInvoice
        /// </summary>
        /// <param name="options">options</param>
        /// <param name="voucher">voucher to create a payment entry for</param>
        /// <returns>Generated information about the payment</returns>
        public static IVoucher GeneratePayment([NotNull]TestDataGeneratorOptions options, [NotNull]IVoucher voucher)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (voucher == null)
            {
                throw new ArgumentNullException(nameof(voucher));
            }

            // A payment starts as a clone of the voucher: Amount is negated and net, VAT,
            // rounding, lines and the credit reference are cleared, so 500 owed becomes a payment
            // of -500.
            var payment = voucher.AsVoucherClone(false);
            var rnd = options.RandomGenerator;
            // Any non-null NumberFormatted option is used as given; otherwise a random number or
            // the next PaymentNumberRange value is used.
            payment.NumberFormatted = options.NumberFormatted ?? (options.PaymentNumberRange == null
                ? GetRandomLong(rnd).ToInvariantCultureString()
                : GetNextInRange(options.PaymentNumberRange, r => options.PaymentNumberRange = r)
                    .ToInvariantCultureString(options.PaymentNumberRange?.NumberFormat));
            payment.InvoiceNumber = voucher.InvoiceNumber;
            payment.Amount *= -1;
            payment.NetAmount = null;
            payment.VatAmount = null;
            payment.Rounding = null;
            payment.Lines = null;
            payment.CreditInvoiceNumber = null;

            payment.LedgerTransactions = payment.LedgerTransactions?.Select(l =>
            {
                // Each leg is given its own amount through SetContraAmount, then renumbered and
                // retyped as a payment.
                l.SetContraAmount(l.GetAmount());
                l.VoucherNumber = payment.NumberFormatted;
                l.InvoiceNumber = payment.InvoiceNumber;
                l.VoucherType = VoucherType.Payment;

                return l;
            }).ToArray();
            // Remainder is set to zero on every payment, whatever the source voucher's remainder
            // was.
            payment.Remainder = 0;
            payment.VoucherType = VoucherType.Payment;

            if (options.GeneratePrintedInvoice)
            {
                payment.PrintedInvoice = options.GeneratePrintedInvoiceFunc?.Invoke(payment) ??
                                            throw new NullReferenceException(
                                                $"{nameof(options.GeneratePrintedInvoiceFunc)} must be specified in {nameof(TestDataGenerator)} options.");
            }

            if (options.GenerateAttachments &&
                options.GenerateAttachmentsMaxAttachments > 0)
            {
                payment.Attachments = options.GenerateAttachmentsFunc?.Invoke((payment,
                                                options.GenerateAttachmentsMaxAttachments))
                                            ?? throw new NullReferenceException(
                                                $"{nameof(options.GenerateAttachmentsFunc)} must be specified in {nameof(TestDataGenerator)} options.");
            }

            return payment;
        }

        /// <summary>
        /// Generates an order, 'ordre', with lines, debtor and creditor
        /// </summary>
        /// <param name="options">Voucher generator options</param>
        public static IVoucher GenerateOrder(TestDataGeneratorOptions options = default)
        {
            if (options == null)
            {
                options = new TestDataGeneratorOptions();
            }

            // An order is a full invoice reworked, so it consumes the number ranges and the
            // creditor on the options just as an invoice does; it then gets an order number, loses
            // its ledger transactions and order reference, and becomes an Order.
            var v = GenerateInvoice(options).AsVoucher();
            if (v == null)
            {
                throw new NoNullAllowedException(nameof(v));
            }

            // A non-blank OrderNumber option takes precedence; otherwise a random number or the
            // next OrderNumberRange value is used.
            v.NumberFormatted = options.OrderNumber.IfNotNullOrWhiteSpace() ?? (options.OrderNumberRange == null
                                    ? GetRandomLong(options.RandomGenerator).ToInvariantCultureString()
                                    : GetNextInRange(options.OrderNumberRange, r => options.OrderNumberRange = r)
                                        .ToInvariantCultureString(options.OrderNumberRange?.NumberFormat));

            v.LedgerTransactions = null;
            v.OrderNumber = null;
            v.VoucherType = VoucherType.Order;

            return v;
        }

        /// <summary>
        /// Generates a unpaid invoice 'faktura'
        /// </summary>
        /// <param name="options">Voucher generator options</param>
        public static IVoucher GenerateUnpaidInvoice(TestDataGeneratorOptions options = default)
        {
            if (options == null)
            {
                options = new TestDataGeneratorOptions();
            }

            var generatedInvoice = GenerateInvoice(options).AsVoucher();
            var rnd = options.RandomGenerator;
            var remainder = generatedInvoice.Amount;

            generatedInvoice.InvoiceNumber = generatedInvoice.NumberFormatted;

            if (GetRandomBoolWithProbability(rnd, options.RemainderPartlyPaymentProbability))
            {
                // With the configured chance, up to about two thirds of the amount is marked as
                // paid: Amount 600 gives Next(0, 400) and leaves a remainder of 201 to 600. The
                // cast truncates any fraction.
                remainder -= rnd.Next(0, (int)(generatedInvoice.Amount - generatedInvoice.Amount / 3));
            }

            generatedInvoice.Remainder = remainder;
            return generatedInvoice;
        }

        public static IDebtor GenerateDebtor(TestDataGeneratorOptions options = default)
        {
            if (options == null)
            {
                options = new TestDataGeneratorOptions();
            }

            var rnd = options.RandomGenerator;
            // The country is drawn before the postbox choice here, the reverse of
            // GenerateCreditor, so the two use a seeded generator's draws in a different order.
            var countryCode = options.CountryCodes.GetRandom(rnd);
            var usePostBox = GetRandomBoolWithProbability(rnd, options.AddressGenerationPostboxProbability);

            // Any non-null DebtorNumber option is used as is; otherwise a random number or the
            // next DebtorNumberRange value, formatted without the range's NumberFormat. Name and
            // organisation number fall back to a random word and the lookup by country.
            return new Debtor
            {
                Number = options.DebtorNumber ?? (options.DebtorNumberRange == null
                    ? GetRandomLong(rnd).ToInvariantCultureString()
                    : GetNextInRange(options.DebtorNumberRange, r => options.DebtorNumberRange = r)
                        .ToInvariantCultureString()),
                Address = GenerateAddress(rnd, countryCode, usePostBox),
                OrganisationNumber = options.OrganisationNumber.IsNotNullOrEmpty() ? options.OrganisationNumber : GetOrganisationNumberByCountryCode(countryCode),
                Email = "post@testfirma.example",
                Name = SplitItsum.GetRandom(rnd) + " AS",
                CellPhone = GetPhoneNumberByCountryCode(countryCode),
                Title = options.Titles.GetRandom(rnd)
            };
        }

        public static Address GenerateAddress([NotNull]Random rnd, [NotNull]string countryCode, bool usePostBox)
        {
            // length runs from 11 to 265; the street is a random uppercase letter, then the last
            // 10 characters of text that long, lowercased and without spaces, then gata and a
            // number.
            var length = 10 + GetRandomByte(rnd);
            // A postbox address fills only Address2 and a street address only Address1. The zip
            // candidate, 4000 to 4998, comes from a new Random rather than rnd, so a seeded
            // generator does not reproduce it; only NO and DK use it.
            return new Address
            {
                Address1 = usePostBox ? null : GetRandomChar(rnd, true, false, false) +
                    GetRandomText(rnd, length).Substring(length - 10, 10).ToLowerInvariant().Replace(" ", "") + "gata " + GetRandomByte(rnd),
                Address2 = usePostBox ? Translations.PostalBoxX.FormatString(GetRandomByte(rnd)) : null,
                City = SplitItsum.GetRandom(rnd),
                ZipCode = GetZipCodeByCountryCode(countryCode, new Random().Next(4000, 4999).ToInvariantCultureString()),
                CountryCode = countryCode,
                Country = CountryCodes.TryGetCountryName(countryCode)
            };
        }
        public static ICreditor GenerateCreditor(TestDataGeneratorOptions options = default)
        {
            if (options == null)
            {
                options = new TestDataGeneratorOptions();
            }

            var rnd = options.RandomGenerator;
            var usePostBox = GetRandomBoolWithProbability(rnd, options.AddressGenerationPostboxProbability);
            var countryCode = options.CountryCodes.GetRandom(rnd);
            // A non-blank CreditorNumber option takes precedence, else a random number or the next
            // CreditorNumberRange value. The bank details are fixed values, and the default
            // currency is drawn from options.Currencies.
            return new Creditor
            {
                Number = options.CreditorNumber.IfNotNullOrWhiteSpace() ?? (options.CreditorNumberRange == null
                    ? GetRandomLong(rnd).ToInvariantCultureString()
                    : GetNextInRange(options.CreditorNumberRange, r => options.CreditorNumberRange = r)
                        .ToInvariantCultureString()),
                Address = GenerateAddress(rnd, countryCode, usePostBox),
                OrganisationNumber = options.OrganisationNumber.IsNotNullOrEmpty() ? options.OrganisationNumber : GetOrganisationNumberByCountryCode(countryCode),
                Email = "post@testfirma.example",
                Name = SplitItsum.GetRandom(rnd) + " AS",
                Phone = GetPhoneNumberByCountryCode(countryCode),
                BillingEmail = "post@testfirma.example",
                BankAccount = new BankAccount
                {
                    Iban = "DE11520513735120710131",
                    Bic = "HELADEF1BOR",
                    AccountNumber = "5120710131",
                    Owner = "Klarna Sandbox"
                },
                DefaultCurrencyCode = options.Currencies.GetRandom(rnd),
            };
        }

        /// <summary>
        /// Builds an interest-and-fee note for an invoice, dated one month after the invoice date,
        /// with a debit on the debtor's account and an equal credit on FeeAccountNumber.
        /// </summary>
        public static IVoucher GenerateInterestNote([NotNull]IVoucher fromVoucher, TestDataGeneratorOptions options = default)
        {
            if (fromVoucher == null)
            {
                throw new ArgumentNullException(nameof(fromVoucher));
            }

            if (fromVoucher.Debtor == null)
            {
                throw new ArgumentNullException(nameof(fromVoucher.Debtor));
            }

            if (fromVoucher.VoucherType != VoucherType.Invoice)
            {
                throw new NotSupportedException(
                    $"Only invoices are supported at the moment for generating {nameof(VoucherType.InterestNote)}s. Got: {fromVoucher.GetName()}");
            }

            if (options == null)
            {
                options = new TestDataGeneratorOptions();
            }

            // FeeAccountNumber must be set; a blank value throws before anything is drawn.
            if (options.FeeAccountNumber.IsNullOrWhiteSpace())
            {
                throw new NullReferenceException(nameof(options.FeeAccountNumber));
            }

            var rnd = options.RandomGenerator;
            var departmentNumber = fromVoucher.DepartmentCode;
            // This date is used both as the note's date and as the date of each leg.
            var voucherDueDate = fromVoucher.Date.AddMonths(1);

            #region assemble voucher

            // A non-blank NumberFormatted option, else a random number, else the next
            // InterestNoteNumberRange value without its NumberFormat.
            var v = new Voucher
            {
                NumberFormatted = options.NumberFormatted.IfNotNullOrWhiteSpace() ?? (options.InterestNoteNumberRange == null
                    ? GetRandomLong(rnd).ToInvariantCultureString()
                    : GetNextInRange(options.InterestNoteNumberRange, r => options.InterestNoteNumberRange = r)
                        .ToInvariantCultureString()),
                VoucherType = VoucherType.InterestNote,
                InvoiceNumber = fromVoucher.NumberFormatted,
                Date = voucherDueDate,
                Text = Translations.InterestsAndFeeInvoiceX.FormatString(fromVoucher.NumberFormatted),
                DepartmentCode = departmentNumber,
                Department = Translations.Department + " " + departmentNumber
            };

            #region ledger transactions
            // Both legs use the source invoice's number as VoucherNumber and InvoiceNumber, not
            // the note's own number.
            v.LedgerTransactions = new[]
            {
                new LedgerTransaction
                {
                    // Each leg carries 9.5 percent of the invoice amount plus 70: an invoice of
                    // 1000 gives 1000 / 100 * 9.5 + 70 = 165.
                    VoucherNumber = fromVoucher.NumberFormatted,
                    Debtor = fromVoucher.Debtor.AsDebtor(),
                    InvoiceNumber = fromVoucher.NumberFormatted,
                    AccountNumber = fromVoucher.Debtor.Number?.IfNotNullOrZero() ?? throw new NotSupportedException(nameof(fromVoucher.Debtor) + $" was null on {fromVoucher}"),
                    Text = Translations.InterestsAndFeeInvoiceX.FormatString(fromVoucher.NumberFormatted),
                    Debit = (fromVoucher.Amount / 100) * 9.5M + 70M,
                    LedgerType = LedgerType.Debit,
                    AmountClass = AmountClass.InterestsAndFee,
                    Currency = fromVoucher.Currency,
                    Date = voucherDueDate,
                    // ReSharper disable once AssignNullToNotNullAttribute
                    DepartmentCode = fromVoucher.DepartmentCode,
                    VoucherType = VoucherType.InterestNote,
                    VoucherTypeCode = "6"
                },
                new LedgerTransaction
                {
                    VoucherNumber = fromVoucher.NumberFormatted,
                    Debtor = fromVoucher.Debtor.AsDebtor(),
                    InvoiceNumber = fromVoucher.NumberFormatted,
                    AccountNumber = options.FeeAccountNumber.IfNotNullOrZero() ?? throw new NotSupportedException("FeeAccountNumber was 0. This is not supported."),
                    Text = Translations.InterestsAndFeeInvoiceX.FormatString(fromVoucher.NumberFormatted),
                    Credit = (fromVoucher.Amount / 100) * 9.5M + 70M,
                    LedgerType = LedgerType.Credit,
                    AmountClass = AmountClass.InterestsAndFee,
                    Currency = fromVoucher.Currency,
                    Date = voucherDueDate,
                    // ReSharper disable once AssignNullToNotNullAttribute
                    DepartmentCode = fromVoucher.DepartmentCode,
                    VoucherType = VoucherType.InterestNote,
                    VatClass = Library.VatClass.Exempt,
                    VoucherTypeCode = "6"
                }
            };

            #endregion
            #endregion

            return v;
        }

        public static IVoucher GetInvoice([MaybeNull]TestDataGeneratorOptions options = default)
        {
            // Without a generator the net amount is 100; otherwise it lies between 10 and 99999.
            var amount = options?.RandomGenerator?.Next(10, 100000) ?? 100;
            var voucherDate = GetVoucherDate(options, options?.RandomGenerator);
            var voucherDueDate = voucherDate.AddDays(14);
            // Debtor builds a new instance on each access and the clone is changed further here,
            // so these edits never reach later calls.
            var debtor = Debtor.AsDebtorClone();
            if (options?.DebtorNumber.IsNotNullOrEmpty() == true)
            {
                debtor.Number = options.DebtorNumber;
            }

            // The country comes from the first configured country code, else the sample debtor's
            // code, else NO.
            var debtorCountryCode = options?.CountryCodes?.First() ?? Debtor.Address.CountryCode ?? "NO";
            debtor.Address.CountryCode = debtorCountryCode;
            var vatRate = VatRateMapping.GetVatRate(VatRate.High, voucherDate, debtorCountryCode);
            var vat = amount * vatRate;
            // The total is rounded to whole units and Rounding holds the rest: an amount of 101 at
            // a rate of 0.25 gives VAT 25.25, total 126 and Rounding -0.25.
            var total = Rounding(amount + vat, 0);
            // Without options the number is 1; otherwise any non-null NumberFormatted option, else
            // a random number, which needs a generator, else the next InvoiceNumberRange value.
            var numberFormatted = options == null
                ? "1"
                : options.NumberFormatted ?? (options.InvoiceNumberRange == null
                    ? GetRandomLong(options.RandomGenerator ?? throw new Exception("RandomGenerator was null")).ToInvariantCultureString()
                    : GetNextInRange(options.InvoiceNumberRange, r => options.InvoiceNumberRange = r)
                        .ToInvariantCultureString(options.InvoiceNumberRange?.NumberFormat));

            // DebtorReference is the reversed lorem text, at most 1024 characters. The three lines
            // are a text-only line, an empty line and the one priced line that carries the
            // amounts.
            var v = new Voucher
            {
                Amount = total,
                NetAmount = amount,
                VatAmount = vat,
                Rounding = total - amount - vat,
                Currency = "NOK",
                Date = voucherDate,
                DateDue = voucherDueDate,
                Debtor = debtor,
                DebtorReference = string.Concat(LoremIpsum.Reverse().Take(1024)),
                Department = "Avd. Sandnes",
                NumberFormatted = numberFormatted,
                Text = "Testfaktura",
                CashInvoice = false,
                DeliveryAddress = Address,
                DeliveryDate = voucherDate,
                DepartmentCode = "1",
                LanguageCode = "NO",
                Kid = Kid.GenerateStandardKid("{I:8}{M10}", null, numberFormatted, null),
                ProjectName = "Testprosjekt",
                ProjectCode = "1",
                SalesPerson = "114",
                VoucherType = VoucherType.Invoice,
                Lines = new[]
                {
                    GetTextLine(),
                    new InvoiceLine(),
                    GetInvoiceLine(options, amount, vatRate)
                }
            };
            // The ledger pair posts the rounded total with VAT class Normal.
            v.LedgerTransactions = GetLedgerTransactions(options, v, Library.VatClass.Normal);
            return v;
        }

        public static LedgerTransaction[] GetLedgerTransactions(
            [MaybeNull] TestDataGeneratorOptions options,
            IVoucher invoice, Library.VatClass vatClass)
        {
            // Returns a balanced pair for the voucher's full Amount: a debit on the debtor's
            // number and a credit on the first options account of vatClass, or on 3000 when
            // options are missing or no account matches.
            return new[]
            {
                new LedgerTransaction
                {
                    Debtor = invoice.Debtor.AsDebtor(),
                    AccountNumber = invoice.Debtor?.Number?.IfNotNullOrZero() ?? throw new NotSupportedException("Number was 0. This is not supported."),
                    VoucherType = VoucherType.Invoice,
                    VoucherNumber = invoice.NumberFormatted,
                    InvoiceNumber = invoice.InvoiceNumber,
                    Currency = invoice.Currency,
                    Date = invoice.Date,
                    DateDue = invoice.DateDue,
                    Debit = invoice.Amount,
                    LedgerType = LedgerType.Debit,
                    AmountClass = AmountClass.InterestsAndFee,
                    Text = invoice.GetName(),
                    VoucherTypeCode = "1"
                },
                new LedgerTransaction
                {
                    AccountNumber = (options?.Accounts.Any(a => a.VatClass == vatClass) ?? false
                            ? options.Accounts.First(a => a.VatClass == vatClass).AccountNumber
                                .ToInvariantCultureString()
                            : "3000"),
                    VoucherType = VoucherType.Invoice,
                    VoucherNumber = invoice.NumberFormatted,
                    InvoiceNumber = invoice.InvoiceNumber,
                    Currency = invoice.Currency,
                    Date = invoice.Date,
                    DateDue = invoice.DateDue,
                    Credit = invoice.Amount,
                    LedgerType = LedgerType.Credit,
                    AmountClass = AmountClass.InterestsAndFee,
                    Text = invoice.GetName(),
                    VatClass = vatClass,
                    VoucherTypeCode = "1"
                }
            };
        }

        /// <summary>
        /// Each access builds a new fixed pair of 100 debit and 100 credit dated today, with the
        /// sample debtor's number as the debit account.
        /// </summary>
        public static LedgerTransaction[] LedgerTransactions =>
            new[]
            {
                new LedgerTransaction
                {
                    Debtor = Debtor,
                    AccountNumber = Debtor.Number.IfNotNullOrZero() ?? throw new NotSupportedException("Number was 0. This is not supported."),
                    VoucherType = VoucherType.Invoice,
                    VoucherNumber = "1",
                    Currency = "NOK",
                    Date = DateTime.Today,
                    DateDue = DateTime.Today.AddDays(14),
                    Debit = 100,
                    LedgerType = LedgerType.Debit,
                    AmountClass = AmountClass.InterestsAndFee,
                    Text = "Faktura 1",
                    VoucherTypeCode = "1"
                },
                new LedgerTransaction()
                {
                    AccountNumber = "3000",
                    VoucherType = VoucherType.Invoice,
                    VoucherNumber = "1",
                    Currency = "NOK",
                    Date = DateTime.Today,
                    DateDue = DateTime.Today.AddDays(14),
                    Credit = 100,
                    LedgerType =  LedgerType.Credit,
                    AmountClass = AmountClass.InterestsAndFee,
                    Text = "Faktura 1",
                    VatClass = Library.VatClass.Normal,
                    VoucherTypeCode = "1"
                }
            };

        /// <summary>
        /// Each access creates a new sample debtor, so callers may change it freely; the VAT number
        /// is added as a property rather than a field.
        /// </summary>
        public static Debtor Debtor =>
            new Debtor
            {
                Address = Address,
                Email = "post@testfirma.example",
                Name = "Ola Nordmann ANS",
                Number = "113",
                Phone = "12345678",
                CellPhone = "87654321",
                OrganisationNumber = "998166845",
                ContactPersons = ImmutableList.ToImmutableList<ContactPerson>(new System.Collections.Generic.List<ContactPerson>()),
                PrivatePhone = "12344321"
            }.AddToProperties("Debtor.VatNumber", "NO998166845MVA");

        /// <summary>
        /// Each access returns a new fixed sample address; both Debtor and GetInvoice use it.
        /// </summary>
        public static Address Address =>
            new Address
            {
                Address1 = "Testeveien 1",
                City = "Testestad",
                Country = "Norge",
                CountryCode = "NO",
                ZipCode = "1000",
                Name = "Testfirma"
            };

        public static InvoiceLine GetInvoiceLine(
            [MaybeNull] TestDataGeneratorOptions options,
            decimal netAmount, decimal vatRate)
        {
            // Gross is net plus net times vatRate, with no rounding.
            var vat = netAmount * vatRate;
            // With a generator the quantity is an even number from 2 to 10; without one it is 1,
            // or -1 for a negative net. Net 100 with quantity 4 gives a unit price of 25.
            var quantity = 
                options?.RandomGenerator?.Next(1, 6) * 2 ??
                (netAmount < 0
                    ? -1
                    : 1);
            return new InvoiceLine
            {
                Text = "Epleplakat",
                Amount = netAmount + vat,
                NetAmount = netAmount,
                NetUnitPrice = netAmount / quantity,
                VatAmount = vat,
                VatPercentage = vatRate * 100,
                DiscountPercentage = default(decimal),
                ProductNumber = "1",
                Quantity = quantity,
                Project = "Testprosjekt",
                ProjectCode = "1",
                Department = "Hoved",
                DepartmentCode = "1",
                SalesAccount = "3000",
                InvoiceLineType = InvoiceLineType.Normal,
                ProductCategoryName = "Varer",
                ProductCategoryNumber = "100",
                SupplierProductNumber = "SKU102",
                UnitCode = "stk"
            };
        }

        public static InvoiceLine GetTextLine()
        {
            // A descriptive line with no quantity or amounts that shares the sample project,
            // department and sales account.
            return new InvoiceLine
            {
                Text = "This is some text",
                Project = "Testprosjekt",
                ProjectCode = "1",
                Department = "Hoved",
                DepartmentCode = "1",
                SalesAccount = "3000",
                InvoiceLineType = InvoiceLineType.Normal
            };
        }

        /// <summary>
        /// The lorem text split on spaces, punctuation included; random names and cities are picked
        /// from these words.
        /// </summary>
        private static ImmutableArray<string> SplitItsum { get; } = StringExtensions.Split(LoremIpsum, " ").ToImmutableArray();

    }
}
