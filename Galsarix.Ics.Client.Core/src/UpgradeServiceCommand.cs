/*
 * Upgrades the client in place. It kills any running configurator, downloads the package named by
 * the command's URI to the temp folder, and unpacks it into a fresh Upgrading folder under the
 * application directory. It then starts the upgrader executable from there and pauses keep-alive
 * for two minutes. Download, unzip and start failures propagate to the caller; only the
 * configurator shutdown and the framework check report through the error handler.
 */
namespace Galsarix.Ics.Client.Core
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Net;

  using ServiceContracts;
  using Microsoft.Win32;

  using ICSharpCode.SharpZipLib.Zip;

  public class UpgradeServiceCommand : CommandBase<ServiceContracts.UpgradeServiceCommand>
  {
    private readonly KeepAlive _keepalive;
    private readonly IErrorHandling _error;

    public UpgradeServiceCommand(KeepAlive keepalive, IErrorHandling error)
    {
      this._keepalive = keepalive;
      this._error = error;
    }

    protected override void OnExecute(Client client, ServiceContracts.UpgradeServiceCommand clientCommand)
    {
      CloseConfigurator();

      #region Download Package

      // The file name is the URI's last segment, so a URI ending in /pkg/client.zip saves as
      // client.zip in the temp folder, replacing an earlier download of that name.
      var packagePath = Path.Combine(Path.GetTempPath(), clientCommand.Uri.Segments.Last());
      using (var webClient = new WebClient())
      {
        webClient.DownloadFile(clientCommand.Uri, packagePath);
      }

      #endregion

      #region Unzip Package

      var upgradingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Upgrading");
      if (Directory.Exists(upgradingPath))
      {
        // Deleting first keeps files from an earlier unpack from mixing with the new package.
        Directory.Delete(upgradingPath, true);
      }

      Directory.CreateDirectory(upgradingPath);

      using (FileStream source = new FileStream(packagePath, FileMode.Open, FileAccess.Read))
      {
        DecompressToDirectory(source, upgradingPath);
      }

      #endregion

      #region Start Upgrade exe

      // The Net40 upgrader is chosen when HasNetFramework4 is true; a failed check returns false
      // and selects the other upgrader.
      Process.Start(Path.Combine(upgradingPath, HasNetFramework4() ? "Galsarix.Ics.Client.Upgrader.Net40.exe" : "Galsarix.Ics.Client.Upgrader.exe"));

      #endregion

      this._keepalive.StopUntil(DateTime.Now.AddMinutes(2));
    }

    public void CloseConfigurator()
    {
      try
      {
        foreach (var process in Process.GetProcessesByName("Galsarix.Ics.Client.Config"))
        {
          // Kill can throw, for example for a process that has already exited; the first exception
          // ends the loop and is reported, so any remaining processes are left running.
          process.Kill();
        }
      }
      catch (Exception ex)
      {
        this._error.Report(ex, "Failed to close configurator during upgrade");
      }

    }

    private static void DecompressToDirectory(Stream source, string targetPath)
    {
      targetPath = Path.GetFullPath(targetPath);

      using (var s = new ZipInputStream(source))
      {
        ZipEntry theEntry;
        while ((theEntry = s.GetNextEntry()) != null)
        {
          // Entry names may include folders, such as bin/x.dll; the folder is created before the
          // file is written.
          string fileName = Path.Combine(targetPath, theEntry.Name);

          string directoryName = Path.GetDirectoryName(fileName);
          if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
          {
            Directory.CreateDirectory(directoryName);
          }

          // Directory entries only create their folder; each file entry is copied from the zip
          // stream in 2048-byte chunks.
          if (!theEntry.IsDirectory)
          {
            // Remove old file to override readonly property
            if (File.Exists(fileName))
            {
              File.Delete(fileName);
            }

            byte[] buffer = new byte[2048];
            using (FileStream streamWriter = File.Create(fileName))
            {
              int size;
              while ((size = s.Read(buffer, 0, buffer.Length)) > 0)
              {
                streamWriter.Write(buffer, 0, size);
              }
            }
          }
        }
      }
    }

    // Is .net 4.0 installed or not?
    public bool HasNetFramework4()
    {
      try
      {
        using (var ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
        {
          // True if the v4 Full setup key exists or the running runtime reports major version 4 or
          // later; an exception while checking gives false.
          return ndpKey != null || Environment.Version.Major >= 4;
        }
      }
      catch (Exception ex)
      {
        this._error.Report(ex, "Failed to determine if .Net Framework 4 is installed");
      }
      return false;
    }
  }
}
