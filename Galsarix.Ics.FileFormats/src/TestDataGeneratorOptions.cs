/*
 * Holds the settings a test data generator reads: which parts to generate, number ranges, a date
 * window, accounts, lookup lists, optional fixed values and probabilities. Every member is
 * settable, and most carry defaults, so a new instance is usable without further setup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

using Galsarix.Ics.FileFormats.Internals;

namespace Galsarix.Ics.FileFormats
{
    public class TestDataGeneratorOptions
    {
        /// <summary>
        /// This is a public field rather than a property, and a byte, so the line cap cannot exceed
        /// 255.
        /// </summary>
        public byte MaxLines = 10;

        public ICreditor? Creditor { get; set; }
        public bool GeneratePrintedInvoice { get; set; }
        public Func<IVoucher, Attachment>? GeneratePrintedInvoiceFunc { get; set; }
        public bool GenerateAttachments { get; set; }
        public Func<(IVoucher Voucher, byte AttachmentCount), Attachment[]>? GenerateAttachmentsFunc { get; set; }

        /// <summary>
        /// Invoice numbers default to 10000–19999 and credit invoice numbers to 20000–29999, so the
        /// two default ranges do not overlap. Ranges built as Range(1, null) pass null as their
        /// second argument.
        /// </summary>
        public IFormattedRange InvoiceNumberRange { get; set; } = new Range(10000, 19999);
        public IFormattedRange OrderNumberRange { get; set; } = new Range(1, null);
        public IFormattedRange DebtorNumberRange { get; set; } = new Range(1, null);
        /// <summary>
        /// Both ends come from DateTime.Today when the options object is created, so the default
        /// window is the year up to that day. It does not move if the instance is kept past
        /// midnight.
        /// </summary>
        public (DateTime From, DateTime To) VoucherDateRange { get; set; } = (DateTime.Today.AddYears(-1), DateTime.Today);
        public IFormattedRange PaymentNumberRange { get; set; } = new Range(1, null);
        public IFormattedRange CreditorNumberRange { get; set; } = new Range(1, null);
        public IFormattedRange CreditInvoiceNumberRange { get; set; } = new Range(20000, 29999);
        public IFormattedRange InterestNoteNumberRange { get; set; } = new Range(1, null);
        public IFormattedRange DepartmentCodeNumberRange { get; set; } = new Range(1, null);

        /// <summary>
        /// The default Random is unseeded, so each run yields different data; assign a Random built
        /// with a fixed seed to repeat a run.
        /// </summary>
        public Random? RandomGenerator { [return: MaybeNull] get; set; } = new Random();

        public string RoundingAccountNumber { get; set; } = "7740";
        public string FeeAccountNumber { get; set; } = "8050";

        /// <summary>
        /// Each entry pairs an account number with its VAT class; unlike RoundingAccountNumber and
        /// FeeAccountNumber, these numbers are ints.
        /// </summary>
        public (int AccountNumber, VatClass VatClass)[] Accounts { get; set; } = new[]
        {
            (1901, VatClass.Tax0),
            (2380, VatClass.Tax0),
            (3000, VatClass.Outgoing3),
            (3030, VatClass.Outgoing8),
            (3050, VatClass.Outgoing13),
            (3100, VatClass.Outgoing25),
            (3110, VatClass.Outgoing5),
            (3200, VatClass.Incoming25)
        };

        public byte GenerateAttachmentsMaxAttachments { get; set; } = 2;
        public string[] CountryCodes { get; set; } = new[] { "NO", "SE" };
        public string[] Currencies { get; set; } = new[] { "NOK", "SEK" };

        public string[] Titles { get; set; } = new[] { "Mr.", "Mrs.", "Ms.", "Dr.", "Sir." };

        public string[] UnitCodes { get; set; } = new[] { "m3", "m2", "stk", "Timer", "mm" };

        public bool GenerateTotals { get; set; } = true;

        public string? DebtorNumber { get; set; }

        public string? OrderNumber { get; set; }

        public string? NumberFormatted { get; set; }

        public string? CreditorNumber { get; set; }

        public string? OrganisationNumber { get; set; }

        public string? NumberFormat { get; set; }

        public IReadOnlyCollection<TestDataProductEntry>? Products { get; set; }

        public IDebtor? OverrideDebtor { get; set; }

        public TestDataGeneratorProbability LineWithProductCategoryProbability { get; set; } = TestDataGeneratorProbability.Some;
        public TestDataGeneratorProbability LineWithDepartmentProbability { get; set; } = TestDataGeneratorProbability.Some;
        public TestDataGeneratorProbability LineWithProjectProbability { get; set; } = TestDataGeneratorProbability.Some;
        public TestDataGeneratorProbability RemainderPartlyPaymentProbability { get; set; } = TestDataGeneratorProbability.Low;
        public TestDataGeneratorProbability LineWithDiscountProbability { get; set; } = TestDataGeneratorProbability.Low;
        /// <summary>
        /// This has no initializer, so it starts at the enum's default value.
        /// </summary>
        public TestDataGeneratorProbability AddressGenerationPostboxProbability { get; set; }
    }
}
