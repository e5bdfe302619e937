/*
 * Processes a ClientCommand, with an overload that takes the IErrorHandling that failures are
 * reported to.
 */
namespace Galsarix.Ics.Client.Core
{
  using Galsarix.Ics.ServiceContracts;

  public interface ICommandProcessor
  {
    void ProcessCommand(ClientCommand command);

    void ProcessCommand(ClientCommand command, IErrorHandling errorHandling);
  }
}
