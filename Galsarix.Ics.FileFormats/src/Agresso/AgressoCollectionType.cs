/*
 * Two fixed-valued members; Reminder, being 0, is any unset field's default.
 */
namespace Galsarix.Ics.FileFormats.Agresso
{
    public enum AgressoCollectionType
    {
        Reminder = 0,
        Collection = 1
    }
}
