using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.DiExternalTransactions {
    /// <summary>
    /// System code for external accounting systems using DiExternalTransactions.
    /// </summary>
    public enum DiSystemCode {

        /// <summary>
        /// Unknown code
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// DiRegnskap
        /// </summary>
        DiRegnskap = 11,

        /// <summary>
        /// DiFakturering
        /// </summary>
        DiFakturering = 12,

        /// <summary>
        /// DiLønn
        /// </summary>
        DiLønn = 13,

        /// <summary>
        /// DiProsjekt
        /// </summary>
        DiProsjekt = 14
    }
}
