/*
 * Declares a client that exposes a session and service client and runs a caller's action with an
 * optional timeout.
 */
using System;
using Galsarix.Ics.Client.Core.Server;

namespace Galsarix.Ics.Client.Core
{
    public interface ISynchronizedClient
    {
        Session Session { get; }
        SessionServiceClient Service { get; }
        void Run(Action<ISynchronizedClient> action, TimeSpan? timeout = null);
    }
}
