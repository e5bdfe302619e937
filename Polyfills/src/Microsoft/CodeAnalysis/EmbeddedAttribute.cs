/*
 * Declares an empty internal attribute with no usage restrictions or members.
 */
namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : global::System.Attribute
{
}
