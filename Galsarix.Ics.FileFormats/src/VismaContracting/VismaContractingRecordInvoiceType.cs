namespace Galsarix.Ics.FileFormats.VismaContracting
{
    public enum VismaContractingRecordInvoiceType 
    {
        /// <summary>
        /// Value 2 is not used; incoming types start at 3.
        /// </summary>
        OutgoingInvoice = 0, // Compatible with LoadInvoiceAmounts.TKTYPE == 'D'

        OutgoingCreditNote = 1, // Compatible with LoadInvoiceAmounts.TKTYPE == 'C'
        
        /// <summary>
        /// Incoming types depend on a creditor setting in addition to the TKTYPE flag that the
        /// outgoing types share.
        /// </summary>
        IncomingInvoice = 3, // Compatible with Settings.O_DEB_KRED == 'KREDITOR' and LoadInvoiceAmounts.TKTYPE == 'D'
        
        IncomingCreditNote = 4, // Compatible with Settings.O_DEB_KRED == 'KREDITOR' and LoadInvoiceAmounts.TKTYPE == 'C'
    }
}
