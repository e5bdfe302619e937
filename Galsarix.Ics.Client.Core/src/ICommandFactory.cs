/*
 * Resolves the typed command handler for a given ClientCommand type.
 */
namespace Galsarix.Ics.Client.Core
{
  using Galsarix.Ics.ServiceContracts;

  public interface ICommandFactory
  {
    ICommand<T> Get<T>() where T : ClientCommand;
  }
}
