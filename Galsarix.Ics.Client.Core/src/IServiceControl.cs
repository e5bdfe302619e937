namespace Galsarix.Ics.Client.Core
{
    /// <summary>The host the client runs in (the Windows service, or the console run), for commands that stop it.</summary>
    public interface IServiceControl
    {
        /// <summary>Stops the client's work and ends the service or the console run.</summary>
        void StopService();
    }
}
