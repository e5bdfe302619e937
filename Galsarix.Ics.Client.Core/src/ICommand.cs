namespace Galsarix.Ics.Client.Core
{
  using Galsarix.Ics.ServiceContracts;

  /// <summary>
  /// Non-generic entry point so any command type can be invoked uniformly.
  /// </summary>
  public interface ICommand
  {
    void Execute(Client client, ClientCommand clientCommand);
  }

  public interface ICommand<in T> : ICommand
    where T : ClientCommand
  {
    // Extended interface to have specialized type in the generic parameter.
    void Execute(Client client, T clientCommand);
  }
}
