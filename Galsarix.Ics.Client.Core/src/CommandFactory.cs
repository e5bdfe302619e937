namespace Galsarix.Ics.Client.Core
{
    using Galsarix.Ics.Client.Core.Exceptions;
    using Galsarix.Ics.ServiceContracts;

    using Unity;

    /// <summary>Gives the handler registered in the container for a command type.</summary>
    public class CommandFactory : ICommandFactory
    {
        private readonly IUnityContainer _unityContainer;

        public CommandFactory(IUnityContainer unityContainer)
        {
            this._unityContainer = unityContainer;
        }

        public ICommand<T> Get<T>() where T : ClientCommand
        {
            if (!this._unityContainer.IsRegistered<ICommand<T>>())
            {
                throw new CommandNotAvailableException("Command " + typeof(T).Name + " is not available in this client");
            }

            return this._unityContainer.Resolve<ICommand<T>>();
        }
    }
}
