/*
 * Pairs a Session with the SessionServiceClient proxy; Session.Ensure signs in through this
 * Service.
 */
namespace Galsarix.Ics.Client.Core
{
  using Server;

  public interface ISynchronizedClient
  {
    Session Session { get; }
    SessionServiceClient Service { get; }
  }
}
