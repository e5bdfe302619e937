namespace Galsarix.Ics.ServiceContracts
{
    using System.Runtime.Serialization;

    using Galsarix.Ics.FileFormats;

    /// <summary>
    ///     Defines a JobOffice settings.
    /// </summary>
    [DataContract]
    public class JobOfficeSettings : SqlSettings
    {
        /// <summary>
        /// Gets or sets path format for PrintedDocumentPath. Ex. "C:\Galsarix\{CompanyNumber}\Documents)
        /// <remarks>If value is null or empty PrintedDocumentPath in Invoice will not be set.</remarks>
        /// </summary>
        [DataMember]
        public string PrintedDocumentPathFormat { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to get invoice lines.
        /// </summary>
        [DataMember]
        public bool GetInvoiceLines { get; set; }
    }
}
