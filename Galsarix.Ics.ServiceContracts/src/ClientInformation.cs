/*
 * Describes one machine running the client: version strings, computer, domain and user names, OS
 * version, keep-alive interval and credentials. VersionAsVersion parses the Version string the
 * first time it is read and caches the result.
 */
using System;
using System.Runtime.Serialization;

namespace Galsarix.Ics.ServiceContracts
{
    /// <summary>
	/// Information about each machine that the service is installed on and running.
	/// </summary>
    [DataContract]
    public class ClientInformation
    {
        [DataMember]
        public string? Version { get; set; }

        [DataMember]
        public string? EnvironmentVersion { get; set; }

        /// <summary>
        /// Cache behind VersionAsVersion. It has no DataMember, so it is never serialized and is
        /// rebuilt on the receiving side.
        /// </summary>
        private System.Version? _version;

        public System.Version? VersionAsVersion
        {
            get
            {
                if (_version == null)
                {
                    try
                    {
                        // A null or malformed Version makes this constructor throw, and the catch
                        // swallows the error. The cache stays null, so every later read retries
                        // the parse; for example, "abc" returns null each time. Once a value is
                        // cached, it is not refreshed if Version changes.
                        _version = new System.Version(Version);
                    }
                    catch { }
                }
                return _version;
            }
        }

        [DataMember]
        public string ComputerName { get; set; } = null!;

        [DataMember]
        public string? DomainName { get; set; }

        [DataMember]
        public string? WindowsUserName { get; set; }

        [DataMember]
        public string? WindowsVersion { get; set; }

        [DataMember]
        public string? Description { get; set; }

        [DataMember]
        public TimeSpan CurrentKeepAliveInterval { get; set; }

        /// <summary>
        /// Credentials sent by the service when communcating with clients.
        /// </summary>
        [DataMember]
        public ClientCredentials ClientCredentials { get; set; } = null!;
    }
}
