/*
 * Order row kinds numbered from one, so the default value zero matches no member.
 */
namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses {
    public enum MonitorG5OrderRowType {
        Part = 1,
        Additional = 2,
        Sum = 3,
        FreeText = 4,
    }
}
