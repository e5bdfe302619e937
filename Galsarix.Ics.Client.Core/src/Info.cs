/*
 * Gathers identity details of the running machine: the Windows user name and domain name, each
 * null when it cannot be read, and a machine id kept in the registry. The id joins a new GUID, the
 * machine name and the user name with '|', and is regenerated when the stored value has fewer than
 * three parts or names a different machine.
 */
namespace Galsarix.Ics.Client.Core
{
    using System;
    using System.Security.Principal;

    public static class Info
    {
        public static string GetWindowsUserName()
        {
            try
            {
                var windowsIdentity = WindowsIdentity.GetCurrent();
                if (windowsIdentity != null)
                {
                    return windowsIdentity.Name;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public static string GetDomainName()
        {
            try
            {
                return System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Info));

        public static string GetMachineId()
        {
            try
            {
                string machineId = RegistryHelper.Get("MachineId");
                if (!string.IsNullOrEmpty(machineId))
                {
                    var machineIdSplit = machineId.Split('|'); // GUID | MACHINE NAME | USERNAME
                    // The machine name comparison is case-sensitive, so a value stored under a
                    // differently cased name is also replaced.
                    if (machineIdSplit.Length < 3 || machineIdSplit[1] != Environment.MachineName)
                    {
                        Log.Error("Machine " + Environment.MachineName + " had invalid MachineId " + machineId + ". Will recreate.");
                        return SetMachineId();
                    }
                }

                // A new candidate id is generated on every call, including when a valid value is
                // already stored.
                return RegistryHelper.GetOrCreate(GenerateMachineId(), "MachineId");
            }
            catch (Exception exception)
            {
                Log.Error("Failed to get MachineId at " + Environment.MachineName, exception);
                return null;
            }
        }

        public static string SetMachineId()
        {
            return RegistryHelper.Set(GenerateMachineId(), "MachineId");
        }

        private static string GenerateMachineId()
        {
            // A null user name becomes an empty third part, for example '<guid>|<machine>|'.
            return Guid.NewGuid() + "|" + Environment.MachineName + "|" + GetWindowsUserName();
        }
    }
}
