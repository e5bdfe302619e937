/*
 * Holds the server session for a client and signs in on demand. Ensure loops until CreateSession
 * succeeds, waiting longer after each failure up to a cap. On success it raises
 * OnSessionCreatedEvent. Clear and Dispose drop only the session data, so the next Ensure signs in
 * again while the failure counter and delay stay on the instance.
 */
namespace Galsarix.Ics.Client.Core
{
  using System;

  using Galsarix.Ics.Contracts;
  using Galsarix.Ics.Library;
  using Galsarix.Ics.ServiceContracts;

  using log4net;

  public class Session : IDisposable
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(Session));

    private readonly Client _client;

    public Session(Client client)
    {
      this._client = client;
    }

    public SessionData SessionData { get; private set; }
    public event EventHandler<EventArgs> OnSessionCreatedEvent;

    private void OnSessionCreated(EventArgs args)
    {
      this.OnSessionCreatedEvent?.Invoke(this, args);
    }

    public void Ensure(ISynchronizedClient syncronized, TimeSpan? timeout = null)
    {
      // With no timeout, endTime is null and Ensure waits without limit.
      var endTime = timeout != null ? (DateTime?)DateTime.Now.Add(timeout.Value) : null;
      if (this.SessionData == null)
      {
        Log.Info("Connecting to server");
      }

      while (this.SessionData == null)
      {
        // The deadline is only checked while a back-off delay is pending, so the first attempt is
        // always made however short the timeout is.
        if (_delaySignInUntil > DateTime.Now)
        {
          if (endTime != null)
          {
            if (endTime.Value < DateTime.Now)
            {
              throw new TimeoutException("Was not able to get a session within the specified timeout period");
            }

            if (endTime < _delaySignInUntil)
            {
              // Shortening the delay to the deadline makes the sleep end there; one more attempt
              // then runs, and if it fails, the next pass throws TimeoutException.
              _delaySignInUntil = endTime.Value;
            }
          }

          System.Threading.Thread.Sleep(_delaySignInUntil.Subtract(DateTime.Now));
        }

        try
        {
          this.SessionData = syncronized.Service.CreateSession(this._client.ClientInformation);
          Log.Info($"Successfully signed in to server, sessionid {this.SessionData.Id}");

          // A success resets the back-off, so a later failure starts again from a one-minute wait.
          _failedConnectionsCounter = 0;
          this.OnSessionCreated(EventArgs.Empty);
        }
        catch (Exception ex)
        {
          _failedConnectionsCounter++;
          var message = $"Signin has failed {_failedConnectionsCounter} times";
          
          // Only log the error locally every 20th time
          if (_failedConnectionsCounter % 20 == 0)
          {
            ErrorReporting.LogErrorLocally(ex, message, this._client.ClientInformation);
          }
          else
          {
            Log.Warn(message, ex);
          }

          // The delay grows one minute per consecutive failure and caps at 20, so the 3rd failure
          // waits 3 minutes and the 25th waits 20.
          this._delaySignInUntil = DateTime.Now.AddMinutes(Math.Min(_failedConnectionsCounter, 20));
        }
      }
    }

    public void Dispose()
    {
      this.Clear();
    }

    public void Clear()
    {
      this.SessionData = null;
    }

    private DateTime _delaySignInUntil = DateTime.MinValue;
    private int _failedConnectionsCounter;
  }
}
