/*
 * Reads and writes values under a fixed subkey of HKEY_CURRENT_USER, creating the subkey on first
 * use.
 */
namespace Galsarix.Ics.Client.Core
{
  using Galsarix.Ics.Contracts;
  using Galsarix.Ics.Library;

  using Microsoft.Win32;

  public class RegistryHelper
  {
    private const string REGISTRY_SUB_KEY_NAME = "SOFTWARE\\Galsarix Software";

    public static string Get(string key)
    {
      return Get<string>(key);
    }

    public static T Get<T>(string key)
      where T : class
    {
      // Returns null when the value is missing or is not of type T.
      return GetOrCreateSubKey().GetValue(key) as T;
    }

    public static T GetOrCreate<T>(T value, string key)
      where T : class
    {
      var registryKey = GetOrCreateSubKey();
      var registryValue = registryKey.GetValue(key);
      // A stored value of another type is overwritten with the given default, for example a DWORD
      // found where a string is expected.
      if (!(registryValue is T))
      {
        registryKey.SetValue(key, value);
        registryValue = value;
      }
      return (T)registryValue;
    }

    /// <summary>
    /// Unlike GetOrCreate, T is unconstrained here, and SetValue picks the registry value kind from
    /// the runtime type of the value.
    /// </summary>
    public static T Set<T>(T value, string key)
    {
      var registryKey = GetOrCreateSubKey();
      registryKey.SetValue(key, value);
      return value;
    }

    private static RegistryKey GetOrCreateSubKey()
    {
      RegistryKey softwareKey = Registry.CurrentUser.OpenSubKey(REGISTRY_SUB_KEY_NAME, RegistryKeyPermissionCheck.ReadWriteSubTree);
      if (softwareKey == null)
      {
        // The key returned by CreateSubKey is already writable, so callers can call SetValue on
        // it.
        softwareKey = Registry.CurrentUser.CreateSubKey(REGISTRY_SUB_KEY_NAME);
      }

      return softwareKey;
    }
  }
}
