/*
 * Collects reported errors in memory so callers can enumerate them afterwards in the order they
 * were reported.
 */
namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary><see cref="IErrorHandling"/> implementation that collects the reported exceptions</summary>
    public class LogExceptionsErrorReporting : IErrorHandling, IEnumerable<Exception>
    {
        private readonly List<Exception> _exceptions = new List<Exception>();

        public void Report(Exception exception, string message, long? scheduleId = null)
        {
            // The message becomes the wrapper's message, with the original exception as its inner
            // exception; scheduleId is not kept.
            this._exceptions.Add(new Exception(message, exception));
        }

        public IEnumerator<Exception> GetEnumerator()
        {
            return this._exceptions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
