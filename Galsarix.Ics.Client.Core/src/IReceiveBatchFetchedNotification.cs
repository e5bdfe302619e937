/*
 * Callback that is told which FetchingPosition a command's batch fetch has reached.
 */
namespace Galsarix.Ics.Client.Core
{
using Galsarix.Ics.ServiceContracts;

  public interface IReceiveBatchFetchedNotification
  {
    void OnBatchFetched(ClientCommand clientCommand, FetchingPosition position);
  }
}
