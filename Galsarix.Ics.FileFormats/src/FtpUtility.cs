/*
 * Opens a FluentFTP connection from an ftp address plus separate credentials, and leaves it in the
 * address's path. Only the host and path are read from the address, and the port comes from the
 * port argument, with null turned into 0. Connection and directory failures are rethrown with
 * context, and the connection error lists the settings used but only the password's length.
 */
using FluentFTP;
using Galsarix.Ics.Library;
using System;
using System.Net;

namespace Galsarix.Ics.FileFormats
{
    public static class FtpUtility
    {
        public static FtpClient CreateConnection(string address, string username, string password, bool useActiveMode, int? port, bool forceLegacyConnectionMode = false)
        {
            var uri = new Uri(address);

            // The two flags pick the data mode: active gives AutoActive, or PORT when legacy is
            // forced, and passive gives AutoPassive, or PASV when legacy is forced.
            var ftpClient = new FtpClient
            {
                Credentials = new NetworkCredential(username, password),
                Host = uri.Host,
                Config = new FtpConfig
                {
                    DataConnectionType = useActiveMode
                        ? forceLegacyConnectionMode
                            ? FtpDataConnectionType.PORT
                            : FtpDataConnectionType.AutoActive
                        : forceLegacyConnectionMode
                            ? FtpDataConnectionType.PASV
                            : FtpDataConnectionType.AutoPassive
                },
                Port = port ?? 0
            };

            try
            {
                ftpClient.Connect();
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to connect using the following parameters" + Environment.NewLine +
                    new {
                            UserName = username,
                            PasswordLen = password?.Length,
                            Host = uri.Host,
                            DataConnectionType = ftpClient.Config.DataConnectionType.ToString(),
                            EncryptionMode = ftpClient.Config.EncryptionMode.ToString(),
                            Port = ftpClient.Port
                        }.AsJson(), ex);
            }

            try
            {
                // LocalPath is the path part of the address after the host, so an address ending
                // in /in/orders sets /in/orders as the working directory.
                ftpClient.SetWorkingDirectory(uri.LocalPath);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to set working directory to " + uri.LocalPath, ex);
            }

            // Returned already connected, so the caller owns the client and has to dispose it.
            return ftpClient;
        }
    }
}
