/*
 * Exposes one CBI movement record as named fields cut from the record text by the base class's
 * GetField. The registration date is the only field turned into a DateTime, through
 * ShortDateStringAsDateTime. Every getter reads the record again on each access, so nothing is
 * cached and the values always follow the stored text.
 */
using Galsarix.Ics.Library;
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Cbi
{
    public class CbiMovement : CbiFileRecord
    {
        #region Constructors

        public CbiMovement(string record, int lineNumber)
            : base(record, lineNumber)
        {
            // Starts the information list empty so callers can add entries without first checking
            // for null.
            MovementInformation = new List<object>();
        }

        #endregion Constructors

        #region Public Properties

        public string ProgressiveNumber { get => GetField(4, 10, true); }

        public string ProgressiveNumberForTheMovement
        {
            get
            {
                return GetField(11, 13, true);
            }
        }

        public string ValueDate { get => GetField(14, 19, true); }

        /// <summary>
        /// This is the only field converted on read; ValueDate and the other fields stay as raw
        /// text.
        /// </summary>
        public DateTime RegistrationOrAccountingDate => ShortDateStringAsDateTime(20, 25);
        
        public string DebitOrCredit { get => GetField(26, 26, true); }

        public string Amount { get => GetField(27, 41, true); }

        public string CbiReason { get => GetField(42, 43, true); }

        public string InternalReason { get => GetField(44, 45, true); }

        public string ChequeReference { get => GetField(46, 61, true); }

        public string BankReference { get => GetField(62, 77, true); }

        public string CustomerReferenceType { get => GetField(78, 86, true); }

        public string MovementDescription { get => GetField(87, 120, true); }

        public List<object> MovementInformation { get; set; }

        #endregion Public Properties
    }
}
