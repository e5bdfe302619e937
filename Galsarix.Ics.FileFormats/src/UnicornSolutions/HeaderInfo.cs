using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace Galsarix.Ics.FileFormats.UnicornSolutions
{
    /// <summary>
    /// Root header of every import file. Element order follows the Order values 0 to 9, so new
    /// elements need an Order that keeps that sequence.
    /// </summary>
    public class HeaderInfo
    {
        /// <summary>
        /// Unicorn Principal ID
        /// </summary>
        [XmlElement(Order = 0, ElementName = "PID")]
        [Required]
        public string PrincipalId { get; set; }

        /// <summary>
        /// Max value ED, is always displayed
        /// </summary>                
        [XmlElement(Order = 1, ElementName = "FileType")]
        [Required]
        public string FileType { get; set; }

        /// <summary>
        /// Not used, will be replaced by ExportDuplicateCheck
        /// </summary>
        [XmlElement(Order = 2, ElementName = "FileCreator")]
        [Required]
        public string FileCreator { get; set; }

        /// <summary>
        /// Not used
        /// </summary>
        [XmlElement(Order = 3, ElementName = "FileVersion")]
        [Required]
        public string FileVersion { get; set; }


        /// <summary>
        /// Unique, set by the Unicorn importtool, cannot be same as another file. Used for control of Export.
        /// </summary>
        [XmlElement(Order = 4, ElementName = "GeneratorID")]
        public string GeneratorID { get; set; }

        /// <summary>
        /// In development
        /// </summary>
        [XmlElement(Order = 5, ElementName = "ErrorHandling")]
        public string ErrorHandling { get; set; }

        /// <summary>
        /// Unique, This will be displayed in relevant import log and is PID+DATETIME YYYYMMDDTHHMMSS
        /// </summary>        
        [XmlElement(Order = 6, ElementName = "MessageID")]
        [StringLength(50)]
        public string MessageID { get; set; }

        /// <summary>
        /// Not in use yet
        /// </summary>        
        [XmlElement(Order = 7, ElementName = "ClaimsStatus")]
        public string ClaimsStatus { get; } = string.Empty;

        /// <summary>
        /// Not used yet
        /// </summary>        
        [XmlElement(Order = 8, ElementName = "ClientCulture")]
        public string ClientCulture { get; } = "en-us";

        /// <summary>
        /// Left null by every writer here, so XmlSerializer omits the Checksums element.
        /// </summary>
        [XmlElement(Order = 9, ElementName = "Checksums")]
        public Checksums Checksums { get; set; }
    }
}
