namespace Galsarix.Ics.FileFormats.Ocr
{
    /// <summary>
    /// Values are written at position 37 of the information record.
    /// </summary>
    public enum AvtalegiroRegistrationType
    {
        // The agreement is returned with information as in point 4.2.3.3
        AllAgreements = 0,

        // Newly registered or registered with changed information
        NewOrChangedAgreement = 1,

        // Deleted respectively cancelled agreements with the information in 4.2.3.5
        DeletedAgreement = 2
    }
}
