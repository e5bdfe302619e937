/*
 * Marks an assignment as collection or pre-collection; zero means unknown.
 */
namespace Galsarix.Ics.FileFormats.Renlabex.Collection
{
    public enum RenlabexCollectionAssignmentType
    {
        Unknown = 0,
        Collection = 1,
        PreCollection = 2
    }
}
