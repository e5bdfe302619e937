namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses {
    /// <summary>
    /// Bits of <see cref="MonitorG5CommunicationAddress.RecipientOf"/>, which Monitor sends as a number: an address
    /// can serve several recipient functions at once.
    /// </summary>
    public static class MonitorG5CommunicationAddressRecipientFunction {
        public const int PeckOrContactPerson = 1;
    }
}
