/*
 * Handles the server reporting an invalid session by clearing the client's session inside
 * client.Run.
 */
namespace Galsarix.Ics.Client.Core
{
    using Galsarix.Ics.ServiceContracts;

    public class InvalidSessionCommand : CommandBase<ServiceContracts.InvalidSessionCommand>
    {
        protected override void OnExecute(Client client, ServiceContracts.InvalidSessionCommand clientCommand)
        {
            client.Run(c => c.Session.Clear());
        }
    }
}
