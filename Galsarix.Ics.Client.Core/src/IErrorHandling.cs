/*
 * Error sink; the optional scheduleId ties a report to a schedule.
 */
namespace Galsarix.Ics.Client.Core
{
  using System;

public interface IErrorHandling
  {
    void Report(Exception exception, string message, long? scheduleId = default(long?));
  }
}
