using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Galsarix.Ics.Client.Core;
using log4net;
using log4net.Config;
using Unity;
using Unity.Lifetime;

namespace Galsarix.Ics.Client.Service
{
    /// <summary>
    /// The Windows service (and console run) of the client: it builds the container and starts the client's work,
    /// which runs on timers until the service stops. Stop ends the service or the console run.
    /// </summary>
    public class IcsService : ServiceBase, IServiceControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IcsService));

        private readonly ManualResetEvent _stopped = new ManualResetEvent(false);
        private readonly object _startLock = new object();
        private KeepAlive _keepAlive;

        public IcsService()
        {
            this.ServiceName = "GalsarixIcsService";
        }

        public UnityContainer Container { get; private set; }

        /// <summary>Runs the service's work in this process until it is stopped.</summary>
        public void DoStartConsoleApp()
        {
            this.OnStart(new string[0]);
            this._stopped.WaitOne();
        }

        protected override void OnStart(string[] args)
        {
            XmlConfigurator.Configure();
            this.Start(new Core.Client());
        }

        /// <summary>Builds the container around the client and starts the keep-alive, the local schedules and the other parts.</summary>
        public void Start(Core.Client client)
        {
            Log.Info("Starting " + this.ServiceName + " " + client.ClientInformation.Version + " on " + client.ClientInformation.EnvironmentVersion);
            var container = new UnityContainer();
            container.RegisterInstance(client);
            container.RegisterInstance<ISynchronizedClient>(client);
            container.RegisterInstance<IServiceControl>(this);
            container.RegisterType<IErrorHandling, ErrorReporting>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICommandFactory, CommandFactory>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICommandProcessor, CommandProcessor>(new ContainerControlledLifetimeManager());
            // The keep-alive's first tick may bring a command that needs it before its constructor has returned.
            container.RegisterFactory<KeepAlive>(c => { lock (this._startLock) return this._keepAlive; }, new ContainerControlledLifetimeManager());
            RegisterCommands(container);
            RegisterConnectors(container);
            this.Container = container;

            var errorHandling = container.Resolve<IErrorHandling>();
            var commandProcessor = container.Resolve<ICommandProcessor>();
            lock (this._startLock)
            {
                this._keepAlive = new KeepAlive(client, commandProcessor, errorHandling);
            }

            new LocalScheduling(client, commandProcessor, errorHandling);

            // The monitoring task lives in the Windows Task Scheduler.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                new MonitoringScheduledTask(errorHandling);
            }

            // The folder synchronisation that SyncFolderContentCommand is given runs from the start.
            FilesRegistrations.StartFolderSynchronization(container);
        }

        protected override void OnStop()
        {
            Log.Info("Stopping " + this.ServiceName);
            this._keepAlive?.Dispose();
            // Disposes what the container holds: the client's session and proxy, the parts.
            this.Container?.Dispose();
            this._stopped.Set();
        }

        public void StopService()
        {
            this.Stop();
        }

        /// <summary>
        /// Registers each command handler (a class implementing ICommand&lt;T&gt;) of the client's assemblies beside
        /// the program for its command type. A handler derived from another handler leaves the base's command to it.
        /// </summary>
        private static void RegisterCommands(UnityContainer container)
        {
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Galsarix.Ics.Client.*.dll"))
            {
                Assembly.Load(AssemblyName.GetAssemblyName(file));
            }

            var handlerTypes = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name.StartsWith("Galsarix.Ics.Client"))
                .SelectMany(LoadableTypes)
                .Where(t => t.IsClass && !t.IsAbstract);
            foreach (var type in handlerTypes)
            {
                foreach (var commandInterface in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICommand<>)))
                {
                    if (!IsHandledByBase(type, commandInterface))
                    {
                        container.RegisterType(commandInterface, type);
                    }
                }
            }
        }

        private static bool IsHandledByBase(Type type, Type commandInterface)
        {
            for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                if (!baseType.IsAbstract && commandInterface.IsAssignableFrom(baseType))
                {
                    return true;
                }
            }

            return false;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                // A connector whose driver is not installed here must not keep the other handlers out.
                Log.Warn("Some types of " + assembly.GetName().Name + " could not be loaded", exception.LoaderExceptions.FirstOrDefault());
                return exception.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// The connectors that the handlers resolve for a command's settings (ImplementationResolver).
        /// </summary>
        private static void RegisterConnectors(UnityContainer container)
        {
            FilesRegistrations.Register(container);
            ApiRegistrations.Register(container);
            SqlRegistrations.Register(container);
        }
    }
}
