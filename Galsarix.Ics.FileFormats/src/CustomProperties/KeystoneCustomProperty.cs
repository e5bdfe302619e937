/*
 * Defines keys that all start with "Keystone."; most append the identifier through nameof, so
 * SysId becomes "Keystone.SysId".
 */
namespace Galsarix.Ics.FileFormats.CustomProperties;

public static class KeystoneCustomProperty
{
    public const string SysId = "Keystone." + nameof(SysId);
    public const string AttachmentTypeCode = "Keystone." + nameof(AttachmentTypeCode);
    public const string AttachmentTypeDescription = "Keystone." + nameof(AttachmentTypeDescription);
    public const string BusinessUnitId = "Keystone." + nameof(BusinessUnitId);
    public const string RigDescription = "Keystone." + nameof(RigDescription);
    public const string SubProject = "Keystone." + nameof(SubProject);
    public const string ArticleDescription = "Keystone." + nameof(ArticleDescription);
    /// <summary>
    /// The transport keys are literals with a deeper "Keystone.Transport.Drive." path, so renaming
    /// these identifiers leaves their keys as they are.
    /// </summary>
    public const string TransportDriveVehicleRfId = "Keystone.Transport.Drive.VehicleRfId";
    public const string TransportDriveActualStartDate = "Keystone.Transport.Drive.ActualStartDate";
    public const string TransportDriveDriveComplete = "Keystone.Transport.Drive.DriveComplete";
    public const string TransportDriveDuration = "Keystone.Transport.Drive.Duration";
}
