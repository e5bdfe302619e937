/*
 * Handles RecreateMachineIdCommand by calling Info.SetMachineId and then clearing the session
 * data, which makes the next Session.Ensure sign in again.
 */
namespace Galsarix.Ics.Client.Core
{
  using Galsarix.Ics.ServiceContracts;

  public class RecreateMachineIdCommand : CommandBase<ServiceContracts.RecreateMachineIdCommand>
  {
    protected override void OnExecute(Client client, ServiceContracts.RecreateMachineIdCommand clientCommand)
    {

      Info.SetMachineId();
      client.Run(c =>
      {
        c.Session.Clear();
      });
    }
  }
}
