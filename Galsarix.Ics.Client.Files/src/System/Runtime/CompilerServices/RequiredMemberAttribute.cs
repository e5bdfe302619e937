/*
 * Supplies the marker the compiler emits for types and members that use the required keyword, so
 * that feature works on frameworks that don't define it.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct,
        AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    internal sealed class RequiredMemberAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="RequiredMemberAttribute"/> class.</summary>
        public RequiredMemberAttribute() { }
    }
}
