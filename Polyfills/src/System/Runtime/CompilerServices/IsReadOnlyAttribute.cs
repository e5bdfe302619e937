// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices;

/// <summary>
/// Marks a type or member as read-only for the compiler.
/// </summary>
internal sealed class IsReadOnlyAttribute : System.Attribute
{
}
