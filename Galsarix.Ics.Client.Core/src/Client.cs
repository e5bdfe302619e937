namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    using Galsarix.Ics.Client.Core.Server;
    using Galsarix.Ics.ServiceContracts;

    /// <summary>
    /// The client's one connection to the server: who it is (ClientInformation), its session and the proxy. Every
    /// server call goes through <see cref="Run"/>, one at a time.
    /// </summary>
    public class Client : ISynchronizedClient, IDisposable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Client));

        /// <summary>
        /// The keep-alive interval the client starts with: short, so that from the first keep-alive it follows the
        /// server's session data, which raises it while idle up to the server's maximum.
        /// </summary>
        private static readonly TimeSpan DefaultKeepAliveInterval = TimeSpan.FromSeconds(1);

        private readonly object _runLock = new object();
        private readonly Func<SessionServiceClient> _createService;
        private SessionServiceClient _service;

        /// <summary>Signs in with UserAccount.config beside the program, to the endpoint in the program's configuration.</summary>
        public Client()
            : this(Configuration.Deserialize(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserAccount.config")), () => new SessionServiceClient())
        {
        }

        public Client(Configuration configuration, Func<SessionServiceClient> createService)
        {
            this._createService = createService;
            this.ClientInformation = new ClientInformation
            {
                ClientCredentials = new ClientCredentials(configuration.Username, configuration.Password, Info.GetMachineId()),
                ComputerName = Environment.MachineName,
                DomainName = Info.GetDomainName(),
                Version = typeof(Client).Assembly.GetName().Version.ToString(3),
                EnvironmentVersion = DotNetEnvironmentVersion(),
                Description = configuration.Description,
                WindowsUserName = Info.GetWindowsUserName(),
                WindowsVersion = Environment.OSVersion.VersionString,
                CurrentKeepAliveInterval = DefaultKeepAliveInterval
            };
            this.Session = new Session(this);
        }

        public ClientInformation ClientInformation { get; }

        public Session Session { get; }

        public SessionServiceClient Service => this._service;

        public static string DotNetEnvironmentVersion()
        {
            return RuntimeInformation.FrameworkDescription;
        }

        /// <summary>
        /// Runs the action with a session, after the actions of other threads. A proxy that has failed is replaced, and
        /// one that fails in the action is dropped, so the next call starts on a new one.
        /// </summary>
        public void Run(Action<ISynchronizedClient> action, TimeSpan? timeout = null)
        {
            lock (this._runLock)
            {
                if (this._service == null || this._service.State == CommunicationState.Faulted || this._service.State == CommunicationState.Closed)
                {
                    this._service?.Abort();
                    this._service = this._createService();
                }

                try
                {
                    if (this.Session.SessionData == null)
                    {
                        // RecreateMachineIdCommand stores a new id; the next sign-in sends it.
                        this.ClientInformation.ClientCredentials.MachineId = Info.GetMachineId();
                    }

                    this.Session.Ensure(this, timeout);
                    action(this);
                }
                catch (Exception exception) when (exception is CommunicationException || exception is TimeoutException)
                {
                    Log.Debug("Dropping the connection to the server after " + exception.GetType().Name);
                    this._service.Abort();
                    this._service = null;
                    throw;
                }
            }
        }

        /// <summary>Ends the session and the proxy; not under the lock, as a sign-in may be waiting out a back-off.</summary>
        public void Dispose()
        {
            this.Session.Dispose();
            this._service?.Abort();
        }
    }
}
