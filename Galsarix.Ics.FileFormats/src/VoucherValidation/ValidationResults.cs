/*
 * Collects validation messages and reports whether any Error or Fatal message is present.
 * CheckForSuccess passes warnings to an optional callback and throws when errors exist.
 * AddExceptionIfNotEqual compares an expected and an actual number, adds a message only on a
 * mismatch, and returns true when it added one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VoucherValidation
{
    public class ValidationResults
    {
        private List<ValidationMessage> Results { get; } = new List<ValidationMessage>();

        public void AddResult(ValidationMessage message)
        {
            this.Results.Add(message ?? throw new ArgumentNullException(nameof(message)));
        }

        public void AddResults(IEnumerable<ValidationMessage> messages)
        {
            this.Results.AddRange(messages ?? throw new ArgumentNullException(nameof(messages)));
        }

        /// <summary>
        /// Warnings and info never affect Success. It turns false only when at least one Error or
        /// Fatal message exists.
        /// </summary>
        public bool Success => !HasErrors;

        public bool HasErrors => Results.Any(r => r.Type == ValidationMessageType.Error) || IsFatalError;

        public bool IsFatalError => Results.Any(r => r.Type == ValidationMessageType.Fatal);

        public bool HasWarnings => Results.Any(r => r.Type == ValidationMessageType.Warning);

        public void CheckForSuccess(bool withTimeStamp = false, Action<string> warn = null)
        {
            // Warnings reach the callback only when one is given. They are formatted without
            // timestamp or stack trace whatever withTimeStamp says, and they never cause a throw.
            if (this.HasWarnings && warn is not null)
            {
                foreach (var warning in Results.Where(r => r.Type == ValidationMessageType.Warning))
                {
                    warn(warning.GetFormattedMessage());
                }
            }

            if (this.HasErrors)
            {
                // Every Error and Fatal message is joined one per line, each with its exception or
                // stack trace text. The FATAL marker is added when any message is Fatal.
                throw new AggregateException("Validation failed"
                                             + (this.IsFatalError ? " [⛔ FATAL ERROR ⛔]" : "") + Environment.NewLine
                                             + string.Join(Environment.NewLine, GetResults()
                                                 .Where(t => t.Type is ValidationMessageType.Error
                                                                 or ValidationMessageType.Fatal)
                                                 .Select(r => r.GetFormattedMessage(withTimestamp: withTimeStamp,
                                                     withStackTrace: true))));
            }
        }

        public IReadOnlyCollection<ValidationMessage> GetResults()
        {
            return this.Results.ToReadOnlyCollection();
        }

        public bool AddExceptionIfNotEqual(object reference, decimal? expectedValue, decimal? actualValue,
            ValidationMessageType type = ValidationMessageType.Error, string message = null,
            ValidationSettings settings = null, decimal? tolerance = null)
        {
            // If both is null, the test is considered successful
            if (!expectedValue.HasValue && !actualValue.HasValue)
            {
                return false;
            }

            // When only one of the two values is present, the plain equality check always records
            // a mismatch. If no message is given in that case, the text is "Should be equal". When
            // both values are present, the tolerant decimal comparison is used.
            if (expectedValue.HasValue && !actualValue.HasValue)
            {
                return InnerAddExceptionIfNotEqual(reference, expectedValue.Value, null, type, message);
            }
            else
            {
                return expectedValue.HasValue
                    ? InnerAddExceptionIfNotEqualDecimal(reference, expectedValue.Value, actualValue.GetValue(), type,
                        message, settings, tolerance)
                    : InnerAddExceptionIfNotEqual(reference, null, actualValue.GetValueOrDefault(), type, message);
            }
        }

        private bool
            InnerAddExceptionIfNotEqualDecimal(object reference, decimal expectedValue, decimal actualValue,
                ValidationMessageType type = ValidationMessageType.Error, string message = null,
                ValidationSettings settings = null,
                decimal? tolerance = null)
        {
            // The tolerance comes from the tolerance argument, otherwise from
            // settings.CalculationTolerance, otherwise zero.
            var t = tolerance ?? settings?.CalculationTolerance ?? 0.0M;

            // The values are first compared after rounding to two decimals, with midpoints rounded
            // away from zero. With zero tolerance, 10.005 and 10.01 both round to 10.01 and pass,
            // while 10.004 and 10.01 differ by 0.01 and fall through.
            if (Math.Abs(Math.Round(expectedValue, 2, MidpointRounding.AwayFromZero) -
                         Math.Round(actualValue, 2, MidpointRounding.AwayFromZero)) <= t)
            {
                return false;
            }

            // A second comparison applies FloorDecimal(2) to both values. Only when this also
            // exceeds the tolerance is a message added and true returned.
            if (Math.Abs(expectedValue.FloorDecimal(2) - actualValue.FloorDecimal(2)) <= t)
            {
                return false;
            }

            AddResult(new ValidationMessage
            {
                Message = message,
                Source = reference,
                Type = type
            });

            return true;
        }

        private bool InnerAddExceptionIfNotEqual(object reference, object expectedValue, object actualValue,
            ValidationMessageType type = ValidationMessageType.Error, string message = null)
        {
            // The values arrive boxed, and Equals treats a number against null as unequal. So this
            // path adds a message whenever exactly one side is missing.
            if (Equals(actualValue, expectedValue))
            {
                return false;
            }

            AddResult(new ValidationMessage
            {
                Message = message.GetValueOrDefault("Should be equal"),
                Source = reference,
                Type = type
            });

            return true;
        }
    }
}
