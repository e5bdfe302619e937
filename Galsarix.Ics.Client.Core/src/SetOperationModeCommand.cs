/*
 * Applies a SetOperationModeCommand by changing the keep-alive interval, falling back to the
 * interval in the current session data when the command gives no override.
 */
namespace Galsarix.Ics.Client.Core
{
  public class SetOperationModeCommand : CommandBase<ServiceContracts.SetOperationModeCommand>
  {
    private readonly KeepAlive _keepAlive;

    public SetOperationModeCommand(KeepAlive keepAlive)
    {
      this._keepAlive = keepAlive;
    }


    protected override void OnExecute(Client client, ServiceContracts.SetOperationModeCommand clientCommand)
    {
      client.Run(synchronized => { 
        // Set the new interval
        this._keepAlive.SetKeepAliveInterval(clientCommand.OverrideKeepAliveInterval ?? synchronized.Session.SessionData.KeepAliveInterval);
      });
    }
  }
}
