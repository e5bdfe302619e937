namespace Galsarix.Ics.FileFormats.PowerOffice
{
    /// <summary>
    /// Zero cannot be set; the other values are explicit voucher type codes, in order one to eight.
    /// </summary>
    public enum PowerOfficeVoucherType
    {
        // Cannot be set.
        Unspecified = 0,

        // Voucher for incoming invoice
        InboundInvoice = 1,

        // Voucher for outgoing invoice
        OutboundInvoice = 2,

        // Normal voucher
        ManualVoucher = 3,

        // Cash voucher
        CashVoucher = 4,

        // Voucher for closing a year
        YearTerminationVoucher = 5,

        // Incoming payment
        InboundPayment = 6,

        // Outgoing payment
        OutboundPayment = 7,

        // VoucherType for adding a salary voucher if this is turned off.
        Salary = 8
    }
}
