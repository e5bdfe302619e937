/*
 * Collects reported errors in an in-memory list that callers can enumerate afterwards, in the
 * order they were reported.
 */
namespace Galsarix.Ics.Client.Core
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  public class LogExceptionsErrorReporting : IErrorHandling, IEnumerable<Exception>
  {
    private readonly List<Exception> _exceptions = new List<Exception>();

    public void Report(Exception exception, string message, long? scheduleId = null)
    {
      // Wraps the exception as the InnerException of a new one carrying the message; scheduleId is
      // not kept.
      _exceptions.Add(new Exception(message, exception));
    }

    public IEnumerator<Exception> GetEnumerator()
    {
      return _exceptions.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
