/*
 * Communication address kinds with fixed numeric codes from zero to three.
 */
namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses {
    public enum MonitorG5CommunicationAddressType {
        Phone = 0,
        Fax = 1,
        Email = 2,
        CellPhone = 3
    }
}
