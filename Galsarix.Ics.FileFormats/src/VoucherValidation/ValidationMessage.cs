/*
 * Represents one validation finding: a severity, a text, an optional source object, optional
 * exception details, and a line and column position. The constructors choose the severity: info
 * for plain text, warning or error by flag, and error or fatal for exceptions. GetFormattedMessage
 * renders a finding as the text that ValidationResults uses for warnings and for its error report.
 */
using System;
using System.Collections;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VoucherValidation
{
    [Serializable]
    public class ValidationMessage
    {
        /// <summary>
        /// Leaves Type at the enum's default value and Message null. ValidationResults creates
        /// messages this way, with object initializers.
        /// </summary>
        public ValidationMessage()
        {
        }

        /// <summary>
        ///     Creates an info message
        /// </summary>
        public ValidationMessage(string message)
        {
            this.Type = ValidationMessageType.Info;
            this.Message = message;
        }

        /// <summary>
        ///     Creates an info message with a specified source
        /// </summary>
        /// <param name="source">Voucher/ILedgerTransaction/IVoucherLine/ValidationMessage/</param>
        public ValidationMessage(string warning, object source)
        {
            this.Type = ValidationMessageType.Info;
            this.Message = warning;
            this.Source = source;
        }

        /// <summary>
        ///     Convenience constructor to specify both type and source when providing a warning or error
        /// </summary>
        public ValidationMessage(string warningOrErrorMessage, object source, bool isError)
        {
            this.Type = isError ? ValidationMessageType.Error : ValidationMessageType.Warning;
            this.Message = warningOrErrorMessage;
            this.Source = source;
        }

        /// <summary>
        ///     If fatal==True, the type will be FATAL. Else, the type will be ERROR.
        /// </summary>
        public ValidationMessage(Exception ex, object source = null, bool fatal = false)
        {
            this.Type = fatal ? ValidationMessageType.Fatal : ValidationMessageType.Error;
            this.Exception = ex;

            // ExceptionData refers to the exception's own Data dictionary, so entries added to
            // ex.Data later also show up here.
            this.Message = ex.Message;
            this.Source = source;
            this.StackTrace = ex.StackTrace;
            this.ExceptionData = ex.Data;
        }

        public ValidationMessage(AggregateException ex, object source, bool fatal = false)
        {
            // This overload behaves the same as the general exception constructor but requires a
            // source argument. The inner exceptions are not unpacked.
            this.Type = fatal ? ValidationMessageType.Fatal : ValidationMessageType.Error;
            this.Exception = ex;

            this.Message = ex.Message;
            this.Source = source;
            this.StackTrace = ex.StackTrace;
            this.ExceptionData = ex.Data;
        }

        public object Source { get; set; }

        public ValidationMessageType Type { get; set; }

        public string Message { get; set; }


        public uint? LineNumber { get; set; }

        public uint? ColumnNumber { get; set; }

        public string StackTrace { get; set; } = new Exception().StackTrace;

        public IDictionary ExceptionData { get; set; }

        public Exception Exception { get; set; }

        public DateTimeOffset Timestamp => DateTimeOffset.Now;

        public string GetFormattedMessage(bool withTimestamp = false, bool withStackTrace = false)
        {
            var sbMsg = new System.Text.StringBuilder($"[{this.Type}] ");

            // A null source prints *all*; a voucher prints its GetName(), and any other object
            // prints its ToString(). When a stack trace is requested and an exception exists, the
            // message is skipped here, because Exception.ToString(), appended below, already
            // contains it.
            sbMsg.Append((this.Source == null
                             ? " *all*"
                             : $" ► {((this.Source as IVoucher)?.GetName() ?? this.Source)}")
                         + (withStackTrace && this.Exception != null ? null : " " + this.Message));

            if (this.LineNumber.HasValue || this.ColumnNumber.HasValue)
            {
                // The position appears if either number is set, and a missing one is shown as 0,
                // for example <12, 0>.
                sbMsg.Append($" <{this.LineNumber ?? 0}, {this.ColumnNumber ?? 0}>");
            }

            if (withTimestamp)
            {
                // The time is shown in local time, using the current culture's general date and
                // long time pattern.
                sbMsg.Append(" τ " + this.Timestamp.ToLocalTime().ToString("G"));
            }

            if (withStackTrace)
            {
                // Only this branch ends the text with a newline.
                sbMsg.AppendLine(" " + (this.Exception != null ? this.Exception.ToString() : this.StackTrace));
            }

            return sbMsg.ToString();
        }

        public override string ToString()
        {
            return GetFormattedMessage(false, false);
        }
    }
}
