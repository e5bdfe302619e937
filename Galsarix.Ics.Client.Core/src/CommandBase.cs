namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;

    using Galsarix.Ics.ServiceContracts;

    using Unity;
    using Unity.Resolution;

    /// <summary>Base of the client command handlers: one handler class per server command type.</summary>
    public abstract class CommandBase<T> : ICommand<T>
        where T : ClientCommand
    {
        public void Execute(Client client, ClientCommand clientCommand)
        {
            this.Execute(client, (T)clientCommand);
        }

        public void Execute(Client client, T clientCommand)
        {
            this.OnExecute(client, clientCommand);
        }

        protected abstract void OnExecute(Client client, T clientCommand);

        /// <summary>Resolves the connector that implements <paramref name="impType"/> for the settings' type.</summary>
        protected object GetImplementation(SystemSettings settings, Type impType, IUnityContainer container, out Type impInterface, IEnumerable<ResolverOverride> overrides = null)
        {
            return ImplementationResolver.GetImplementation(settings, impType, container, out impInterface, overrides?.ToArray() ?? new ResolverOverride[0]);
        }

        /// <summary>
        /// Calls <paramref name="methodName"/> of the closed connector interface on the implementation; an exception
        /// thrown by the connector is rethrown as it is, not wrapped in a TargetInvocationException.
        /// </summary>
        protected TResult ExecuteDynamically<TResult>(object implementation, Type implementationInterface, string methodName, params object[] args)
        {
            try
            {
                return (TResult)implementationInterface.GetMethod(methodName).Invoke(implementation, args);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }
    }
}
