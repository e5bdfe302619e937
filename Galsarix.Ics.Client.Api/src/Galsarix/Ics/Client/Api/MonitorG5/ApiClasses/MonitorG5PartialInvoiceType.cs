namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses {
    public enum MonitorG5PartialInvoiceType {
        /// <summary>
        /// Not initialized is used when the MonitorG5 Raw Interface is used to create a MonitorG5Order.
        /// All orders must have a PartialInvoiceType, therefore we prefer not to state that it is specifically InArrears or InAdvance.
        /// The InArrears and InAdvance flags refer to the current period and not to a specific type of partial invoice.
        /// </summary>
        NotInitialized = 0,
        InAdvance = 1,
        Delivery = 2,
        /// <summary>
        /// Keep the numeric values fixed, since orders may depend on them.
        /// </summary>
        InArrears = 3, // Etterskuddsvis
        Text = 4
    }
}
