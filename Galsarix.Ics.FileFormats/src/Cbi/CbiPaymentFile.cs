/*
 * Assembles a whole CBI payment file from its records: header, opening balance, a list of
 * movements, final payment, liquid futures and footer. Only the movement list is created in the
 * constructor, so every other part stays null until it is assigned.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Cbi
{
    public class CbiPaymentFile
    {
        #region Public Constructors

        public CbiPaymentFile()
        {
            Movements = new List<CbiMovement>();
        }

        #endregion Public Constructors

        #region Public Properties

        public CbiFileRecordHeader Header { get; set; }

        public CbiOpeningBalance OpeningBalance { get; set; }

        public List<CbiMovement> Movements { get; set; }

        public FinalPayment FinalPayment { get; set; }

        public LiquidFutures LiquidFutures { get; set; }

        public CbiFileRecordFooter Footer { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Renders only the header followed by CRLF, or an empty string when there is no header;
        /// the movements and other records never appear in the output.
        /// </summary>
        public override string ToString()
        {
            if (Header != null)
            {
                return Header?.ToString() + "\r\n";
            }

            return "";
        }

        #endregion Public Methods
    }
}
