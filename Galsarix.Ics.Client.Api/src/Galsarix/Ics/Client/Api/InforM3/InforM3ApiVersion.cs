/*
 * API version codes stored in a byte, where zero means no version was set.
 */
namespace Galsarix.Ics.Client.Api.InforM3 {
    public enum InforM3ApiVersion : byte {
        Unspecified = 0,
        Version1 = 1,
        Version2 = 2
    }
}
