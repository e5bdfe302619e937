/*
 * An exception type for non-fatal problems that needs a message or an inner exception, and
 * prefixes its text with "Warning".
 */
using System;

namespace Galsarix.Ics.FileFormats
{
  public class Warning : Exception
  {
    private bool _hasMessage;

    public Warning(string message) : this(message, null) { }

    public Warning(Exception ex) : this(null, ex) { }

    public Warning(string message, Exception ex) : base(message, ex)
    {
      if (string.IsNullOrEmpty(message) && ex == null) throw new ArgumentNullException(nameof(message));

      _hasMessage = !string.IsNullOrEmpty(message);
    }

    /// <summary>
    /// For example, "bad date" reads "Warning: bad date", while an inner exception with no message
    /// gives just "Warning".
    /// </summary>
    public override string Message => _hasMessage ? "Warning: " + base.Message : "Warning";

    /// <summary>
    /// Builds the text from the prefixed Message, then the inner exception and the stack trace,
    /// each on a new line when present.
    /// </summary>
    public override string ToString()
    {
      string str = Message;
      if (InnerException != null)
        str = str + Environment.NewLine + InnerException;
      if (StackTrace != null)
        str = str + Environment.NewLine + StackTrace;
      return str;
    }
  }
}
