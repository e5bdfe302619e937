namespace Galsarix.Ics.FileFormats.UniMicro
{
    public enum UniMicroInvoiceLineVatCode
    {
        HighVatExcluded = 0, // UniEconomy: 0, UniOffice: 0, UniPhone: 0

        HighVatIncluded = 1, // UniEconomy: 1, UniOffice: 1, UniPhone: 1

        VatFree = 2, // UniEconomy: 2, UniOffice: 2, UniPhone: 2

        Exempt = 3, // UniEconomy: 3, UniOffice: 3, UniPhone: 3

        /// <summary>
        /// Enum values run 0 to 8 without gaps, while the trailing comments give the codes each Uni
        /// product uses; from MidVatExcluded on the two differ, so map through the comments, not
        /// the enum value.
        /// </summary>
        MidVatExcluded = 4, // UniEconomy: 5, UniOffice: 5, UniPhone: 5

        MidVatIncluded = 5, // UniEconomy: 6, UniOffice: 6, UniPhone: 6

        /// <summary>
        /// X in the comment means UniOffice has no code for this member.
        /// </summary>
        LowVatExcluded = 6, // UniEconomy: 8, UniOffice: X, UniPhone: 8

        LowVatIncluded = 7, // UniEconomy: 9, UniOffice: X, UniPhone: 9

        None = 8 // UniEconomy: NONE, UniOffice: NONE, UniPhone: NONE
    }
}
