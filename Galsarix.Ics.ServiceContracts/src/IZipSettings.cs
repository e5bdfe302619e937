/*
 * Settings for handling zipped files: whether to unzip, which password to use, and cleanup.
 */
namespace Galsarix.Ics.ServiceContracts
{
    public interface IZipSettings
    {
        bool UnzipFiles { get; }

        string ZipPassword { get; }

        bool DeleteZipFilesAfterUnzipping { get; }
    }
}
