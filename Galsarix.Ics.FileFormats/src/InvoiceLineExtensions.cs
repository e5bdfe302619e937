/*
 * Extension methods that derive invoice line figures, namely unit prices, discount amounts and
 * percentages, and totals, from whichever nullable fields a line has set. They also read named
 * entries from the line's Properties map and resolve a tax code or VAT class by matching the
 * line's sales account against ledger transactions. Typed values are stored into Properties as
 * strings. The derivations feed each other: GetGrossUnitPrice relies on TryGetDiscountPercentage
 * and GetNetUnitPrice, and TryGetDiscountPercentage delegates to GetDiscountPercentage. When a
 * value cannot be derived, the methods throw a plain Exception with a message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    public static class InvoiceLineExtensions
    {
        public static Boolean IsTextLine(this IInvoiceLine l, Boolean requireText = true)
        {
            // A null quantity counts as zero here. The unit price, the three amounts and the text
            // are checked through IsNullOrZero and IsNotNullOrWhiteSpace; text is required only
            // when requireText is set.
            var isTextLine = l.Quantity.GetValueOrDefault(0) == 0 && l.NetUnitPrice.IsNullOrZero() && l.NetAmount.IsNullOrZero() && l.VatAmount.IsNullOrZero() && l.Amount.IsNullOrZero() && (!requireText || l.Text.IsNotNullOrWhiteSpace());

            // This second test returns true whenever Quantity, NetAmount, VatAmount and Amount are
            // all null, whatever the text or unit price holds.
            return isTextLine || (l.Quantity == null && l.NetAmount == null && l.VatAmount == null && l.Amount == null);
        }

        public static Decimal NetAmount([NotNull] this IEnumerable<IInvoiceLine> lines)
        {
            if (lines == null)
            {
                throw new ArgumentNullException(nameof(lines));
            }

            // Missing net amounts add zero, and an empty sequence sums to 0; Amount and VatAmount
            // below follow the same pattern.
            return lines.Sum((IInvoiceLine l) => l.NetAmount ?? 0);
        }

        public static Decimal Amount([NotNull] this IEnumerable<IInvoiceLine> lines)
        {
            if (lines == null)
            {
                throw new ArgumentNullException(nameof(lines));
            }

            return lines.Sum((IInvoiceLine l) => l.Amount ?? 0);
        }

        public static Decimal VatAmount([NotNull] this IEnumerable<IInvoiceLine> lines)
        {
            if (lines == null)
            {
                throw new ArgumentNullException(nameof(lines));
            }

            return lines.Sum((IInvoiceLine l) => l.VatAmount ?? 0);
        }

        public static Decimal? GetNetDiscountAmount(this IInvoiceLine l, Boolean round = true)
        {
            Decimal? netDiscountAmount = null;

            // Route one grosses the net amount back up using the percentage. A percentage of 100
            // is excluded because the divisor 1 - 100/100 would be zero. Example: NetAmount 90 at
            // 10 percent gives 90 / 0.9 = 100, so the discount is 10.
            if (l.DiscountPercentage != null && l.DiscountPercentage != 0 && l.DiscountPercentage != 100 && l.NetAmount != null)
            {
#pragma warning disable 8629
                Decimal totalBeforeDiscount = (l.NetAmount ?? 0) / (1 - (l.DiscountPercentage ?? 0) / 100);
                if (round)
                {
                    totalBeforeDiscount = Math.Round(totalBeforeDiscount, 2, MidpointRounding.AwayFromZero);
                }

                netDiscountAmount = totalBeforeDiscount - (l.NetAmount ?? 0);
#pragma warning restore 8629
            }
            else if (l.NetUnitPrice != null && l.Quantity != null)
            {
#pragma warning disable 8629
                Decimal totalBeforeDiscount = (l.NetUnitPrice ?? 0) * (l.Quantity ?? 0);
                // This branch also handles a 100 percent discount and lines without NetAmount. A
                // set percentage is applied to price times quantity, so 50 * 2 at 100 percent
                // gives 100.
                if (l.DiscountPercentage != null && l.DiscountPercentage != 0)
                {
                    netDiscountAmount = (totalBeforeDiscount / 100) * (l.DiscountPercentage ?? 0);
                }
                else if (l.NetAmount != null && l.NetAmount != totalBeforeDiscount)
                {
                    if (round)
                    {
                        totalBeforeDiscount = Math.Round(totalBeforeDiscount, 2, MidpointRounding.AwayFromZero);
                    }

                    netDiscountAmount = totalBeforeDiscount - (l.NetAmount ?? 0);
                }
#pragma warning restore 8629
            }

            // Null means none of the routes applied, which is different from a computed discount
            // of 0.
            if (netDiscountAmount == null)
            {
                return null;
            }

            // The final rounding is to two decimals, with midpoints rounded away from zero, so
            // 2.345 becomes 2.35.
            if (round)
            {
                return Math.Round((Decimal) netDiscountAmount, 2, MidpointRounding.AwayFromZero);
            }

            return netDiscountAmount;
        }

        /// <summary>
        /// Determines if the <paramref name="l"/> has NetAmount, VatAmount or Amount set to a non-zero value. 
        /// </summary>
        /// <param name="l"></param>
        /// <returns></returns>
        public static Boolean HasAmounts(this IInvoiceLine l)
        {
            return l.NetAmount.IsNotNullOrZero() || l.VatAmount.IsNotNullOrZero() || l.Amount.IsNotNullOrZero();
        }

        /// <summary>
        /// Expresses a known discount as a percentage of the amount before discount, where that
        /// amount is Amount + totalDiscount. Example: Amount 80 and discount 20 give 20 / 100 * 100
        /// = 20.
        /// </summary>
        public static Decimal DiscountPercentage(this IInvoiceLine l, Decimal totalDiscount)
        {
            if (totalDiscount == 0)
            {
                return 0;
            }

            var grossBalance = (l.Amount ?? 0) + totalDiscount;
            // A zero gross, for example Amount -20 with a discount of 20, returns 0 rather than
            // dividing by zero.
            if (grossBalance == 0)
            {
                return 0;
            }

            return (totalDiscount / grossBalance) * 100;
        }

        public static Decimal? TryGetDiscountPercentage(this Decimal? netUnitPrice, Decimal? quantity, Decimal? netAmount)
        {
            // Returns null as soon as any of the three inputs is missing, instead of substituting
            // defaults.
            if (netUnitPrice != null && quantity != null && netAmount != null)
            {
                return GetDiscountPercentage(netUnitPrice.Value, quantity.Value, netAmount.Value);
            }

            return null;
        }

        public static Decimal GetDiscountPercentage(this Decimal netUnitPrice, Decimal quantity, Decimal netAmount)
        {
            // Example: price 10, quantity 5 and net 40 give (1 - 40/50) * 100 = 20. A net amount
            // above the undiscounted base yields a negative percentage, and a zero base yields 0.
            var netAmountBeforeDiscount = quantity * netUnitPrice;
            if (netAmountBeforeDiscount != 0)
            {
                return (1 - netAmount / netAmountBeforeDiscount) * 100;
            }
            else
            {
                return 0;
            }
        }

        public static Decimal GetDiscountPercentage(this IInvoiceLine invoiceLine)
        {
            if (invoiceLine == null)
            {
                throw new ArgumentNullException(nameof(invoiceLine));
            }

            // An explicit DiscountPercentage always takes precedence over any computed one, even
            // if the amounts disagree with it.
            if (invoiceLine.DiscountPercentage != null)
            {
                return invoiceLine.DiscountPercentage.Value;
            }
            else if (invoiceLine.NetUnitPrice != null && invoiceLine.NetAmount != null)
            {
                // A missing quantity becomes -1 or 1 depending on the sign of NetAmount, so credit
                // lines keep a positive ratio. Example: price 10, net -8 gives a base of -10 and
                // (1 - 0.8) * 100 = 20.
                var quantity = invoiceLine.Quantity ?? (invoiceLine.NetAmount < 0 ? -1 : 1);

                return GetDiscountPercentage(invoiceLine.NetUnitPrice.Value, quantity, invoiceLine.NetAmount.Value);
            }
            else
            {
                throw new Exception("NetUnitPrice and NetAmount must be specified on the invoice line in order to calculate discount percentage");
            }
        }

        public static Decimal? TryGetDiscountPercentage(this IInvoiceLine invoiceLine)
        {
            // This is stricter than GetDiscountPercentage because it also requires Quantity, so
            // the ±1 quantity default above is never used from here.
            if (invoiceLine.DiscountPercentage != null || (invoiceLine.NetUnitPrice != null && invoiceLine.Quantity != null && invoiceLine.NetAmount != null))
            {
                return invoiceLine.GetDiscountPercentage();
            }
            else
            {
                return null;
            }
        }

        public static Decimal GetNetUnitPrice(this IInvoiceLine line)
        {
            return line.NetUnitPrice.GetNetUnitPrice(line.Amount, line.NetAmount, line.Quantity, line.DiscountPercentage);
        }

        public static Decimal GetGrossUnitPrice(this IInvoiceLine line)
        {
            // A zero quantity returns 0, but only when Amount is null or zero; otherwise it
            // throws. A null quantity does not match this test.
            if (line.Quantity == 0)
            {
                if (line.Amount != null && line.Amount != 0)
                {
                    throw new Exception("Quantity was zero while Amount was not zero");
                }
                else
                {
                    return 0;
                }
            }
            else if (line.Amount != null && line.Quantity != null && line.Quantity.Value.NumberOfDecimals() == 0 && line.TryGetDiscountPercentage() == 0)
            {
                return line.Amount.Value / line.Quantity.Value;
            }
            else
            {
                // Otherwise the gross price is the net unit price raised by the line's VAT
                // percentage, so 20 at 25 percent gives 25.
                return line.GetNetUnitPrice() * (1 + line.GetVatPercentage() / 100);
            }
        }

        /// <summary>
        /// Returns net unit price from the parameters. If netUnitPrice is not null, that will be returned, otherwise netUnitPrice will be calculated based on other parameters.
        /// </summary>
        /// <param name="netUnitPrice"></param>
        /// <param name="amount"></param>
        /// <param name="netAmount"></param>
        /// <param name="quantity"></param>
        /// <param name="discountPercentage"></param>
        /// <returns></returns>
        public static Decimal GetNetUnitPrice(this Decimal? netUnitPrice, Decimal? amount, Decimal? netAmount, Decimal? quantity, Decimal? discountPercentage)
        {
            // An explicit NetUnitPrice is returned as-is; only when it is null is the price worked
            // back from NetAmount, quantity and discount.
            if (netUnitPrice != null)
            {
                return netUnitPrice.Value;
            }
            else if (netAmount == null)
            {
                throw new Exception("NetAmount must be specified when calculating NetUnitPrice");
            }
            else
            {
                Decimal unitsOrCredits;
                if (quantity != null)
                {
                    unitsOrCredits = quantity.Value;
                }
                else if (amount != null)
                {
                    // Without a quantity, the amount's sign chooses a divisor of -1 or 1, so a
                    // credit line still gives a positive unit price.
                    unitsOrCredits = amount.Value < 0 ? -1 : 1;
                }
                else
                {
                    throw new Exception("Quantity must be specified when calculating NetUnitPrice and Amount is not specified");
                }

                //Rule out zero quantity to avoid division by zero.
                if (unitsOrCredits == 0)
                {
                    if (amount != null && amount.Value != 0)
                    {
                        throw new Exception("Quantity was zero while Amount was not zero");
                    }

                    return 0;
                }

                // At exactly 100 percent, the pre-discount price cannot be recovered from a zero
                // net amount, so 0 is returned; any larger percentage throws.
                if (discountPercentage == 100)
                {
                    return 0;
                }

                if (discountPercentage >= 100)
                {
                    throw new Exception("DiscountPercentage must be less than 100, was " + discountPercentage);
                }

                // A null discount counts as 0. Example: NetAmount 90, quantity 3 and 10 percent
                // give 30 / 0.9 = 33.333..., and the result is not rounded.
                return (decimal) netAmount / unitsOrCredits / (1 - discountPercentage.GetValueOrDefault() / 100);
            }
        }

        /// <summary>
        /// Attempts to extract unit cost price from line properties. If not found, it tries to calculate it from the line.
        /// This is to ensure unit cost price is always present in DOF when possible because we cannot expect all bureaus to set it themselves
        /// </summary>
        /// <param name="line">Line to take unit price from.</param>
        /// <returns>Null if property is not set on line and it's not possible to calculate it. Otherwise, it returns the unit cost price.</returns>
        public static Decimal? GetUnitCostPrice(this IInvoiceLine line)
        {
            // Try parsing from line first since some bureaus set less precise values after the decimal.
            if (line.Properties.TryGet("Line.UnitCostPrice").ToDecimalNullable(CultureInfo.InvariantCulture) is { } unitCostPrice)
            {
                // When the Line.UnitCostPrice property parses as a decimal using the invariant
                // culture, that value is used in preference to the computed one.
                return unitCostPrice;
            }

            // Fall back to deducing it from the other values.
            if (line.TotalCostPrice is not null && line.Quantity is not null && line.Quantity! != 0)
            {
                // Zero quantity is excluded to avoid dividing by zero; total cost 120 over
                // quantity 4 gives 30.
                return line.TotalCostPrice / line.Quantity;
            }

            return null;
        }

        public static String GetProductName([NotNull] this IInvoiceLine line)
        {
            // Throws for a null line; an absent Line.ProductName property falls back to the line's
            // Text.
            if (line == null)
            {
                throw new ArgumentNullException(nameof(line));
            }

            // Fall back to using description if product name is not set
            return line.Properties.TryGet("Line.ProductName").GetValueOrDefault(line.Text);
        }

        [return: MaybeNull]
        public static String GetMainProductId([NotNull] this IInvoiceLine line)
        {
            if (line == null)
            {
                throw new ArgumentNullException(nameof(line));
            }

            // For a real variant, the main product is the parent, read from Line.ParentProductId,
            // which may be null.
            if (line.IsProductVariant())
            {
                return line.Properties.TryGet("Line.ParentProductId");
            }
            else
            {
                // A line typed ProductVariant but without any variant properties falls back to its
                // own SourceEntryId; other line types return null when Line.ProductId is absent.
                return line.Properties.TryGet("Line.ProductId") ?? (line.InvoiceLineType == InvoiceLineType.ProductVariant ? line.SourceEntryId : null);
            }
        }

        public static Boolean IsProductVariant([NotNull] this IInvoiceLine line)
        {
            if (line == null)
            {
                throw new ArgumentNullException(nameof(line));
            }

            // Requires the ProductVariant line type and then at least one non-empty variant
            // property; which of the four properties matches does not affect the result.
            if (line.InvoiceLineType != InvoiceLineType.ProductVariant)
            {
                return false;
            }

            if (line.Properties.TryGet("Line.ProductVariantId").IsNotNullOrEmpty())
            {
                return true;
            }

            if (line.Properties.TryGet("Line.ParentProductId").IsNotNullOrEmpty())
            {
                return true;
            }

            if (line.Properties.TryGet("Line.ParentProductName").IsNotNullOrEmpty())
            {
                return true;
            }

            if (line.Properties.TryGet("Line.ParentProductNumber").IsNotNullOrEmpty())
            {
                return true;
            }

            return false;
        }

        public static String GetTaxCodeFromLedgerTransactions([NotNull] this IInvoiceLine invoiceLine, [NotNull] IEnumerable<ILedgerTransaction> transactions)
        {
            if (invoiceLine == null)
            {
                throw new ArgumentNullException(nameof(invoiceLine));
            }

            var accountNumber = invoiceLine.SalesAccount;
            if (accountNumber.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(accountNumber));
            }

            if (transactions == null)
            {
                throw new ArgumentNullException(nameof(transactions));
            }

            // Anonymous types compare by value, so GroupBy keeps one entry per distinct TaxCode
            // and HasAmount pair. The same tax code used with both zero and nonzero amounts
            // therefore appears twice.
            var taxCodes = transactions.Where(t => t.LedgerType == LedgerType.Sales && t.AccountNumber.EqualText(accountNumber)).Select(t => new { t.TaxCode, HasAmount = t.GetAmount() != 0 }).GroupBy(t => t).Select(g => g.Key).ToReadOnlyCollection();
            if (!taxCodes.Any())
            {
                throw new Exception("Found no sales ledger records for account " + accountNumber);
            }

            // With several pairs, only those with a nonzero amount count. (A, true) with (A,
            // false) resolves to A, while (A, true) with (B, true) throws and lists every pair.
            if (taxCodes.Count > 1)
            {
                // Ignore empty records
                var filteredTaxCodes = taxCodes.Where(m => m.HasAmount).ToReadOnlyCollection();
                if (filteredTaxCodes.Count == 1)
                {
                    // One single found, use it.
                    return filteredTaxCodes.Single().TaxCode;
                }

                throw new Exception($"Found {taxCodes.Count} TaxCode usages for account {accountNumber}{Environment.NewLine}{taxCodes.Select(m => m.ToString()).Implode(Environment.NewLine)}");
            }

            return taxCodes.Single().TaxCode;
        }

        /// <summary>
        /// Follows the same matching and tie-breaking as GetTaxCodeFromLedgerTransactions, but over
        /// VatClass. It checks SalesAccount after transactions and reports a missing account under
        /// the name "SalesAccount".
        /// </summary>
        public static VatClass GetVatClassFromLedgerTransactions([NotNull] this IInvoiceLine invoiceLine, [NotNull] IEnumerable<ILedgerTransaction> transactions)
        {
            if (invoiceLine == null)
            {
                throw new ArgumentNullException(nameof(invoiceLine));
            }

            if (transactions == null)
            {
                throw new ArgumentNullException(nameof(transactions));
            }

            if (string.IsNullOrEmpty(invoiceLine.SalesAccount))
            {
                throw new ArgumentNullException("SalesAccount");
            }

            if (transactions == null)
            {
                throw new ArgumentNullException(nameof(transactions));
            }

            // Deduplicates by VatClass and HasAmount pairs, matching sales-ledger transactions on
            // the line's SalesAccount.
            var vatClasses = transactions.Where(t => t.LedgerType == LedgerType.Sales && t.AccountNumber.EqualText(invoiceLine.SalesAccount)).Select(t => new { t.VatClass, HasAmount = t.GetAmount() != 0 }).GroupBy(t => t).Select(g => g.Key).ToReadOnlyCollection();
            if (!vatClasses.Any())
            {
                throw new Exception("Found no sales ledger records for account " + invoiceLine.SalesAccount);
            }

            if (vatClasses.Count > 1)
            {
                // Ignore empty records
                var filteredVatClasses = vatClasses.Where(m => m.HasAmount).ToReadOnlyCollection();
                // Exactly one class with a nonzero amount settles the ambiguity; zero or several
                // such classes lead to the exception below.
                if (filteredVatClasses.Count == 1)
                {
                    // One single found, use it.
                    return filteredVatClasses.Single().VatClass;
                }

                throw new Exception("Found " + vatClasses.Count + " VAT class usages for account " + invoiceLine.SalesAccount + Environment.NewLine + String.Join(Environment.NewLine, vatClasses.Select(m => m.ToString()).ToArray()));
            }

            return vatClasses.Single().VatClass;
        }

        public static InvoiceLine AddToProperties(this InvoiceLine invoiceLine, String key, Boolean? value)
        {
            // Each overload converts its value to a string, stores the AddOrCreate result back
            // into Properties, and returns the same line so calls can be chained. Booleans become
            // Boolean.TrueString or Boolean.FalseString, and a null value is passed to AddOrCreate
            // as null.
            invoiceLine.Properties = invoiceLine.Properties.AddOrCreate(key, value.HasValue ? (value.Value ? Boolean.TrueString : Boolean.FalseString) : null);
            return invoiceLine;
        }

        public static InvoiceLine AddToProperties(this InvoiceLine invoiceLine, String key, DateTime? value)
        {
            // Dates are written with the sortable "s" pattern via ToInvariantCultureString.
            invoiceLine.Properties = invoiceLine.Properties.AddOrCreate(key, value?.ToInvariantCultureString("s"));
            return invoiceLine;
        }

        public static InvoiceLine AddToProperties(this InvoiceLine invoiceLine, String key, Decimal? value)
        {
            invoiceLine.Properties = invoiceLine.Properties.AddOrCreate(key, value.ToInvariantCultureString());
            return invoiceLine;
        }

        public static InvoiceLine AddToProperties(this InvoiceLine invoiceLine, String key, Int64? value)
        {
            invoiceLine.Properties = invoiceLine.Properties.AddOrCreate(key, value.ToInvariantCultureString());
            return invoiceLine;
        }

        public static InvoiceLine AddToProperties(this InvoiceLine invoiceLine, String key, String value)
        {
            invoiceLine.Properties = invoiceLine.Properties.AddOrCreate(key, value);
            return invoiceLine;
        }

        public static InvoiceLine AddToPropertiesIfNotNullOrEmpty(this InvoiceLine invoiceLine, String key, System.String value)
        {
            // A null or empty value leaves Properties untouched, so an existing entry under the
            // key survives, whereas AddToProperties would pass the empty value on to AddOrCreate.
            if (value.IsNotNullOrEmpty())
            {
                invoiceLine.Properties = invoiceLine.Properties.AddOrCreate(key, value);
            }

            return invoiceLine;
        }
    }
}
