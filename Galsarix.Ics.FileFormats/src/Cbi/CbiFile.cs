/*
 * Groups one header, one footer, one opening balance and one movement record of a CBI file, and
 * holds no logic of its own.
 */
namespace Galsarix.Ics.FileFormats.Cbi
{
    public class CbiFile
    {
        #region Public Properties

        public CbiFileRecordHeader Header { get; set; }

        public CbiFileRecordFooter Footer { get; set; }

        public CbiOpeningBalance OpeningBalance { get; set; }

        public CbiMovement Movement { get; set; }

        #endregion Public Properties
    }
}
