using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions {
    /// <summary>
    /// Record code for external accounting systems using DiExternalTransactions.
    /// </summary>
    public enum DiRecordTypeCode {

        /// <summary>
        /// Unknown code
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Create
        /// </summary>
        Create = 1,

        /// <summary>
        /// Modify
        /// </summary>
        Modify = 2,

        /// <summary>
        /// Modify and create missing 
        /// </summary>
        ModifyAndCreateMissing = 3,

        /// <summary>
        /// Delete
        /// </summary>
        Delete = 4
    }
}
