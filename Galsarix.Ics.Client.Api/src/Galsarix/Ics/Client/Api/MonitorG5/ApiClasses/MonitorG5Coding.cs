/*
 * Declares an empty type with no members or behaviour.
 */
namespace Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;

public class MonitorG5Coding
{
}
